/*
 * Shows a placeholder in place of an Image while its business icon loads. Create attaches or
 * reuses a placeholder under the Image, and LoadIcon shows it and hides the Image. When the sprite
 * arrives, the placeholder hides and the Image shows the new sprite.
 */
using UnityEngine.UI;
using UnityEngine;
using MelleVel.Assets;
using MelleVel.Settings.Elements;
using Zenject;
using MelleVel.Extensions;

namespace MelleVel.Common
{

    public class StrainIcon : MonoBehaviour
    {

        public Image ParentIcon {
            get; set;
        }

        public void LoadIcon(BusinessSetting businessSetting)
        {
            this.gameObject.SetActiveOptimized(true);
            ParentIcon.enabled = false;

            businessSetting.GetBusinessIcon(OnIconLoaded);
        }

        protected void OnIconLoaded(Sprite Icon)
        {

            // The callback can arrive after this object or the Image was destroyed; Unity's null
            // checks skip the update then.
            if(this != null && ParentIcon != null && ParentIcon.gameObject != null) {
                this.gameObject.SetActiveOptimized(false);
                ParentIcon.sprite = Icon;
                ParentIcon.enabled = true;
            }
        }

        public static StrainIcon Create(DiContainer DiContainer, AssetResources AssetResources, Image Icon)
        {
            // Reuses an existing placeholder, even an inactive one, so repeated calls do not stack
            // copies.
            StrainIcon StrainIcon = Icon.GetComponentInChildren<StrainIcon>(true);
            if(StrainIcon == null) {
                // Deactivating the prefab asset makes the new instance start inactive until
                // LoadIcon activates it.
                AssetResources.StrainIconComponent.SetActiveOptimized(false);
                StrainIcon = DiContainer.InstantiatePrefabForComponent<StrainIcon>(AssetResources.StrainIconComponent, Icon.transform);
            }
            StrainIcon.ParentIcon = Icon;
            var MyRect = StrainIcon.transform as RectTransform;
            // A zero sizeDelta and position make it match its anchor area inside the Image.
            MyRect.sizeDelta = new Vector2(0f, 0f);
            MyRect.anchoredPosition = new Vector2(0f, 0f);
            return StrainIcon;
        }

    }

}
