/*
 * Gives game-scene code one place to reach HUD and gameplay UI pieces. Fields set in the inspector
 * hold fixed objects, while properties find controllers under GameplayUIContainer or Hud with
 * GetComponentInChildren, inactive children included. Some lookups run on every read, and others
 * cache the first hit and search again only when the cached reference reads as null. The trigger
 * properties go through the injected GameScene, so Construct must run first, and HarvestTrigger
 * keeps a list that grows across reads.
 */
using System;
using System.Collections.Generic;
using MelleVel.Common.Elements.UI.Inventory;
using MelleVel.Location;
using MelleVel.Scenes.Base;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Harvest;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Popups.CommunityCodes;
using ModestTree;
using MelleVel.Scenes.Game.Popups.IdleIncome;
using MelleVel.Scenes.Game.Popups.NewsLetter;
using MelleVel.Subscription.Elements;
using UnityEngine;
using Zenject;
using MelleVel.ItemDecoration;
using MelleVel.DailyRewards;
using MelleVel.GrowGoal;
using MelleVel.Scenes.Game.Popups.AdminGift;

namespace MelleVel.Scenes.Game
{
    public class GameLayoutReferences : MonoBehaviour
    {
        /// Properties
        //
        public FreeGemsController FreeGemsButtonController
        {
            // No cache here: each read searches the whole container again, so callers in frequent
            // code paths should keep the result.
            get { return GameplayUIContainer.GetComponentInChildren<FreeGemsController>(true); }
        }

        public DailyRewardButtonController DailyRewardButton
        {
            // Hud must be assigned; like the other Hud lookups, this returns null when no matching
            // controller exists, inactive ones included.
            get { return Hud.GetComponentInChildren<DailyRewardButtonController>(true);}
        }

        public GrowGoalButtonController GrowGoalsButton
        {
            get { return Hud.GetComponentInChildren<GrowGoalButtonController>(true); }
        }

        public ItemDecorationButtonController ItemDecorationButton
        {
            get { return Hud.GetComponentInChildren<ItemDecorationButtonController>(true); }
        }

        public AppOnboardButtonController ApponBoardButton
        {
            get { return Hud.GetComponentInChildren<AppOnboardButtonController>(true); }
        }

        public PlotUpgradesButtonController PlotUpgradesButton
        {
            get { return Hud.GetComponentInChildren<PlotUpgradesButtonController>(true); }
        }
        
        public GameObject LightBoostTrigger
        {
            // Depends on GameScene being set by Construct; before injection this read throws a
            // NullReferenceException.
            get { return GameScene.ControllerSettings.LightBoostComponent.TriggerRoot; }
        }

        public GameObject MusicBoostTrigger
        {
            get { return GameScene.ControllerSettings.MusicBoostComponent.TriggerRoot; }
        }

