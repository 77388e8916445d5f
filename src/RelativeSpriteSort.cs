/*
 * Keeps this sprite on the same sorting layer as SpriteRelativeTo and Delta orders away from it.
 * It applies this at Start and/or every frame, depending on the flags, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class RelativeSpriteSort : MonoBehaviour {

    public SpriteRenderer SpriteRelativeTo;

    public int Delta;

    public bool SetOnStart = true;

    public bool SetPerFrame = false;

    private SpriteRenderer mSprite;

    public void Refresh() {

        if(SpriteRelativeTo != null && Sprite != null) {
            Sprite.sortingLayerID = SpriteRelativeTo.sortingLayerID;
            // A reference order of 5 with a Delta of -1 gives 4, which draws this sprite just
            // behind the reference.
            Sprite.sortingOrder = SpriteRelativeTo.sortingOrder + Delta;
        }

    }

    private SpriteRenderer Sprite {
        get {
            if(mSprite == null)
                mSprite = GetComponent<SpriteRenderer>();
            return mSprite;
        }
    }

    private void Start() {
        if(SetOnStart)
            Refresh();
    }

    private void Update() {
        if(SetPerFrame)
            Refresh();
    }

}
