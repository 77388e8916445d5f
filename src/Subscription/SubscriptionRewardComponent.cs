/*
 * Shows and pays out the pending subscription rewards: gems, gold jars, idle-income coins and
 * bundled decorations. Setup must supply the parent component and card setting before the object
 * is enabled, because OnEnable hides the object when the setting is missing. While enabled, it
 * follows the setting's claimable count and recomputes each reward total from it, caching the
 * totals in fields that OnClaimClicked later pays out. Claiming unlocks the bundled decorations,
 * grants each positive currency with a fly-out animation, resets the claimable count to zero,
 * sends one analytics event and hides the parent component.
 */
#region namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using ModestTree;
using MelleVel;
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.DataTypes;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.Subscription.Elements;
using MelleVel.Persisting;
using MelleVel.ItemDecoration;
using MelleVel.State;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
#endregion namespaces

namespace MelleVel.Subscription
{
    public class SubscriptionRewardComponent : MonoBehaviour
    {
        #region inspector
        public SubscriptionDecorationCard PresetDecorationCard;
        
        public RectTransform ContainerRewards;

        public GameObject ContainerGems;
        public GameObject ContainerCoins;
        public GameObject ContainerGoldJars;

        public Localization.LocalizedText TextRewardGems;
        public Localization.LocalizedText TextRewardCoins;
        public Localization.LocalizedText TextRewardGoldJars;

        public TextMeshProUGUI TextTimer;

        #endregion
        protected ComponentPooler mItemsPooler;
        /// <summary>
        /// Built lazily on first read with the injected DiContainer, so it must not be read before
        /// Construct has run. Cards are spawned under ContainerRewards from the
        /// PresetDecorationCard template.
        /// </summary>
        public ComponentPooler ItemsPooler
        {
            get
            {
                if (mItemsPooler == null)
                {
                    mItemsPooler = ComponentPooler.Create<SubscriptionDecorationCard>(DiContainer, ContainerRewards, PresetDecorationCard);
                }
                return mItemsPooler;
            }
        }
        //dependencies
        protected Currency GemsReward, CoinsReward, GoldJarsReward;
        /// <summary>
        /// Set only through Setup. OnEnable treats a null value as having nothing to show and
        /// deactivates the object.
        /// </summary>
        protected SubscriptionCardSetting SubscriptionSetting { get; set; }
        protected ItemDecorationManager ItemDecorationManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected DiContainer DiContainer;
        protected SubscriptionComponent ParentComponent { get; set; }
        protected GameScene GameScene;

        //initialization
        public void Setup(SubscriptionComponent ParentComponent, SubscriptionCardSetting SubscriptionSetting)
        {
            // Setup only stores references. It has to run before the object is enabled, because
            // OnEnable reads SubscriptionSetting at once.
            this.ParentComponent = ParentComponent;
            this.SubscriptionSetting = SubscriptionSetting;
        }        

        /// <summary>
        /// Zenject calls this for method injection. OnEnable and OnClaimClicked both use these
        /// managers, so injection must happen before either of them runs.
        /// </summary>
        [Inject]
        public void Construct(ItemDecorationManager ItemDecorationManager, PlayerStateManager PlayerStateManager, AnalyticsManager AnalyticsManager, 
            DiContainer DiContainer, GameScene GameScene)
        {
            this.ItemDecorationManager = ItemDecorationManager;
            this.PlayerStateManager = PlayerStateManager;
            this.AnalyticsManager = AnalyticsManager;
            this.DiContainer = DiContainer;
            this.GameScene = GameScene;
        }

