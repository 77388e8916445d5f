/*
 * Stacks the active RectTransform children of this object top to bottom, gives each child the
 * preferred height of its layout element, and sizes this object to the total height. Update runs
 * every frame, in the editor too because of ExecuteInEditMode. It compares the children against
 * the state cached by the last pass and calls RearrangeElements only when something differs. As an
 * ILayoutElement, the object reports its own sizeDelta height as its preferred height, so an
 * enclosing layout can read the height that RearrangeElements wrote.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Popups.News.Layout
{
    [ExecuteInEditMode]
    public class VerticalFlexibleLayout : MonoBehaviour, ILayoutElement
    {
        public float VerticalSpacing = 0;
        
        /// <summary>
        /// Calls GetComponent on every access; RearrangeElements reads it twice per pass.
        /// </summary>
        public RectTransform RectTransform => GetComponent<RectTransform>();

        public float minWidth => 0;
        public float preferredWidth => 0;
        public float flexibleWidth => 0;

        public float minHeight => 0;
        /// <summary>
        /// RearrangeElements sets this to the stacked height, so it is the only non-zero value
        /// reported to an enclosing layout.
        /// </summary>
        public float preferredHeight => RectTransform.sizeDelta.y;
        public float flexibleHeight => 0;
        public int layoutPriority => 0;

        /// <summary>
        /// optimizations
        /// </summary>
        public int ChildCountState { get; set; }
        /// <summary>
        /// These arrays are indexed by child index and rebuilt on each rearrange. Update compares
        /// the live children against them slot by slot.
        /// </summary>
        public bool[] ChildActiveState { get; set; }
        public float[] PreferredHeightState { get; set; }
        public ILayoutElement[] LayoutElementsState { get; set; }
        public float VerticalSpacingState { get; set; }

        public void Update()
        {
            // we will only update our layout if: len of childs changed, active state of childs changed, children preferred height changed or spacing changed
            if (ChildCountState != transform.childCount || ChildActiveState == null || ChildActiveState.Length != ChildCountState || PreferredHeightState == null || PreferredHeightState.Length != ChildCountState || LayoutElementsState == null || LayoutElementsState.Length != ChildCountState || VerticalSpacingState != VerticalSpacing)
            {
                // Also covers the first frame, when the arrays are still null, and any change of
                // child count or spacing.
                RearrangeElements();
                return;
            }
            for (var i = 0; i < transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                if (t != null && t is RectTransform)
                {
                    var rt = t as RectTransform;
                    // The first child whose active state or watched preferred height differs
                    // triggers a full rebuild. Children with no cached layout element only have
                    // their active state compared.
                    if (ChildActiveState[i] != rt.gameObject.activeInHierarchy)
                    {
                        RearrangeElements();
                        return;
                    }
                    else if (LayoutElementsState[i] != null && PreferredHeightState[i] != LayoutElementsState[i].preferredHeight)
                    {
                        RearrangeElements();
                        return;
                    }
                }
            }
        }

        protected void RearrangeElements()
        {
            ChildCountState = transform.childCount;
            // Fresh arrays drop stale entries. Slots for skipped children keep their defaults:
            // false, 0 and null.
            ChildActiveState = new bool[ChildCountState];
            PreferredHeightState = new float[ChildCountState];
            LayoutElementsState = new ILayoutElement[ChildCountState];
            VerticalSpacingState = VerticalSpacing;
            var yPos = 0f;
            for (var i = 0; i < transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                // Children that are not RectTransforms or carry FlagIgnore are not moved and take
                // no vertical space.
                if (!(t is RectTransform)) continue;

                var isIgnoreFlagged = t.GetComponent<FlagIgnore>() != null;
                if (isIgnoreFlagged) continue;

                var rt = t as RectTransform;
                ChildActiveState[i] = rt.gameObject.activeInHierarchy;
                // Inactive children take no space, so the following siblings close the gap.
                if (!ChildActiveState[i]) continue;

                // Place container at the appropriate position.
                var v1 = rt.anchoredPosition;
                // Positions run downward from the top. Example with spacing 10 and heights 100 and
                // 50: the first child sits at y 0, the second at -110, and yPos ends at 170,
                // including the trailing spacing.
                v1.y = -yPos;
                rt.anchoredPosition = v1;

                // Cache the reference, should be costly to look them up every update loop
                LayoutElementsState[i] = GetLayoutElement(rt);

                // optimization => update only if dirty
                if (LayoutElementsState[i] != null)
                {
                    PreferredHeightState[i] = LayoutElementsState[i].preferredHeight;
                }

                // Resize container to match the height of the layout element.
                var v2 = rt.sizeDelta;
                // A child with no layout element keeps its current height, and that height is
                // still added to yPos.
                if (LayoutElementsState[i] != null)
                {
                    v2.y = PreferredHeightState[i];
                    rt.sizeDelta = v2;
                }

                yPos += rt.sizeDelta.y + VerticalSpacing;
            }

            // Writing the total height here is what preferredHeight later reports.
            var size = RectTransform.sizeDelta;
            size.y = yPos;
            RectTransform.sizeDelta = size;
        }

        /// <summary>
        /// Returns null when the child opts out through FlagIgnorePreferredHeight or has no
        /// ILayoutElement component. Such a child is sized by hand, and Update does not watch its
        /// height.
        /// </summary>
        private ILayoutElement GetLayoutElement(RectTransform childRectTransform)
        {
            var ignorePrHeight = childRectTransform.GetComponent<FlagIgnorePreferredHeight>();
            if (ignorePrHeight != null)
                return null;

            var element = childRectTransform.GetComponent<ILayoutElement>();
            if (element == null)
                return null;

            return element;
        }

        /// <summary>
        /// Left empty because the reported values are read straight from current state and need no
        /// precomputation.
        /// </summary>
        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }
    }
}
