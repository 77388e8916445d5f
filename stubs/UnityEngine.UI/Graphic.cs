// Stand-in for UnityEngine.UI (Unity UI): graphics (image, text) as value holders; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        // Null stands for the default material, as in the engine.
        public virtual Material material { get; set; }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? GetComponent<RectTransform>(); }
        }

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float mFillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return mFillAmount; }
            set { mFillAmount = Mathf.Clamp01(value); }
        }

        public bool preserveAspect { get; set; }

        // Sizes the rect to the sprite's pixel size.
        public override void SetNativeSize()
        {
            if (sprite == null || sprite.texture == null || rectTransform == null)
                return;
            rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
}
