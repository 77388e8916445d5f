/*
 * Serializable tab entry that links a tab button to its content container. Setting Active shows or
 * hides the content, marks the button either by scaling it or by switching a pressed-state object,
 * and on activation moves the button's parent to the end of its sibling list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    [Serializable]
    public class Tab
    {
        public bool DoGameObjectSwitch;
        public Button Button;
        public GameObject ButtonClicked;
        public GameObject Container;
        /// <summary>
        /// When DoScale is true, scaling takes precedence and DoGameObjectSwitch is ignored.
        /// </summary>
        public bool DoScale = true;
        protected static Vector3 ActiveTabButtonScale = new Vector3(1f, 1f, 1f);
        protected static Vector3 InactiveTabButtonScale = new Vector3(0.8f, 0.8f, 0.8f);

        public bool Active {
            get {
                // activeInHierarchy is also false when a parent of the container is inactive, even
                // if the container itself is active.
                return Container.gameObject.activeInHierarchy;
            }
            set {
                if (DoScale) {
                    Button.transform.localScale = value ? ActiveTabButtonScale : InactiveTabButtonScale;
                } else if (DoGameObjectSwitch) {
                    ButtonClicked.gameObject.SetActive(value);
                }

                Container.SetActive(value);
                if (value) {
                    // The last sibling is drawn last in a Unity UI hierarchy, so the active tab's
                    // button appears above its neighbours.
                    Button.transform.parent.SetAsLastSibling();
                }
            }
        }
    }
}
