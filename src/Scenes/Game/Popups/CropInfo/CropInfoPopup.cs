/*
 * Shows a popup with one crop's title, description and icon. ShowForCrop stores the crop, fills
 * the texts, starts loading the icon and then shows the popup. While the icon loads, the image is
 * hidden and a loader is shown instead.
 */
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Settings;
using MelleVel.State;
using UnityEngine;
using MelleVel.Settings.Elements;
using TMPro;
using MelleVel.Scenes.Game.Popups;
using Zenject;
using MelleVel.Localization;
using UnityEngine.UI;
using UniRx;

namespace MelleVel.Scenes.Game.Popups.CropInfo
{
    /// <summary>
    /// Displays Crop info: title, description and icon.
    /// </summary>
    public class CropInfoPopup : BasePopup
    {
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI DescriptionLabel;

        public Image IconImage;
        public GameObject IconImageLoader;

        /// <summary>
        /// Set by ShowForCrop before Refresh runs, because Refresh and the icon callback read it.
        /// </summary>
        private BusinessSetting Crop;

        public CropInfoPopup()
        {
           
        }

        /// <summary>
        /// Setups the CropInfoPopup and calls show. Cached on PopupManager
        /// </summary>
        /// <param name="crop"></param>
        public void ShowForCrop(BusinessSetting crop)
        {
            Crop = crop;

            // Refresh runs before Show, so the popup opens with the new texts and the loader
            // already visible.
            Refresh();

            Show();
        }

        /// <summary>
        /// Refreshes all items in the UI
        /// </summary>
        private void Refresh()
        {
            IconImage.SetActiveOptimized(false);
            IconImageLoader.SetActiveOptimized(true);

            Crop.GetBusinessIcon(OnProductIconLoaded); 

            TitleLabel.SetLocalText(Crop.Name);
            DescriptionLabel.SetLocalText(Crop.Description);
        }

        protected void OnProductIconLoaded(Sprite mSprite)
        {
            // A sprite is used only if its name matches the current crop's icon sprite, so a
            // sprite loaded for another crop is ignored.
            if (IconImage != null && IconImage.gameObject != null && mSprite != null &&
                Crop != null && Crop.IconSprite != null && mSprite.name == Crop.IconSprite.name)
            {
                IconImage.SetActiveOptimized(true);
                IconImage.sprite = mSprite;
            }

            // The loader is hidden even when the sprite is rejected, which leaves both the loader
            // and the image hidden.
            IconImageLoader.SetActiveOptimized(false);
        }
    }
}
