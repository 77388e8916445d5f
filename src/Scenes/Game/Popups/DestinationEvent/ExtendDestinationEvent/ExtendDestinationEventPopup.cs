/*
 * Popup that sells an extension of a destination event's time, either as an in-app purchase or for
 * gems. On enable it shows the extension price, and the gem icon only when the price is in gems.
 * BuyExtraTime routes the purchase by currency. IAP purchases go to the IAP manager. Gem purchases
 * deduct from player state and, on success, ask the event manager to add the extended duration.
 * When the deduction fails, control passes to the need-more-gems popup. This popup's hide callback
 * is carried over so it can be restored or fired after the IAP menu closes.
 */
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Popups;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Settings.Elements;
using MelleVel.State;
using UnityEngine.UI;
using Zenject;
using TMPro;
using MelleVel.Base;
using MelleVel.Location;
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent.ExtendDestinationEvent
{
    public class ExtendDestinationEventPopup : BaseDestinationEventPopup
    {
        public TextMeshProUGUI Price;

        public Button BuyButton;

        public Image GemsImage;

        protected DestinationEventManager DestinationEventManager;
        protected IAPManager IAPManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected LocationManager LocationManager;
        protected GameScene GameScene;

        public override InventoryFlag HasInventory => InventoryFlag.All;

        public void OnEnable()
        {
            GemsImage.gameObject.SetActiveOptimized(EventSetting.TimeExtension.CurrencyType == CurrencyTypes.Gem);
            Price.SetLocalText(EventSetting.TimeExtension.GetPrice());
        }

        public void BuyExtraTime()
        {
            // Every currency other than IAP, including gems, takes the gem path.
            if (EventSetting.TimeExtension.CurrencyType == CurrencyTypes.IAP)
            {
                BuyTimeWithIAP();
            }
            else
            {
                BuyTimeWithGems();
            }
        }

        protected void BuyTimeWithIAP()
        {
            if(EventSetting.TimeExtension != null)
                InAppManagerBuyProduct();
        }

        protected void InAppManagerBuyProduct()
        {
            IAPManager.BuyProductID(EventSetting.TimeExtension);
        }

        protected void BuyTimeWithGems()
        {
            // Because of short-circuiting, gems are deducted only when an extension exists. The
            // else branch covers both a missing extension and a failed deduction.
            if (EventSetting.TimeExtension != null && PlayerStateManager.Deduct(CurrencyTypes.Gem, EventSetting.TimeExtension.DefaultPrice))
            {
                DestinationEventManager.AddExtendedDuration(EventSetting);
            }
            else
            {
                // The hide callback is cached before this popup's callbacks are released, so it
                // can still be handed back or fired later.
                var GeneralHideCallBackCached = GeneralHideCallBack;
                ReleaseCallBack<ExtendDestinationEventPopup>();

                // Closing the gems popup reattaches the cached callback to this popup. Accepting
                // it hides all popups, then opens the IAP menu, then fires the cached callback
                // with this popup once that menu closes.
                GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
                    .ReleaseCallBack<NeedMoreGemsPopup>()
                    .SetGeneralHideCallBack<NeedMoreGemsPopup>(e => { SetGeneralHideCallBack<ExtendDestinationEventPopup>(GeneralHideCallBackCached); })
                    .SetAcceptCallBack<NeedMoreGemsPopup>(b =>
                    {
                        GameScene.ControllerSettings.PopupManager.HideAllPopups(() =>
                        {
                            GameScene.ToggleIAPMenu(() =>
                            {
                                GeneralHideCallBackCached?.Trigger(this);
                            });
                        });
                    })
                    .Show(true);
            }
        }

        [Inject]
        public void Construct(DestinationEventManager destinationEventManager, IAPManager iAPManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, GameScene gameScene, LocationManager locationManager)
        {
            DestinationEventManager = destinationEventManager;
            IAPManager = iAPManager;
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
            AnalyticsManager = analyticsManager;
            LocationManager = locationManager;
        }
    }
}
