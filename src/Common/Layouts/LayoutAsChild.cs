/*
 * Lets a UI element report its child's layout sizes as its own, so parent layouts size it from the
 * child. Widths pass through unchanged, heights get DeltaHeight added, and layout calculations are
 * forwarded to the child. Refresh forces the ContentSizeFitter on this object to refit: it
 * disables the fitter, and a coroutine re-enables it at the end of the frame. OnDisable undoes a
 * refresh that was interrupted.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Common.Layouts {

    /// <summary>
    /// Forwards its layout values to ChildElement, adding DeltaHeight to preferredHeight and
    /// minHeight. ChildElement must be assigned.
    /// </summary>
    public class LayoutAsChild : MonoBehaviour, ILayoutElement {

        public float DeltaHeight = 0f;
        public GameObject ChildElement;

        /// <summary>
        /// True while a refresh coroutine is pending; further Refresh calls in the same frame do
        /// nothing.
        /// </summary>
        protected bool AlreadyRefresh = false;

        public ILayoutElement m_ChildElement {
            get {
                // Looked up on every access; it throws if ChildElement is unassigned.
                ILayoutElement childElement = ChildElement.GetComponent<ILayoutElement>();
                return childElement;
            }
        }

        public ContentSizeFitter ContentSizeFitter {
            get {
                return this.gameObject.GetComponent<ContentSizeFitter>();
            }
        }

        public float minWidth { get {
            if (m_ChildElement != null)
                return m_ChildElement.minWidth;
            return 0f;
        } }
        public float preferredWidth { get {
            if (m_ChildElement != null)
                return m_ChildElement.preferredWidth;
            return 0f;
        } }
        public float flexibleWidth { get {
            if (m_ChildElement != null)
                return m_ChildElement.flexibleWidth;
            return 0f;
        } }
        public float minHeight {
            get {
                if (m_ChildElement != null)
                    return m_ChildElement.minHeight + DeltaHeight;
                return DeltaHeight;
            }
        }
        public float preferredHeight { get {
            if (m_ChildElement != null)
                return m_ChildElement.preferredHeight + DeltaHeight;
            return DeltaHeight;
        } }
        public float flexibleHeight {
            get {
                if (m_ChildElement != null)
                    return m_ChildElement.flexibleHeight;
                return 0f;
            }
        }

        public int layoutPriority { get {
            if (m_ChildElement != null)
                return m_ChildElement.layoutPriority + 1;
            return 0;
        } }

        public void CalculateLayoutInputHorizontal() {
            if (m_ChildElement != null)
                m_ChildElement.CalculateLayoutInputHorizontal();
        }

        public void CalculateLayoutInputVertical() {
            if (m_ChildElement != null)
                m_ChildElement.CalculateLayoutInputVertical();
        }

        public void Refresh() {
            // Coroutines cannot start on inactive objects, so the call is ignored then. A
            // ContentSizeFitter must be on this GameObject.
            if(gameObject.activeInHierarchy) {
                if(!AlreadyRefresh) {
                    AlreadyRefresh = true;
                    ContentSizeFitter.enabled = false;
                    StartCoroutine(RefreshAsync());
                }
            }
        }

        protected IEnumerator RefreshAsync() {
            // Waiting until the end of the frame leaves the fitter off for one layout pass;
            // enabling it again marks the layout for a rebuild.
            yield return new WaitForEndOfFrame();
            ContentSizeFitter.enabled = true;
            AlreadyRefresh = false;
        }

        protected void OnDisable() {
            // Disabling the object stops the coroutine, so the fitter is re-enabled and the flag
            // cleared here. Otherwise the fitter would stay off and Refresh would stay blocked.
            if (AlreadyRefresh) {
                ContentSizeFitter.enabled = true;
                AlreadyRefresh = false;
            }
        }

    }

}
