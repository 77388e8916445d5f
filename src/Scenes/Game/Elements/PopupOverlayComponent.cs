/*
 * Exposes the Image on a popup overlay object, which RequireComponent keeps present.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class PopupOverlayComponent : MonoBehaviour
    {
        public Image Image
        {
            get { return GetComponent<Image>(); }
        }
    }
}
