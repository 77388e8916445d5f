/*
 * Pitches a single gem card and can award a gem reward. Show stores the card setting, reward flag,
 * click callback and close permission in fields, then shows the popup. OnEnable reads those fields
 * to set up a lazily created card. When a reward is flagged, it plays a slide-in that grants the
 * card's price as temporary gems with a flying gem animation, and for MoveTime boosters it shows
 * the predicted coin income. Show must therefore set the fields before the popup is enabled.
 */
using System;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.State;
using MelleVel.State.Elements;
using MelleVel.State.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.StorePitch
{
    public class StorePitchPopup : MelleVel.Base.BasePopup
    {
        #region Fields

        protected CardComponent mGemCardComponent;
        public Transform ContainerCard;
        public SlideComponent SlideReward;
        public Image ImageRewardIcon;
        public TMPro.TextMeshProUGUI TextReward;
        protected bool RewardUserOnEnable;
        protected BaseCardSetting CardSetting;
        public Image ImageCardResult;
        public TMPro.TextMeshProUGUI TextCardResult;

        protected Action<StorePitchPopup, CardComponent> CardCallBack;

        protected PlayerStateManager PlayerStateManager;
        protected AssetResources AssetResources;
        protected DiContainer DiContainer;
        protected GameScene GameScene;

        #endregion Fields

        #region BasePopup implementation

        /// <summary>
        /// Declares that this popup uses the full inventory display.
        /// </summary>
        public override InventoryFlag HasInventory => InventoryFlag.All;

        #endregion  BasePopup implementation

        #region Cards

        /// <summary>
        /// Created on first access from the menu manager's gem card preset under ContainerCard,
        /// centred by anchors and pivot, then reused. The DI container and GameScene must be
        /// injected before OnEnable first reads it.
        /// </summary>
        protected CardComponent GemCardComponent
        {
            get
            {
                if(this.mGemCardComponent == null)
                {
                    this.mGemCardComponent
                        = this.DiContainer.InstantiatePrefabForComponent<CardComponent>(this.GameScene.ControllerSettings.MenuManager.GemCardComponentPreset, this.ContainerCard);

                    var mRectTransform = this.mGemCardComponent.transform as RectTransform;

                    mRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                    mRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    mRectTransform.pivot = new Vector2(0.5f, 0.5f);
                    mRectTransform.anchoredPosition = new Vector2(0, 0);
                }

                return this.mGemCardComponent;
            }
        }

        /// <summary>
        /// Null whenever CardSetting is not a GlobalGemCardSetting, including before any Show.
        /// </summary>
        protected GlobalGemCardSetting GemCardSetting => this.CardSetting as GlobalGemCardSetting;

        #endregion Cards

        #region Methods

        public void Show(GlobalGemCardSetting Card, bool AllowClose = true, bool RewardUser = false, Action<StorePitchPopup, CardComponent> CardCallBack = null)
        {
            // The reward slide starts hidden; OnEnable decides whether to play it.
            this.SlideReward.SetActiveOptimized(false);

            this.CardSetting = Card;

            this.RewardUserOnEnable = RewardUser;
            this.CardCallBack = CardCallBack;

            // Controls whether the player may close the popup manually.
            this.IsManualHideTriggerAllowed.Value = AllowClose;

            this.Show();
        }

        public void OnEnable()
        {
            // Hidden first, so it stays hidden when no gem card is set.
            this.GemCardComponent.SetActiveOptimized(false);

            if (this.GemCardSetting != null)
            {
                this.GemCardComponent.Setup(this.GemCardSetting);
                this.GemCardComponent.SetActiveOptimized(true);

                if (this.CardCallBack != null)
                {
                    // The lambda reads the CardCallBack field at click time, so a later Show with
                    // a different callback changes what this override calls.
                    this.GemCardComponent.OverrideClickCallBack = () =>
                    {
                        this.CardCallBack.Invoke(this, this.GemCardComponent);
                    };
                }

                this.ImageRewardIcon.sprite = this.AssetResources.GetIcon(RewardType.Gems, true);
            }

            if (this.RewardUserOnEnable)
            {
                // Cleared before use, so disabling and re-enabling the popup does not grant the
                // reward twice; each Show with RewardUser true grants at most once.
                this.RewardUserOnEnable = false;

                if (this.GemCardSetting != null)
                {
                    var oPricing = this.GemCardSetting.Price;

                    this.TextReward.SetLocalText(oPricing.ToString(true));

                    // The action handed to SlideReward.Show sets the card's price as temporary
                    // gems and launches three flying gems from the reward icon's position.
                    this.SlideReward.Show(null, () =>
                    {
                        this.PlayerStateManager.State.Gems.Temporary = oPricing;

                        this.GameScene.ControllerSettings.FlyingCoinController
                            .DOAnimateGem(new DooperParameters() { Count = 3, ShowBefore = true, StartPosition = this.ImageRewardIcon.gameObject.transform.position, });
                    });

                    // For MoveTime boosters the booster effect is passed as the seconds to predict
                    // income for in the current location, and the result is shown beside a coin
                    // icon.
                    if (this.GemCardSetting.Booster.BoosterType == BoosterTypes.MoveTime)
                    {
                        this.ImageCardResult.sprite = this.AssetResources.GetIcon(RewardType.Coins, true);

                        var oResult = this.PlayerStateManager.PredictIncomeBySeconds(
                            this.PlayerStateManager.CurrentLocationState, this.GemCardSetting.Booster.BoosterEffect, null, TimestepReason.Boost, false, false
                        );

                        this.TextCardResult.SetLocalText(oResult.ToString(true));
                    }
                }
            }
        }

        #endregion Methods

        #region Zenject

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, AssetResources assetResources, DiContainer diContainer, GameScene gameScene)
        {
            this.PlayerStateManager = playerStateManager;
            this.AssetResources = assetResources;
            this.DiContainer = diContainer;
            this.GameScene = gameScene;
        }

        #endregion Zenject
    }
}
