/*
 * Maps each crate skin type to the sprites, highlight color, sound names and center prefabs used
 * to draw it. The skins are kept as a serialized list on a MonoBehaviour so they can be filled in
 * the inspector.
 */
using System;
using System.Collections.Generic;

using MelleVel.DataTypes;
using MelleVel.Utils.Attributes;
using MelleVel.Settings.Elements;

using UnityEngine;


namespace MelleVel.Settings.Elements.Crates {
    [Serializable]
    public class CrateSkin {
        public CrateSkinType SkinType;
        public Sprite IconSprite;
        public Sprite LidSprite;
        public Sprite BodySprite;
        public Sprite BackWallSprite;
        public Color HighlightColor;

        public string SoundReveal;
        public string SoundOpen;
        public string SoundCard;

        public GameObject[] CenterBoxPrefabs;
    }

    public class CrateSkinsPrefab : MonoBehaviour
    {
        public List<CrateSkin> Skins = new List<CrateSkin>();

        public CrateSkin GetSkinByType( CrateSkinType skinType )
        {
            // Returns the first skin of the given type, or null when none matches.
            return this.Skins.Find(
                delegate( CrateSkin s ) {
                    return s.SkinType == skinType;
                }
            );
        }
    }
}
