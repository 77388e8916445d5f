using System;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Popups.BusinessSelection
{
    /// <summary>
    /// One business card: icon, name, rarity and collected pieces. A tap reports the item to the
    /// click callback given in Setup; without one the card only displays.
    /// </summary>
    public class BusinessSelectionItem : MonoBehaviour
    {
        /// <summary>
        /// Every image showing the business icon; the first is the one other popups reuse.
        /// </summary>
        public Image[] Icons;
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI RarityText;
        public TextMeshProUGUI PiecesText;
        /// <summary>
        /// Shown over the card when the business is still locked.
        /// </summary>
        public GameObject LockedContainer;
        public Button Button;

        public BusinessSetting BusinessSetting { get; protected set; }
        public BusinessState BusinessState { get; protected set; }
        public BusinessDisplayType DisplayType { get; protected set; }

        protected Action<BusinessSelectionItem> ClickCallBack;

        public void Setup(BusinessSetting BusinessSetting, BusinessState BusinessState, Action<BusinessSelectionItem> ClickCallBack, BusinessDisplayType DisplayType)
        {
            this.BusinessSetting = BusinessSetting;
            this.BusinessState = BusinessState;
            this.ClickCallBack = ClickCallBack;
            this.DisplayType = DisplayType;

            Refresh();
        }

        protected void Refresh()
        {
            if (BusinessSetting == null)
                return;

            if (Icons != null)
            {
                var Sprite = BusinessSetting.IconSprite;
                foreach (var Icon in Icons)
                {
                    if (Icon != null)
                        Icon.sprite = Sprite;
                }
            }

            if (NameText != null)
                NameText.SetLocalText(BusinessSetting.Name);

            var Rarity = BusinessState != null ? BusinessState.BusinessTreeState.CurrentRarity : BusinessTreeTypes.Locked;
            if (RarityText != null)
                RarityText.SetLocalText("[#Names.Rarity." + Rarity + "]");

            // The strain upgrade shows the pieces before and after a jar, so the count is always
            // shown there; the other displays show it once the business is found.
            if (PiecesText != null)
            {
                var ShowPieces = BusinessState != null && (DisplayType == BusinessDisplayType.StrainUpgrade || Rarity != BusinessTreeTypes.Locked);
                PiecesText.SetActiveOptimized(ShowPieces);
                if (ShowPieces)
                    PiecesText.SetLocalText(BusinessState.UnlockedPiecesCount() + "/" + BusinessState.TotalPiecesCount());
            }

            if (LockedContainer != null)
                LockedContainer.SetActiveOptimized(Rarity == BusinessTreeTypes.Locked);

            if (Button != null)
                Button.interactable = ClickCallBack != null;
        }

        public void OnClicked()
        {
            if (ClickCallBack != null)
                ClickCallBack(this);
        }
    }
}
