/*
 * Renders a single event reward as a card. Setup stores the reward and an optional help override,
 * then Refresh sets the icon, value text, help state and background. All of these depend on the
 * reward type and on whether lifetime event earnings have reached the reward's requirement. The
 * event setting and state are read from LocationManager's visiting event on every access. OnClick
 * opens the info popup for reward types that have help. AnimateCollect grants the reward to player
 * state, or hands crates to the Container popup, plays a flying animation and then the Disappear
 * trigger.
 */
using System;
using System.Collections;
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups.DestinationEvent;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using TMPro;

namespace MelleVel.DestinationEvent
{
    public class DestinationEventRewardCard : MonoBehaviour
    {
        /// <summary>
        /// Set by the owning popup; crate rewards are passed to it in Do_Collect, so it must be
        /// assigned before a crate card is collected.
        /// </summary>
        public DestinationEventProgressPopup Container
        {
            get;
            set;
        }

        protected GameScene GameScene;

        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;
        protected ItemDecorationManager ItemDecorationManager;
        protected LocationManager LocationManager;

        public TextMeshProUGUI CashRequirementLabel;
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI ValueLabel;

        public Image IconImage;
        public TextMeshProUGUI TextIcon;
        public Image BackgroundImage;

        public GameObject HelpIcon;
        public GameObject CashRequirementRoot;

        public DestinationEventReward Reward
        {
            get;
            protected set;
        }

        /// <summary>
        /// Applied only when the reward type already has help, so it can switch help off but never
        /// on.
        /// </summary>
        public bool? OverrideHasHelp
        {
            get;
            protected set;
        }

        /// <summary>
        /// Read through LocationManager each time, so the card always reflects whichever event is
        /// being visited.
        /// </summary>
        public DestinationEventSetting EventSetting
        {
            get
            {
                return LocationManager.VisitingEventSetting;
            }
        }

        public DestinationEventState EventState
        {
            get
            {
                return LocationManager.VisitingEventSetting.EventState;
            }
        }

        public void Setup(DestinationEventReward Reward, bool? OverrideHasHelp = null)
        {
            this.OverrideHasHelp = OverrideHasHelp;
            this.Reward = Reward;

            Refresh();
        }

        protected void Refresh()
        {
            // Sprites for most icons and for the background come from the visiting event's skin
            // bundle.
            DestinationEventSkin iSkin = EventSetting.SkinBundle.Skin.Value;

            var iHasHelp = this.HasHelp;
            
            if (iHasHelp && this.OverrideHasHelp != null)
            {
                iHasHelp = this.OverrideHasHelp.Value;
            }
            
            // The Button on this object is interactable only when help is available, and the help
            // icon follows the same flag.
            GetComponent<Button>().interactable = iHasHelp;
            HelpIcon.SetActiveOptimized(iHasHelp);

            TitleLabel.SetLocalText(Reward.Title);

            if (Reward.RewardType == RewardType.ItemDecoration)
            {
                // Looks up the decoration setting whose ItemID equals the reward value. The icon
                // stays hidden until its skin observable delivers an item, and remains hidden if
                // no setting matches.
                var Setting = GameSettingsManager.Setting.ItemDecorationsSetting.Where(x => x.ItemID == Reward.RewardValue).FirstOrDefault();

                IconImage.gameObject.SetActive(false);

                if (Setting != null)
                {
                    // The subscription ends on disable, and OnItemDecorationChanged swaps the icon
                    // whenever the decoration's skin changes.
                    Setting.SkinBundle.Skin.TakeUntilDisable(gameObject).Subscribe(OnItemDecorationChanged).AddTo(this);
                }
            }
            else if (Reward.RewardType == RewardType.Business && Reward.RewardBusinessSetting != null)
            {
                this.IconImage.SetActiveOptimized(false);

                // The business icon is delivered through a callback; the check skips the update if
                // the image is gone by the time it arrives.
                Reward.RewardBusinessSetting.GetBusinessIcon(Item =>
                {
                    if (this.IconImage != null && this.IconImage.gameObject != null)
                    {
                        this.IconImage.sprite = Item;
                        this.IconImage.SetActiveOptimized(true);
                    }
                });
            }
            else
            {
                // All other reward types take a sprite from the event skin, chosen by the reward's
                // IconName.
                IconImage.sprite = iSkin.FindSprite(Reward.IconName);
            }

            CashRequirementLabel.SetLocalText(Reward.CashRequirement.ToString(true));

            var iHasIconText = !string.IsNullOrEmpty(Reward.IconText);

            // TextIcon is optional on a card, and it is shown only when the reward has icon text.
            if (TextIcon != null)
            {
                TextIcon.gameObject.SetActive(iHasIconText);

                if (iHasIconText)
                {
                    TextIcon.SetLocalText(Reward.IconText);
                }
            }

            if (Reward.RewardType == RewardType.Business || Reward.RewardType == RewardType.ItemDecoration)
            {
                ValueLabel.SetLocalText(string.Empty);
            }
            else if (Reward.RewardType == RewardType.Cash)
            {
                // Cash value is the reward value taken as a multiplier of the cash balance
                // recorded when the event was joined, raised to MininumDropValue when that is
                // positive. For example, 2 × 1000 gives 2000, but with a minimum of 5000 the card
                // shows 5000. Do_Collect applies the same rule, so the shown and granted amounts
                // agree.
                var EventJoinedCash = (Currency) Reward.RewardValue * EventState.JoinedCashBalance;

                if (Reward.MininumDropValue != null &&
                    Reward.MininumDropValue > 0 &&
                    EventJoinedCash < Reward.MininumDropValue)
                {
                    EventJoinedCash = Reward.MininumDropValue;
                }

                ValueLabel.SetLocalText(EventJoinedCash.ToString(true));
            } 
            else
            {
                // Any other type shows its raw reward value as the label text.
                ValueLabel.SetLocalText(Reward.RewardValue);
            }

            var iIsItem = Reward.RewardType == RewardType.Business || Reward.RewardType == RewardType.ItemDecoration;
                
            // Earnings equal to the requirement count as reached. Reached cards get a colour
            // background and unreached ones the BW variant; business and decoration rewards use
            // the Highlighted pair.
            if (EventState.LifeTimeCashEarning >= Reward.CashRequirement)
            {
                BackgroundImage.sprite = iIsItem ? iSkin.FindSprite("Reward-Card-Highlighted") : iSkin.FindSprite("Reward-Card");
            }
            else
            {
                BackgroundImage.sprite = iIsItem ? iSkin.FindSprite("Reward-Card-Highlighted-BW") : iSkin.FindSprite("Reward-Card-BW");
            }
        }

