/*
 * Shows a decoration item's localized name and long description, its icon once the skin bundle
 * supplies one, and a rarity bar sized from the item's rarity. Setup fills the popup and returns
 * it for chaining. The icon arrives asynchronously, so a loader image stays visible until the
 * first non-null skin.
 */
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.ItemDecoration.Popups
{
    public class DecorationItemDescriptionPopup : BasePopup
    {
        protected ItemDecorationManager ItemDecorationManager;
        protected DiContainer DiContainer;
        public float BoostItemWidth;
        public TextMeshProUGUI TextHeader;
        public TextMeshProUGUI TextMessage;
        public Image ImageLoader;
        public Image ImageItemIcon;
        public RectTransform RarityBackground;
        public RectTransform RarityForeground;
        public DecorationItemBoostItem PresetBoost;
        public Transform BoostsContainer;

        [HideInInspector]
        public List<DecorationItemBoostItem> BoostsItemList = new List<DecorationItemBoostItem>();
        public override bool HidePreviousPopupOnShow
        {
            get
            {
                return false;
            }
        }
        public override bool SwitchInterface
        {
            get
            {
                return false;
            }
        }

        public ItemDecorationSetting ItemSetting { get; set; }

        public DecorationItemDescriptionPopup Setup(ItemDecorationSetting itemSetting)
        {
            ItemSetting = itemSetting;

            TextHeader.SetLocalText(ItemSetting.Name);
            TextMessage.SetLocalText(ItemSetting.DescriptionLong);

            ImageLoader.gameObject.SetActive(true);
            ImageItemIcon.gameObject.SetActive(false);

            // Each Setup call adds a skin subscription that lasts until the popup is disabled; a
            // null skin leaves the loader visible.
            ItemSetting.SkinBundle.Skin.TakeUntilDisable(gameObject).Subscribe(OnItemPresetChanged).AddTo(this);

            // The background spans five slots and the foreground one slot per rarity step, e.g. a
            // width of 40 and rarity 3 gives 120 of 200. The foreground takes the background's
            // height.
            RarityBackground.sizeDelta = new Vector2(BoostItemWidth * 5, RarityBackground.sizeDelta.y);
            RarityForeground.sizeDelta = new Vector2(BoostItemWidth * (int)ItemSetting.Rarity, RarityBackground.sizeDelta.y);

            return this;
        }
        
        /// <summary>
        /// Instantiates the preset through the container so its injections run, parents it under
        /// BoostsContainer and adds it to the given list.
        /// </summary>
        protected void CreateBoostItem(DecorationItemBoostItem presetBoost, List<DecorationItemBoostItem> boostContainer)
        {
            var boost = DiContainer.InstantiatePrefabForComponent<DecorationItemBoostItem>(presetBoost.gameObject, BoostsContainer);
            boostContainer.Add(boost);
        }
        protected void OnItemPresetChanged(RemoteDecorationItem presetObject)
        {
            if (presetObject != null)
            {
                ImageLoader.gameObject.SetActive(false);
                var sprite = presetObject.Icon;
                ImageItemIcon.sprite = sprite;
                ImageItemIcon.gameObject.SetActive(true);
            }
        }
        [Inject]
        public void Construct(ItemDecorationManager itemDecorationManager, DiContainer diContainer)
        {
            ItemDecorationManager = itemDecorationManager;
            DiContainer = diContainer;
        }
    }
}
