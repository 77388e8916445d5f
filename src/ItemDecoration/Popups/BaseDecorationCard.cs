using UnityEngine;

namespace MelleVel.ItemDecoration.Popups {
    /// <summary>
    /// Base class for cards used in item decoration popups.
    /// A layout refresh is queued with RefreshLayout and carried out in Update.
    /// </summary>
    public abstract class BaseDecorationCard : MonoBehaviour {
        protected bool QueueRefreshLayout;

        protected abstract void RefreshLayoutInternal();

        /// <summary>
        /// The layout rebuild is deferred to Update, so several requests in one frame lead to a
        /// single rebuild.
        /// </summary>
        protected void RefreshLayout() {
            QueueRefreshLayout = true;
        }

        public virtual void Update() {
            if (QueueRefreshLayout) RefreshLayoutInternal();
        }
    }
}
