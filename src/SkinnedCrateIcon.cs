/*
 * Applies a crate skin to one crate icon, in play mode and, through ExecuteInEditMode, in the
 * editor. On each enable, Refresh looks up the skin by SkinType in the assigned CrateSkinsPrefab.
 * It copies the skin's sprites and highlight color onto whichever Image or SpriteRenderer targets
 * are set. It then replaces the center prefabs spawned last time with fresh instances of the
 * skin's prefabs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using MelleVel.Settings.Elements.Crates;

[ExecuteInEditMode]
public class SkinnedCrateIcon : MonoBehaviour
{
    public MelleVel.Settings.Elements.Crates.CrateSkinsPrefab CrateSkinsPrefab;
    public MelleVel.Settings.Elements.Crates.CrateSkinType SkinType;

    public SpriteRenderer LidSpriteRenderer;
    public SpriteRenderer BodySpriteRenderer;
    public SpriteRenderer BackWallSpriteRenderer;
    public SpriteRenderer HighlightSpriteRenderer;

    public Image LidImage;
    public Image BodyImage;
    public Image BackWallImage;
    public Image HighlightImage;

    public Transform CenterBoxTransform;

    [System.NonSerialized]
    public CrateSkin Skin;

    /// <summary>
    /// Serialized but hidden, so the spawned instances are kept with the object and can be
    /// destroyed on the next refresh.
    /// </summary>
    [SerializeField, HideInInspector]
    private List<GameObject> SkinObjects = new List<GameObject>();



    void OnEnable()
    {
        this.Refresh();
    }

    public CrateSkin Refresh() 
    {
        // Returns null and changes nothing when no skin list is assigned or it has no skin of this
        // type.
        if ( this.CrateSkinsPrefab == null )
            return null;

        this.Skin = this.CrateSkinsPrefab.GetSkinByType( this.SkinType );
        if ( Skin == null ) return null;

        // A missing sprite on the skin leaves the target's current sprite as it is; the highlight
        // color below is copied regardless.
        if ( this.Skin.LidSprite != null ) {
            if ( this.LidImage != null ) {
                this.LidImage.sprite = this.Skin.LidSprite;
            }
            if ( this.LidSpriteRenderer != null ) {
                this.LidSpriteRenderer.sprite = this.Skin.LidSprite;
            }
        }

        if ( this.Skin.BodySprite != null ) {
            if ( this.BodyImage != null ) {
                this.BodyImage.sprite = this.Skin.BodySprite;
            }
            if ( this.BodySpriteRenderer != null ) {
                this.BodySpriteRenderer.sprite = this.Skin.BodySprite;
            }
        }

        if ( this.Skin.BackWallSprite != null ) {
            if ( this.BackWallImage != null ) {
                this.BackWallImage.sprite = this.Skin.BackWallSprite;
            }
            if ( this.BackWallSpriteRenderer != null ) {
                this.BackWallSpriteRenderer.sprite = this.Skin.BackWallSprite;
            }
        }
        
        if ( this.HighlightImage != null ) {
            this.HighlightImage.color = this.Skin.HighlightColor;
        }
        if ( this.HighlightSpriteRenderer != null ) {
            this.HighlightSpriteRenderer.color = this.Skin.HighlightColor;
        }


        // Center box prefab(s)
        if ( this.SkinObjects != null ) {
            foreach( GameObject skinObj in this.SkinObjects ) {
                // DestroyImmediate is used because Destroy isn't allowed in edit mode, where this
                // also runs.
                GameObject.DestroyImmediate( skinObj );
            }
            this.SkinObjects = new List<GameObject>();
        }
        // Without a CenterBoxTransform the old instances are still removed, but no new ones are
        // created.
        if ( this.CenterBoxTransform != null ) {

            foreach( GameObject obj in this.Skin.CenterBoxPrefabs ) {
                var inst = GameObject.Instantiate( obj, this.CenterBoxTransform );

                this.SkinObjects.Add(inst);
            }
        }
        
        return this.Skin;
    }

}
