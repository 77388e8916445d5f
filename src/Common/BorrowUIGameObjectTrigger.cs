/*
 * Reports its own enabling to the owning BorrowUIGameObject, which then moves the shared object
 * under this container.
 */
using UnityEngine;

namespace MelleVel.Common
{
    public class BorrowUIGameObjectTrigger : MonoBehaviour
    {
        public BorrowUIGameObject Container;

        public BorrowUIGameObjectTrigger() {}

        public void OnEnable()
        {
            if (Container != null)
            {
                Container.Trigger(this);
            }
        }
    }
}