        public GameObject GiftingTrigger
        {
            get {
                // The sofa is looked up once for this check and again for the return, so each read
                // runs two searches; with no sofa the trigger is null.
                if (GameScene.ControllerSettings.SofaComponent != null)
                {
                    return GameScene.ControllerSettings.SofaComponent.BoxCollider.gameObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Filled only by the HarvestTrigger getter; entries are added there and never removed.
        /// </summary>
        protected List<GameObject> mHarvestTriggers = new List<GameObject>();
        public List<GameObject> HarvestTrigger
        {
            get
            {
                // Each read rescans every HarvestVehicle under the scene, inactive ones too, and
                // appends roots not yet listed; the same list instance is returned every time, so
                // callers see later additions.
                GameScene.GetComponentsInChildren<HarvestVehicle>(true).ForEach((Component) =>
                {
                    // Skips vehicles without a root and roots already present, so two vehicles
                    // sharing one root give one entry.
                    if (Component != null && Component.TriggerRoot != null && !mHarvestTriggers.Contains(Component.TriggerRoot))
                    {
                        mHarvestTriggers.Add(Component.TriggerRoot);
                    }
                });
                return mHarvestTriggers;
            }
        }

        /// <summary>
        /// Public but kept out of Unity serialization, so it starts null and is filled on the first
        /// LocationButton read.
        /// </summary>
        [NonSerialized]
        public LocationButtonController mLocationButton;
        public LocationButtonController LocationButton
        {
            get
            {
                // Unity's null check also treats a destroyed controller as null, so a replacement
                // button under the container is found on the next read.
                if (mLocationButton == null)
                {
                    mLocationButton = GameplayUIContainer.GetComponentInChildren<LocationButtonController>(true);
                }
                return mLocationButton;
            }
        }

        public Vector3 CenterScreenPosition
        {
            get
            {
                // Gives the main camera's world position, not a point in screen space; Camera.main
                // is null when no camera is tagged MainCamera.
                return UnityEngine.Camera.main.transform.position;
            }
        }

        /// References
        //
        public GameObject GameplayUIContainer;

        /// <summary>
        /// Root of the HUD; every Hud-based property above searches beneath it.
        /// </summary>
        public GameObject Hud;
        public GameObject HudTop;
        public GameObject HudTopLeft;
        public GameObject HudTopRight;
        public GameObject HudBottom;
        public GameObject HudBottomLeft;
        public GameObject HudBottomRight;

        public GameObject FriendsButton;
        public GameObject CropsButton;
        public CoinsInventoryComponent CoinsInventory;
        public GemsInventoryComponent GemsInventory;
        public CashInventoryComponent CashInventory;
        public GoldBarsInventoryComponent GoldBarsInventory;
        public GameObject MenuButtonPlaceHolder;
        public GameObject PlantingButtonPlaceHolder;
        public GameObject MenuButton;
        public GameObject PlantingButton;
        public Transform PlantingButtonShine;

        public GameInterfaceBasedVisibility SpecialOfferContainer;
        public GameInterfaceBasedVisibility FirstPurchase2xSaleContainer;
        /// <summary>
        /// Cache behind SubscriptionContainer, filled on the first read and refilled whenever it
        /// reads as null.
        /// </summary>
        protected SubscriptionHomeController _mSubscriptionContainer;
        public SubscriptionHomeController SubscriptionContainer
        {
            get
            {
                if (_mSubscriptionContainer == null)
                {
                    _mSubscriptionContainer = GameplayUIContainer.GetComponentInChildren<SubscriptionHomeController>(true);
                }
                return _mSubscriptionContainer;
            }
        }

        protected RedeemCodeController mRedeemCodeController;
        public RedeemCodeController RedeemCodeController
        {
            get
            {
                if (mRedeemCodeController == null)
                {
                    mRedeemCodeController = GameplayUIContainer.GetComponentInChildren<RedeemCodeController>(true);
                }
                return mRedeemCodeController;
            }
        }

        /// Tournament
        //
        public GameObject TournamentButton;
        public GameObject TournamentJoinSlide;

        /// Destination Event
        //
        public GameObject DestinationEventButton;
        public GameObject DestinationEventDealsButton;

        /// Dependencies
        //
        protected GameScene GameScene;

        /// <summary>
        /// Zenject calls this on injection; GameScene stays null until then.
        /// </summary>
        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }

        protected IdleIncomeButtonController mIdleIncomeController;
        public IdleIncomeButtonController IdleIncomeController
        {
            get
            {
                if (mIdleIncomeController == null)
                {
                    mIdleIncomeController = GameplayUIContainer.GetComponentInChildren<IdleIncomeButtonController>(true);
                }
                return mIdleIncomeController;
            }
        }

        protected NewsletterHomeButtonController mNewsletterController;
        public NewsletterHomeButtonController NewsletterController
        {
            get
            {
                if (mNewsletterController == null)
                {
                    mNewsletterController = GameplayUIContainer.GetComponentInChildren<NewsletterHomeButtonController>(true);
                }
                return mNewsletterController;
            }
        }

        protected AdminGiftController mAdminGiftController;
        public AdminGiftController AdminGiftController
        {
            get
            {
                if (mAdminGiftController == null)
                {
                    mAdminGiftController = GameplayUIContainer.GetComponentInChildren<AdminGiftController>(true);
                }
                return mAdminGiftController;
            }
        }
    }
}
