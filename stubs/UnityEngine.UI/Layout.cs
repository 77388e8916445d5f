// Stand-in for UnityEngine.UI (Unity UI): layout, scroll and canvas components as value holders.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode verticalFit = FitMode.Unconstrained;

        // Sets the height to the min or preferred height of the object's layout element with the highest priority.
        public virtual void SetLayoutVertical()
        {
            var rect = transform as RectTransform;
            if (verticalFit == FitMode.Unconstrained || rect == null)
                return;
            ILayoutElement best = null;
            foreach (var element in GetComponents<ILayoutElement>())
            {
                if (element is Behaviour b && !b.isActiveAndEnabled)
                    continue;
                element.CalculateLayoutInputVertical();
                // Unity's LayoutUtility takes the largest value among the elements sharing the top
                // priority and skips negative values, while here the first element met with the
                // top priority gives both heights as they are; this stub also has no horizontal
                // fit.
                if (best == null || element.layoutPriority > best.layoutPriority)
                    best = element;
            }
            if (best == null)
                return;
            float height = verticalFit == FitMode.MinSize ? best.minHeight : Mathf.Max(best.minHeight, best.preferredHeight);
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        // 0 is the left and bottom end, 1 the right and top end.
        public float horizontalNormalizedPosition { get; set; }

        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
