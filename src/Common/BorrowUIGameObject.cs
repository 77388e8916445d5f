/*
 * Shares one UI object between several containers. Each container gets a trigger component
 * pointing back here, and whenever a container is enabled, its trigger asks this component to move
 * the object under it and reset its layout.
 */
using UnityEngine;

namespace MelleVel.Common
{
    public class BorrowUIGameObject : MonoBehaviour
    {
        public RectTransform[] Containers;
        public RectTransform   Object;

        public BorrowUIGameObject() {}

        public void OnEnable()
        {
            // Runs on each enable and reuses an existing trigger, so a container never gets a
            // second one.
            for (int i = 0; i < Containers.Length; i++)
            {
                var Trigger = Containers[i].GetComponent<BorrowUIGameObjectTrigger>();
                if (Trigger == null)
                {
                    Trigger = Containers[i].gameObject.AddComponent<BorrowUIGameObjectTrigger>();
                }

                Trigger.Container = this;
            }
        }
        

        public void Trigger(BorrowUIGameObjectTrigger Trigger)
        {
            if (Object != null)
            {
                // SetParent keeps the world position by default, so the anchored position, size
                // delta and scale are reset afterwards to fit the new parent.
                Object.SetParent(Trigger.gameObject.transform);
                Object.anchoredPosition = new Vector2(0, 0);
                Object.sizeDelta        = new Vector2(0, 0);
                Object.localScale       = new Vector3(1, 1);
                Object.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Registers a container at runtime without adding it to Containers.
        /// </summary>
        public void AddContainer(GameObject Container)
        {
            var Trigger = Container.GetComponent<BorrowUIGameObjectTrigger>();
            if (Trigger == null)
            {
                Trigger = Container.gameObject.AddComponent<BorrowUIGameObjectTrigger>();
            }

            Trigger.Container = this;
        }
    }
}