        /// <summary>
        /// Ignores null items and a destroyed image, since this can fire after the card is gone.
        /// </summary>
        protected void OnItemDecorationChanged(RemoteDecorationItem Item)
        {
            if (Item != null && IconImage != null)
            {
                this.IconImage.sprite = Item.Icon;
                this.IconImage.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Animator trigger hashes, computed once and shared by every card.
        /// </summary>
        private class Triggers
        {
            public static readonly int Appear = Animator.StringToHash("Appear");
            public static readonly int Disappear = Animator.StringToHash("Disappear");
        }

        /// <summary>
        /// Looked up with GetComponent on each access rather than cached.
        /// </summary>
        public Animator CardAnimator
        {
            get
            {
                return GetComponent<Animator>();
            }
        }

        public void AnimateAppear()
        {
            this.CardAnimator.SetTrigger(Triggers.Appear);
        }

        /// <summary>
        /// The grant inside Do_Collect runs immediately, before the coroutine's first yield; only
        /// the Disappear trigger waits.
        /// </summary>
        public void AnimateCollect()
        {
            StartCoroutine(Do_Collect());
        }

        public void OnClick()
        {
            if (HasHelp)
            {
                // Business rewards with a setting open crop info, Credit opens the metacurrency
                // description, and the four crate types open crate info for their tier. These
                // match HasHelp, so a click on a card with help always opens one of them.
                if (Reward.RewardType == RewardType.Business && Reward.RewardBusinessSetting != null)
                {
                    GameScene.ControllerSettings.PopupManager.CropInfoPopup.ShowForCrop(Reward.RewardBusinessSetting);
                }
                else if (Reward.RewardType == RewardType.Credit)
                {
                    GameScene.ControllerSettings.PopupManager.MetacurrencyDescriptionPopup.Show(true);
                } 
                else if (Reward.RewardType == RewardType.WoodCrate || 
                         Reward.RewardType == RewardType.BronzeCrate || 
                         Reward.RewardType == RewardType.SilverCrate || 
                         Reward.RewardType == RewardType.GoldCrate)
                {
                    // Wood is the default; the switch overrides it for the other three tiers.
                    var SkinType = CrateSkinType.Wood;

                    switch (Reward.RewardType)
                    {
                        case RewardType.GoldCrate:
                            SkinType = CrateSkinType.Gold;
                            break;
                        case RewardType.SilverCrate:
                            SkinType = CrateSkinType.Silver;
                            break;
                        case RewardType.BronzeCrate:
                            SkinType = CrateSkinType.Bronze;
                            break;
                    }

                    // Uses the static GameSettingsManager.Instance rather than the injected field.
                    var Setting = GameSettingsManager.Instance.Setting.Crates.FindByType(SkinType);
                    
                    GameScene.ControllerSettings.PopupManager.CrateInfoPopup.ShowForCrate(Setting, PlayerStateManager.State, false);
                }
            }
        }

        private IEnumerator Do_Collect()
        {          
            // By default three doobers fly from the card icon's position.
            var DooberParameter = new DooperParameters
            {
                StartPosition = IconImage.transform.position,
                Count = 3
            };

            switch (Reward.RewardType)
            {
                // Credit rewards grant nothing and animate nothing here.
                case RewardType.Credit:
                    break;
                case RewardType.Gems:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(DooberParameter);
                    PlayerStateManager.AddGems((Currency) Reward.RewardQuantity, false, true);
                    break;
                case RewardType.Jars:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(DooberParameter);
                    // The quantity is rounded to a whole jar count, for example 2.6 becomes 3.
                    PlayerStateManager.AddJar(Mathf.RoundToInt((float) Reward.RewardQuantity), Reward.LocationState);
                    break;
                case RewardType.Business:
                    Reward.LocationState.UnlockBusiness(Reward.RewardValue, UnlockedBusinessFrom.EventReward);
                    break;
                case RewardType.ItemDecoration:
                    ItemDecorationManager.Unlock(Reward.RewardValue);
                    break;
                case RewardType.Cash:
                    var LocationState = Reward.LocationState;

                    // Same formula and minimum as Refresh, so the player receives exactly the
                    // value the card displayed.
                    var RewardCash = (Currency) Reward.RewardValue * EventState.JoinedCashBalance;

                    if (Reward.MininumDropValue != null &&
                        Reward.MininumDropValue > 0 &&
                        RewardCash < Reward.MininumDropValue)
                    {
                        RewardCash = Reward.MininumDropValue;
                    }
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateMainFarmCash(DooberParameter);

                    // Both lifetime earnings and current cash grow by the reward. The total cash
                    // bonus is recalculated afterwards so it sees the new values.
                    LocationState.LifeTimeCashEarning += RewardCash;
                    LocationState.Cash.Value += RewardCash;
                    
                    LocationState.CalculateTotalCashBonus();
                    break;
                case RewardType.WoodCrate:
                case RewardType.BronzeCrate:
                case RewardType.SilverCrate:
                case RewardType.GoldCrate:

                    // Maps the crate reward type to its skin tier, with Wood for the remaining
                    // case.
                    CrateSkinType CrateSkinType;
                    
                    if (Reward.RewardType == RewardType.GoldCrate)
                    {
                        CrateSkinType = CrateSkinType.Gold;
                    }
                    else if (Reward.RewardType == RewardType.SilverCrate)
                    {
                        CrateSkinType = CrateSkinType.Silver;
                    }
                    else if (Reward.RewardType == RewardType.BronzeCrate)
                    {
                        CrateSkinType = CrateSkinType.Bronze;
                    }
                    else
                    {
                        CrateSkinType = CrateSkinType.Wood;
                    }
                    
                    var CrateRewardQuantity = Mathf.RoundToInt((float) Reward.RewardQuantity);

                    // Crates go to the owning popup to be handled there; no flying animation is
                    // played for them here.
                    Container.AddCrateReward(CrateSkinType, CrateRewardQuantity);
                    break;
                case RewardType.GoldJar:
                    var JarQuantity = Mathf.RoundToInt((float) Reward.RewardQuantity);
                    // Doobers are capped at three: 5 jars fly as 3, while 1 jar flies as 1.
                    DooberParameter.Count = Math.Min(JarQuantity, 3);
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(DooberParameter);
                    PlayerStateManager.AddGoldJar(JarQuantity, Reward.LocationState);
                    break;
            }

            // A short pause lets the animation start before the card plays Disappear.
            yield return new WaitForSeconds(0.1F);
            
            this.CardAnimator.SetTrigger(Triggers.Disappear);
        }

        /// <summary>
        /// True for six reward types: Business, the four crate tiers and Credit. It drives both the
        /// card's clickability and OnClick.
        /// </summary>
        private bool HasHelp
        {
            get
            {
                return Reward.RewardType == RewardType.Business || 
                       Reward.RewardType == RewardType.WoodCrate ||
                       Reward.RewardType == RewardType.BronzeCrate ||
                       Reward.RewardType == RewardType.SilverCrate ||
                       Reward.RewardType == RewardType.GoldCrate ||
                       Reward.RewardType == RewardType.Credit;
            }
        }
        
        /// <summary>
        /// Zenject injection method that stores the services used by Refresh, OnClick and
        /// Do_Collect.
        /// </summary>
        [Inject]
        public void Construct(GameScene gameScene, 
            PlayerStateManager playerStateManager, 
            GameSettingsManager gameSettingsManager,
            ItemDecorationManager itemDecorationManager,
            LocationManager locationManager)
        {
            GameScene = gameScene;
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            ItemDecorationManager = itemDecorationManager;
            LocationManager = locationManager;
        }
    }
}