        protected void OnEnable()
        {
            // Without a setting, there is no claimable count to bind to and no decorations to
            // list, so the object turns itself off and skips the rest.
            if(SubscriptionSetting == null)
            {
                gameObject.SetActiveOptimized(false);
                return;
            }

            //bind listening
            SubscriptionSetting.SubscriptionState.ClaimableCount.TakeUntilDisable(gameObject).Subscribe(ClaimCount =>
            {
                // This runs for the property's current value as soon as it is subscribed, and
                // again on each change while the object is enabled. TakeUntilDisable ends the
                // binding on disable, so every OnEnable binds anew. A count below one hides the
                // object, but the totals are still recomputed. The gem and gold jar totals then
                // become zero.
                if(ClaimCount < 1)
                    gameObject.SetActiveOptimized(false);

                //aggregate rewards
                GoldJarsReward = SubscriptionSetting.GoldJars * ClaimCount;                
                // Each total is the per-claim amount times the count, so 5 gold jars per claim
                // with 3 stored claims gives 15. The row is shown only when the total is positive.
                var ShowGoldJarsContainer = GoldJarsReward > 0;
                ContainerGoldJars.SetActiveOptimized(ShowGoldJarsContainer);
                TextRewardGoldJars.SetParameter("count", GoldJarsReward.ToString(true));
                
                GemsReward = SubscriptionSetting.Gems * ClaimCount;                
                var ShowGemsContainer = GemsReward > 0;
                ContainerGems.SetActiveOptimized(ShowGemsContainer);
                TextRewardGems.SetParameter("gems", GemsReward.ToString(true));
                
                // The span passed to PredictIncomeBySeconds is ClaimCount × RewardCooldownTimer ×
                // IdleIncomeMultiplier. For example, 2 claims with a 3600 cooldown and a
                // multiplier of 2 give 14400, and the income is predicted for the setting's
                // location.
                CoinsReward =
                    PlayerStateManager.PredictIncomeBySeconds(SubscriptionSetting.LocationState,
                        Convert.ToSingle(ClaimCount * SubscriptionSetting.RewardCooldownTimer *  SubscriptionSetting.IdleIncomeMultiplier), null, State.Helpers.TimestepReason.Ticks);

                var ShowCoinsContainer = CoinsReward > 0;
                ContainerCoins.SetActiveOptimized(ShowCoinsContainer);
                // The multiplier shown in the text is rounded to a whole number, so 1.4 is
                // displayed as 1, even though the unrounded value went into the coin prediction.
                TextRewardCoins.SetParameters(new Dictionary<string, string>() { { "coins", CoinsReward.ToString(true) }, { "multiplier", Mathf.RoundToInt(SubscriptionSetting.IdleIncomeMultiplier).ToString() } });

            }).AddTo(this);


            //show items
            ItemsPooler.Sweep();
            // After the pooler is swept, a card is created only for each bundled decoration not
            // yet purchased. SetAsFirstSibling puts every new card at the top, so the cards end up
            // in the reverse of the list's order.
            SubscriptionSetting
                .BundledDecorations
                .Where(x => !x.ItemState.Purchased.Value)
                .ForEach(Item =>
                {                    
                    ItemsPooler.CreateObject<SubscriptionDecorationCard, ItemDecorationSetting>((Card, Setting) =>
                    {
                        Card.Setup(Setting);
                        Card.transform.SetAsFirstSibling();
                    }, Item);
                });

        }

        /// <summary>
        /// Pays out the totals that the subscription last cached. Every bundled decoration is
        /// unlocked here, including purchased ones, because the purchased filter is applied only
        /// when the cards are displayed.
        /// </summary>
        public void OnClaimClicked()
        {
            //unlock display made
            var Data = new Dictionary<string, object>();

            SubscriptionSetting
                .BundledDecorations            
                .ForEach(Item => {
                    ItemDecorationManager.Unlock(Item);
                    // Assigning by key keeps only the last bundled decoration in the event data.
                    Data["Decoration"] = Item.ItemID;
                });
            
            // Each currency is granted only when its cached total is positive. Each grant plays an
            // animation from a container's position and adds a field to the analytics data.
            if (GemsReward > 0)
            {
                PlayerStateManager.AddGems(GemsReward, false, true);
                GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(new DooperParameters()
                {
                    StartPosition = ContainerGems.transform.position,
                    Count = 3,
                });

                AnalyticsManager.AddCurrencyField(Data, "Gems", GemsReward);
            }

            if (GoldJarsReward > 0)
            {
                // Gold jars are converted to an int for AddGoldJar. The animation count is capped
                // at 3, so 2 jars animate 2 drops and 10 jars animate 3.
                int Rewards = GoldJarsReward.ToInt();
                PlayerStateManager.AddGoldJar(Rewards, SubscriptionSetting.LocationState);

                GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(new DooperParameters()
                {
                    StartPosition = ContainerCoins.transform.position,
                    Count = Math.Min(Rewards, 3)
                });

                AnalyticsManager.AddCurrencyField(Data, "Gold Jars", GoldJarsReward);
            }

            if (CoinsReward > 0)
            {
                PlayerStateManager.AddMoney(CoinsReward, SubscriptionSetting.LocationState);

                GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(new DooperParameters()
                {                    
                    StartPosition = ContainerCoins.transform.position,
                    Count = 3,
                });

                AnalyticsManager.AddCurrencyField(Data, "Coins", CoinsReward);
            }


            //mark as claimed
            SubscriptionSetting.SubscriptionState.ClaimableCount.Value = 0;

            // The claimable count has just been set to zero, which re-runs the subscription when
            // the value changes and overwrites the cached totals. That is why the reset comes
            // after all payouts. Data already holds the paid amounts, so the event still reports
            // them.
            AnalyticsManager.SendEvent("Subscription Reward Claimed", Data);
            // Hiding the parent closes the whole subscription view, not only this reward panel.
            ParentComponent.ManualHide();
        }

        /// <summary>
        /// Builds a new parameter object on every read, starting at the screen centre with a count
        /// of 3.
        /// </summary>
        protected DooperParameters DooberParameter
        {
            get
            {
                return new DooperParameters()
                {
                    StartPosition = GameScene.LayoutReferences.CenterScreenPosition,
                    Count = 3,
                };
            }
        }
    }
}
