/*
 * Renders one purchasable card from a card setting and runs its purchase flow. Setup fills the
 * title, icon, description, price and ribbons according to the setting's subtype, and it can be
 * re-run at any time to refresh the card. OnEnable sets the buy button's state and, for Money,
 * Seed and Metacurrency cards, subscribes to the matching currency stream so the button follows
 * the balance. OnClicked goes through a click override, a same-frame debounce, a play-demo path
 * and Seed cash warnings. It then routes to a confirmation popup, an in-app purchase or
 * OnPurchasedComplete. OnPurchasedComplete deducts the price, adds the card and calls OnCardAdded
 * for feedback and a menu refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using UniRx;

using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.SpecialOffers;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.Cards;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Settings.Elements.Cards.IAP;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.State.Elements;
using MelleVel.State;
using MelleVel.State.Helpers;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Popups.CurrencyConfirmation;
using MelleVel.IAP;
using MelleVel.Monetization;
using MelleVel.Sound;
using MelleVel.Common;

namespace MelleVel.Scenes.Game.Menu
{
    public class CardComponent :
        BaseCardComponent< BaseCardSetting >
    {
        #region Public Delegates

        /// <summary>
        /// Invoked near the end of OnCardAdded, before the menu refresh. Setup resets it to null,
        /// so callers must assign it after Setup.
        /// </summary>
        public Action CardPurchasedCallBack;
        /// <summary>
        /// When set, OnClicked calls only this and returns before the debounce, the warnings or any
        /// purchase logic. Setup resets it.
        /// </summary>
        public Action OverrideClickCallBack;

        #endregion

        #region Public Fields

        /// <summary>
        /// When true, OnPurchasedComplete adds the card without calling Deduct, so no currency is
        /// spent.
        /// </summary>
        public bool SkipInventoryUsage;
        /// <summary>
        /// When true, Gem and Metacurrency cards skip the confirmation popup and go straight to
        /// OnPurchasedComplete. The gem balance is then checked only by Deduct.
        /// </summary>
        public bool SkipConfirmation;

        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI MessageText;
        public TextMeshProUGUI PriceText;
        public Image IconImage;
        //Text Box Icon
        public GameObject ContainerIconText;
        /// <summary>
        /// Every entry gets the same icon text. Only ContainerIconText is null-checked before they
        /// are written.
        /// </summary>
        public TextMeshProUGUI[] TextsIcon;
        //Footer
        public TextMeshProUGUI TextIconFooter;
        //Bonus misc
        public TextMeshProUGUI TextIconBoost;

        //Disable images
        public Image[] DisableImages;

        //Buying State
        public Button BuyButton;

        //Maxed Out State;
        public GameObject MaxedOutContainer;

        //Ribons
        public GameObject RibbonContainer;
        /// <summary>
        /// The ribbons are changed only for GlobalIAPCardSetting cards, and only when the container
        /// and the first three ribbons are assigned. MostPopularRibbon is optional.
        /// </summary>
        public GameObject BestOfferRibbon;
        public GameObject BestValueRibbon;
        public GameObject OnSaleRibbon;
        public GameObject MostPopularRibbon;
        //Sales / Giveaways
        public TextMeshProUGUI GemCountDisplay;
        /// <summary>
        /// Shows the IAP card's DiscountOffer string; its container is hidden when that string is
        /// empty.
        /// </summary>
        public TextMeshProUGUI OriginalPrice;
        public GameObject OriginalPriceContainer;
        //Tags
        public GameObject PermanentTag;

        #endregion

        #region Protected Properties

        /// <summary>
        /// Refreshed from the first child on every CardButton read.
        /// </summary>
        protected Button mCardButton;

        /// <summary>
        /// Set once the player accepts a cash warning, so the retried click skips both Seed
        /// warnings. It stays true until the next Setup.
        /// </summary>
        protected bool CashWarningAccepted = false;
        /// <summary>
        /// Makes the disabled-colour change in OnEnable run only on the first enable.
        /// </summary>
        protected bool CardSetPropertiesOnce = false;

        #endregion

        #region Private Properties

        /// <summary>
        /// Same-frame click debounce flag. It starts false, and OnEnable sets it true.
        /// </summary>
        protected bool mIsClickable = false;
        /// <summary>
        /// The enabled and disabled price colours are captured lazily, on the first
        /// BuyButton_SetInteractable call.
        /// </summary>
        protected bool disabledThemeComputed = false;
        protected Color priceColorEnabled;
        protected Color priceColorDisabled;

        #endregion

        #region Dependencies

        protected LocalizationManager LocalizationManager;
        protected SoundManager SoundManager;
        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected IAPManager IAPManager;
        protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;
        protected GameSettingsManager GameSettingsManager;
        protected AnalyticsManager AnalyticsManager;
        protected AdsManager AdsManager;
        protected LocationManager LocationManager;

        #endregion

        #region Rx

        /// <summary>
        /// Holds the entry that OverridePriceLayoutAsIAP adds. Setup clears it before choosing the
        /// price layout again, which disposes an entry added by an earlier call.
        /// </summary>
        protected CompositeDisposable PriceLayoutChanges = new CompositeDisposable();

        #endregion

        #region Interface

        /// <summary>
        /// Reads the Button on the first child on every access and caches it. Returns null when
        /// that child has no Button.
        /// </summary>
        public Button CardButton {
            get {
                if (transform.GetChild ( 0 ) != null) {
                    mCardButton = transform.GetChild ( 0 ).GetComponent< Button > ();
                }
                return mCardButton;
            }
        }

        public Sprite CardIcon {
            get {
                return CardSetting.IconSprite;
            }
        }

        public LocalizedTextParameters CardShortDescription {
            get {
                return CardSetting.LocalizedDescription;
            }
        }

        /// <summary>
        /// Holds the spawned loader instance once MenuCardIconLoader has created it.
        /// </summary>
        public GameObject mMenuCardIconLoader
        {
            get;
            set;
        }

        /// <summary>
        /// On first access, loads the "MenuCardIconLoader" prefab from Resources and instantiates
        /// it under the icon image's parent. Later reads return that instance. If the load fails,
        /// null is returned and the load is tried again on the next read.
        /// </summary>
        public GameObject MenuCardIconLoader
        {
            get
            {
                if (mMenuCardIconLoader != null)
                {
                    return mMenuCardIconLoader;
                }
                mMenuCardIconLoader = Resources.Load("MenuCardIconLoader", typeof(GameObject)) as GameObject;
                if (mMenuCardIconLoader != null)
                {
                    mMenuCardIconLoader = Instantiate(mMenuCardIconLoader, IconImage.transform.parent);
                }
                return mMenuCardIconLoader;
            }
        }

        /// <summary>
        /// Resets the callbacks and flags, then fills every visual element from the setting.
        /// OnClickPlayDemo and both ad callbacks call it again to refresh the price text.
        /// </summary>
        public override void Setup ( BaseCardSetting card ) {
            base.Setup ( card );

            //Init Defaults
            CardPurchasedCallBack = null;
            OverrideClickCallBack = null;

            SkipInventoryUsage = false;
            SkipConfirmation = false;

            CashWarningAccepted = false;

            // Gem cards get a title, an optional icon text badge and an optional footer showing
            // the purchase count against the limit.
            if (CardSetting as GlobalGemCardSetting != null) {
                //Title
                if (TitleText != null) {
                    TitleText.SetLocalText ( ( CardSetting as GlobalGemCardSetting ).TitleTransformed );
                }

                var GemCard = CardSetting as GlobalGemCardSetting;
                //Text Box Icon
                string IconText = GemCard.IconText;
                if (ContainerIconText != null) {
                    bool Status = !string.IsNullOrEmpty ( IconText );

                    ContainerIconText.gameObject.SetActive ( Status );
                    if (Status == true) {
                        for (int i = 0; i < TextsIcon.Length; i++) {
                            TextsIcon [ i ].SetLocalText ( IconText );
                        }
                    }
                }
                //Footer
                string FooterText = GemCard.IconFooterText;
                if (TextIconFooter != null) {
                    bool Status = !string.IsNullOrEmpty ( FooterText );

                    TextIconFooter.gameObject.SetActive ( Status );

                    if (Status == true) {
                        // Example: LimitPlayers 3 with one purchase in the current location sets
                        // "current"=1 and "limitPlayers"=3 in the footer.
                        int Current = PlayerStateManager.CurrentLocationState.GetGemCardPurchaseCount ( GemCard );

                        TextIconFooter.SetLocalText ( FooterText, new Dictionary< string, string > {
                            {"limitPlayers", GemCard.LimitPlayers.ToString()},
                            {"current", Current.ToString()},
                        } );
                    }
                }
            }

            //Bonus Text
            string BonusText = string.Empty;
            if (CardSetting != null) {
                if (CardSetting.Booster != null) {
                    if (CardSetting.Booster.BoosterEffect > 0) {
                        // Mathf.RoundToInt rounds halves to even. An effect of 2.4 gives "2x", but
                        // 0.4 rounds to 0, so a positive effect can still leave BonusText empty.
                        int BoosterMultiplier = Mathf.RoundToInt ( CardSetting.Booster.BoosterEffect );
                        if (BoosterMultiplier > 0) {
                            BonusText = BoosterMultiplier + "x";
                        }
                    }
                }
            }

            //Icon
            if (CardIcon != null) {
                ShowMenuCardIconLoader(false);
                if (IconImage != null) {
                    IconImage.gameObject.SetActive ( true );
                    IconImage.sprite = CardIcon;

                    //Text Bonus Set
                    if (TextIconBoost != null) {
                        // The bonus badge appears only on the cash-profit sprite and only with
                        // non-empty bonus text. Otherwise it is hidden.
                        if (CardIcon.name == "Icons-Boosts-CashProfit" && string.IsNullOrEmpty ( BonusText ) == false) {
                            TextIconBoost.SetLocalText ( BonusText );
                            TextIconBoost.gameObject.SetActive ( true );
                        } else {
                            if (TextIconBoost.gameObject.activeSelf)
                                TextIconBoost.gameObject.SetActive ( false );
                        }
                    }
                }
            } else {
                if (IconImage != null) {
                    // With no local sprite, the loader stays visible and the image hidden until
                    // OnRemoteIconLoaded swaps them.
                    ShowMenuCardIconLoader(true);
                    IconImage.gameObject.SetActive ( false );
                }

                LoadIconRemotely ();
            }

            //Description
            if (MessageText != null) {
                var desc = CardSetting.LocalizedDescription;

                if (CardSetting.Booster != null && CardSetting.Booster.BoosterType == BoosterTypes.MoveTime) {
                    // For MoveTime boosts, the "coins" parameter is the income predicted over
                    // BoosterEffect seconds.
                    desc.SetParameter ( "coins", PlayerStateManager.PredictIncomeBySeconds ( PlayerStateManager.CurrentLocationState, CardSetting.Booster.BoosterEffect, null, TimestepReason.Boost, EnableLogs: false ).ToString ( true ) );
                }

                MessageText.SetLocalText ( desc );
            }

            //Price Switch
            PriceLayoutChanges.Clear();

            // IAP-override cards take their price from the IAP manager and use the centred,
            // icon-free layout. The ordinary price branch is skipped for them.
            if (BaseCardSetting as IAPOverrideGemCardSetting != null) {
                var item = BaseCardSetting as IAPOverrideGemCardSetting;
                PriceText.SetLocalText(IAPManager.GetPrice(item));
                OverridePriceLayoutAsIAP();
            } else
            //Price
            if (PriceText != null && CardSetting.Price != null) {
                PriceText.SetLocalText ( CardSetting.Price.ToString ( true ) );
            }

            //Gem Offer
            if (RibbonContainer != null) {
                // The ribbon container starts hidden on every Setup, so only IAP cards with a sale
                // or a flag show it.
                RibbonContainer.gameObject.SetActive(false);
            }

            if (CardSetting as GlobalIAPCardSetting != null) {
                var GemCard = CardSetting as GlobalIAPCardSetting;

                //Price
                if (PriceText != null) {
                    var Text = IAPManager.GetPrice(GemCard);

                    // When a rewarded demo is available, a localization key replaces the store
                    // price.
                    if (IsPlayDemoSupported == true) {
                        Text = "[#Cards.IAP.PlayDemo]";
                    }

                    PriceText.SetLocalText ( Text );
                }

                //Gem Count
                if (GemCountDisplay != null) {
                    if (Sale2xFirstPurchaseManager.IsSaleActive == true)
                    {
                        // During the 2x sale, the original count is shown struck through in red,
                        // followed by the doubled count. Example: 100 gems shows 100 struck, then
                        // 200.
                        GemCountDisplay.SetLocalText("<color=\"red\"><s>" + GemCard.Gems.ToString() + "</s></color> " + (GemCard.Gems * 2).ToString());
                    }
                    else
                    {
                        GemCountDisplay.SetLocalText(GemCard.Gems.ToString());
                    }
                }

                if (OriginalPrice != null && OriginalPriceContainer != null && string.IsNullOrEmpty( GemCard.DiscountOffer ) == false) {
                    OriginalPrice.SetLocalText ( GemCard.DiscountOffer );
                    OriginalPriceContainer.gameObject.SetActive ( true );
                } else if (OriginalPriceContainer != null) {
                    OriginalPriceContainer.gameObject.SetActive ( false );
                }

                if (RibbonContainer != null && BestOfferRibbon != null && BestValueRibbon != null && OnSaleRibbon != null) {
                    // An active sale shows only the sale ribbon and overrides the card's own
                    // flags.
                    if (Sale2xFirstPurchaseManager.IsSaleActive == true)
                    {
                        RibbonContainer.gameObject.SetActive(true);
                        OnSaleRibbon.gameObject.SetActive(true);
                        BestOfferRibbon.gameObject.SetActive(false);
                        BestValueRibbon.gameObject.SetActive(false);
                        if (MostPopularRibbon != null) MostPopularRibbon.gameObject.SetActive(false);
                    }
                    else
                    {
                        // With no flag set, the container stays hidden from the earlier step, and
                        // the individual ribbons are left as they were.
                        if (GemCard.IsBestOffer == true || GemCard.IsBestValue == true || GemCard.IsOnSale == true || GemCard.IsMostPopular == true)
                        {
                            RibbonContainer.gameObject.SetActive(true);
                            BestOfferRibbon.gameObject.SetActive(GemCard.IsBestOffer);
                            OnSaleRibbon.gameObject.SetActive(GemCard.IsOnSale);
                            BestValueRibbon.gameObject.SetActive(GemCard.IsBestValue);
                            if (MostPopularRibbon != null) MostPopularRibbon.gameObject.SetActive(GemCard.IsMostPopular);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reading MenuCardIconLoader creates the loader on first use, even when status is false.
        /// </summary>
        void ShowMenuCardIconLoader(bool status)
        {
            if (MenuCardIconLoader != null)
            {
                MenuCardIconLoader.SetActive(status);
            }
        }

        /// <summary>
        /// Only business and plot cards have a remote icon. Other cards without a sprite keep the
        /// loader shown and the image hidden.
        /// </summary>
        protected void LoadIconRemotely () {
            if (CardSetting != null) {
                BusinessSetting Business = null;

                if (CardSetting as BaseBusinessCardSetting != null) {
                    Business = ( CardSetting as BaseBusinessCardSetting ).BusinessSetting;
                } else if (CardSetting as BasePlotCardSetting != null) {
                    Business = ( CardSetting as BasePlotCardSetting ).BusinessSetting;
                }

                if (Business != null) {
                    Business.GetBusinessIcon ( OnRemoteIconLoaded );
                }
            }
        }

        /// <summary>
        /// Shows the delivered sprite and hides the loader. It does nothing if the icon image is
        /// gone; the null checks use Unity's destroyed-object comparison.
        /// </summary>
        protected void OnRemoteIconLoaded (Sprite Icon) {
            if (IconImage != null && IconImage.gameObject != null) {
                IconImage.SetActiveOptimized ( true );
                IconImage.sprite = Icon;
                ShowMenuCardIconLoader(false);
            }
        }

        /// <summary>
        /// Resets the permanent tag, sets the button state for the currency, then re-arms clicking
        /// and applies the tutorial lock. It runs on every enable.
        /// </summary>
        public void OnEnable () {
            if (PermanentTag != null)
            {
                PermanentTag.SetActiveOptimized (false);
            }

            if (CardSetPropertiesOnce == false) {
                CardSetPropertiesOnce = true;

                //White Bg for promotions
                if (CardButton != null) {
                    var x = CardButton.colors;
                    // A white disabled colour keeps a disabled card button from tinting the card.
                    x.disabledColor = new Color ( 1f, 1f, 1f );
                    CardButton.colors = x;
                }
            }

            if (CardSetting != null) {
                if (PermanentTag != null) {
                    // The tag is shown only for boosters marked permanent.
                    PermanentTag.SetActiveOptimized ( CardSetting.Booster != null && CardSetting.Booster.IsPermanent );
                }

                // Subscriptions end when the card is disabled, so each enable adds a fresh one.
                switch (CardSetting.CurrencyType) {
                case CurrencyTypes.Money:
                    // ReactiveProperty subscriptions emit the current value right away, so the
                    // button state is set here and then tracks each change until disable.
                    PlayerStateManager.CurrentLocationState.Money.TakeUntilDisable ( gameObject ).Subscribe ( OnCurrencyChanged ).AddTo ( this );
                    break;
                case CurrencyTypes.Seed:
                    PlayerStateManager.CurrentLocationState.Cash.TakeUntilDisable ( gameObject ).Subscribe ( OnCurrencyChanged ).AddTo ( this );
                    break;
                case CurrencyTypes.Metacurrency:
                    PlayerStateManager.State.Metacurrency.TakeUntilDisable ( gameObject ).Subscribe ( OnCurrencyChanged ).AddTo ( this );
                    break;
                case CurrencyTypes.Gem:
                    var GemCard = CardSetting as GlobalGemCardSetting;
                    var IsMaxedOut = false;

                    // A LimitPlayers of 0 or less means no limit. Example: limit 2 with 2
                    // purchases counts as maxed out, so the buy button is disabled and swapped for
                    // the maxed-out container.
                    if (GemCard.LimitPlayers > 0) {
                        int Current = PlayerStateManager.CurrentLocationState.GetGemCardPurchaseCount ( GemCard );
                        if (Current >= GemCard.LimitPlayers) {
                            IsMaxedOut = true;
                        }
                    }

                    if (IsMaxedOut == true) {
                        BuyButton_SetInteractable ( false );
                        BuyButton_SetMaxedOut ( true );
                    } else {
                        BuyButton_SetInteractable ( true );
                        BuyButton_SetMaxedOut ( false );
                    }
                    break;
                case CurrencyTypes.IAP:
                    // IAP cards have no balance to watch, so their button is simply enabled.
                    BuyButton_SetInteractable ( true );
                    break;
                }
            }

            // Setting true never starts the re-enable coroutine; it only lifts the debounce.
            IsClickable = true;
            if (this.GameScene != null && this.GameScene.ControllerSettings != null) {
                // During the Automate_FirstPlot tutorial step, only Money cards keep an
                // interactable buy button. This runs after the subscriptions' first emission.
                if (PlayerStateManager.CurrentLocationState.IsTutorialActive == true && PlayerStateManager.State.TutorialStep.Value == TutorialSteps.Automate_FirstPlot) {
                    if (CardSetting.CurrencyType != CurrencyTypes.Money) {
                        BuyButton_SetInteractable(false);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is needed here, because TakeUntilDisable ends the currency subscriptions.
        /// </summary>
        public void OnDisable () {
        }

        /// <summary>
        /// The button is enabled only when the balance covers the price. Example: price 500 with a
        /// balance of 499 disables it.
        /// </summary>
        public void OnCurrencyChanged ( Currency money ) {
            if (money >= CardSetting.Price) {
                BuyButton_SetInteractable ( true );
            } else {
                BuyButton_SetInteractable ( false );
            }
        }

        /// <summary>
        /// Sets mIsClickable directly so the debounce cannot block the retry, then calls OnClicked
        /// again, which now skips the warnings.
        /// </summary>
        public void OnCashWarningAccepted () {
            mIsClickable = true;
            CashWarningAccepted = true;
            OnClicked ();
        }

        /// <summary>
        /// Setting false while the object is active starts a coroutine that sets it true again at
        /// the end of the frame, so only repeat clicks within one frame are blocked. When inactive,
        /// false stays until OnEnable.
        /// </summary>
        protected bool IsClickable {
            get {
                return mIsClickable;
            }
            set {
                if (gameObject.activeInHierarchy == true && value == false) {
                    StartCoroutine ( AllowIsClickableNextFrame() );
                }
                mIsClickable = value;
            }
        }

        protected IEnumerator AllowIsClickableNextFrame() {
            yield return new UnityEngine.WaitForEndOfFrame ();
            mIsClickable = true;
        }

        /// <summary>
        /// Routes a click through the override, debounce, demo, warnings and currency checks. Each
        /// early return leaves the button state for the chosen path to handle.
        /// </summary>
        public void OnClicked () {
            if (OverrideClickCallBack != null) {
                OverrideClickCallBack.Invoke ();
                return;
            }

            if (IsClickable == false)
                return;
            IsClickable = false;

            if (IsPlayDemoSupported == true) {
                OnClickPlayDemo ();
                return;
            }

            //Cash warning
            if (CashWarningAccepted == false && CardSetting.CurrencyType == CurrencyTypes.Seed && PlayerStateManager.CurrentLocationState.PerSeedBonus.Value > 1) {
                Currency MoneyNow = PlayerStateManager.CurrentLocationState.Cash.Value;

                if (CardSetting.Price <= MoneyNow) {
                    // Example: cash 1000 gives a half of 500. A price of 600 shows the warning,
                    // while a price of 400 moves on to the income check.
                    Currency HalfOfMoney = MoneyNow / 2;
                    if (CardSetting.Price >= HalfOfMoney) {
                        GameScene.ControllerSettings.PopupManager.CashWarningPopup.Show ( OnCashWarningAccepted, false );
                        return;
                    }
                }

                //Income Warning
                if (PlayerStateManager.CurrentLocationState.Cash.Value >= CardSetting.Price) {
                    // Compares income per second now with the predicted income after spending the
                    // price and applying this card. If it would not rise, a warning popup is
                    // shown.
                    Currency IncomeNow = PlayerStateManager.IncomePerSecond ( PlayerStateManager.CurrentLocationState, EnableLogs: true );
                    Currency IncomeLater = PlayerStateManager.IncomePerSecond ( PlayerStateManager.CurrentLocationState, new PredictIncomeParameters {
                        Cash = CardSetting.Price, //Update StatsPanel - UpdateStats() if you change this
                        CardSetting = CardSetting,
                    }, true );

                    if (IncomeNow >= IncomeLater) {
                        GameScene.Instance.ControllerSettings.PopupManager.CashUpgradeWarningPopup.Show ( OnCashWarningAccepted );
                        return;
                    }
                }
            }

            // Disabled before routing; each branch below decides when to enable it again.
            BuyButton_SetInteractable ( false );

            if (BaseCardSetting as IAPOverrideGemCardSetting != null) {
                // The button comes back after half a second, whether or not the store purchase
                // completes.
                StartCoroutine(BuyButton_SetInteractableAsync(true));
                InAppManagerBuyProduct();
            } else
            if (SkipConfirmation == false && CardSetting.CurrencyType == CurrencyTypes.Gem) {
                // Without enough gems, the IAP menu opens instead of the confirmation.
                if (PlayerStateManager.HasGems ( CardSetting.Price ) == false) {
                    GameScene.ControllerSettings.MenuManager.CardShowIAPMenu ();
                    BuyButton_SetInteractable ( true );
                } else {
                    var GemCard = ( CardSetting as GlobalGemCardSetting );

                    GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup
                        .SetAcceptCallBack ( OnPurchasedComplete )
                        .Show ( GemCard.TitleTransformed, CardSetting.Price, CurrencyTypes.Gem )
                        ;
                    // The button is enabled again right after the popup opens. Accepting the popup
                    // runs OnPurchasedComplete.
                    BuyButton_SetInteractable ( true );
                }
            } else
            if (SkipConfirmation == false && CardSetting.CurrencyType == CurrencyTypes.Metacurrency) {
                //Show Spend GoldBar Request
                GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup
                    .SetAcceptCallBack ( OnPurchasedComplete )
                    .SetGeneralHideCallBack<CurrencyConfirmationPopup> ( ( e ) => {
                        // For metacurrency, the button is enabled again only when the popup hides.
                        BuyButton_SetInteractable ( true );
                    } )
                    .Show ( CardSetting.LocalizedDescription, CardSetting.Price, CurrencyTypes.Metacurrency )
                    ;
            } else {
                // Reached for Money, Seed, IAP and skipped confirmations.
                OnPurchasedComplete ();
            }
        }

        /// <summary>
        /// Deducts the price unless SkipInventoryUsage is set, then records the card and calls
        /// OnCardAdded. A failed Deduct opens the IAP menu only for gems; for the other currencies
        /// the button stays as OnClicked left it.
        /// </summary>
        protected void OnPurchasedComplete () {
            if (CardSetting.CurrencyType == CurrencyTypes.Money
                    || CardSetting.CurrencyType == CurrencyTypes.Seed
                    || CardSetting.CurrencyType == CurrencyTypes.Gem
                    || CardSetting.CurrencyType == CurrencyTypes.Metacurrency) {

                if (SkipInventoryUsage == true
                        || PlayerStateManager.Deduct ( CardSetting.CurrencyType, CardSetting.Price ) == true) {

                    //AnalyticsEvent: CardPurchased
                    if (CardSetting.CurrencyType == CurrencyTypes.Money
                            && PlayerStateManager.CurrentLocationState.IsTutorialActive == true) {
                        Dictionary<string, object> EventParams = new Dictionary<string, object>();
                        EventParams.AddDictionary(
                            new Dictionary<string, object>() {
                                {"Price", CardSetting.Price.ToString(true)},
                                {"BoosterType", CardSetting.Booster.BoosterType.ToString()}
                            }
                        );
                        AnalyticsManager.SendEvent("CardPurchased", EventParams);
                    }

                    //Addition
                    if (CardSetting as GlobalGemCardSetting != null) {
                        var GemCard = CardSetting as GlobalGemCardSetting;
                        // Gem cards are recorded on their own location state, which is the count
                        // that GetGemCardPurchaseCount reads for the purchase limit.
                        GemCard.LocationState.AddGemCard ( GemCard );
                    } else {
                        PlayerStateManager.AddCard ( CardSetting );
                    }

                    OnCardAdded ();
                } else if (CardSetting.CurrencyType == CurrencyTypes.Gem) {
                    //Show IAP Screen - No Gems for Purchase
                    GameScene.ControllerSettings.MenuManager.CardShowIAPMenu ();
                    BuyButton_SetInteractable ( true );
                }
            } else if (CardSetting.CurrencyType == CurrencyTypes.IAP) {
                // IAP cards skip deduction and start a store purchase, with the button enabled
                // again after half a second.
                StartCoroutine(BuyButton_SetInteractableAsync(true));
                InAppManagerBuyProduct();
            }
        }

        /// <summary>
        /// Shows the purchase feedback, plays a sound, marks the menu section dirty, then invokes
        /// the callback and refreshes the cards.
        /// </summary>
        public void OnCardAdded () {
            //Card Placed Successfully
            var ShortDescription = CardShortDescription;

            //Refresh
            if (CardSetting as GlobalGemCardSetting != null) {
                GlobalGemCardSetting GemCard = CardSetting as GlobalGemCardSetting;
                //Octopus and Bonus Boosters
                if (GemCard.Booster.BoosterType == BoosterTypes.MoveTime) {
                    // MoveTime gem cards show their title in the toast and switch the scene to
                    // gameplay.
                    ShortDescription = GemCard.Title;
                    //Force Button
                    GameScene.SwitchInterface(GameInterfaceType.Gameplay);
                }

                //Special Bundle
                if (GemCard.Booster.BoosterType == BoosterTypes.GemOfferBundle) {
                    // The gem offers menu is toggled once now and once more when the bundle
                    // animation finishes.
                    GameScene.ToggleGemOffersMenu();

                    #region Small Animation
                    GemBundlePurchasedAnimationComponent.Show(GemCard.Title, IconImage.gameObject, 
                        () =>
                        {
                            GameScene.ToggleGemOffersMenu();
                        }
                    );
                    #endregion
                }
            }

            GameScene.ShowLevelUpToast ( CardIcon, ShortDescription );

            //Sound
            switch (CardSetting.CurrencyType) {
            case CurrencyTypes.Money:
                SoundManager.TriggerEvent ( "OnCoinCardPurchased" );

                GameScene.ControllerSettings.MenuManager.MoneyUpgradeDirty = true;
                break;
            case CurrencyTypes.Seed:
                SoundManager.TriggerEvent ( "OnCashCardPurchased" );

                GameScene.ControllerSettings.MenuManager.SeedUpgradeDirty = true;
                break;
            case CurrencyTypes.Gem:
                SoundManager.TriggerEvent ( "OnGemCardPurchased" );

                GameScene.ControllerSettings.MenuManager.GemsUpgradeDirty = true;
                break;
            case CurrencyTypes.Metacurrency:
                SoundManager.TriggerEvent ( "OnGemCardPurchased" );

                GameScene.ControllerSettings.MenuManager.GoldBarUpgradeDirty = true;
                break;
            default:
                break;
            }

            #region Event/Delegate Calls
            if (CardPurchasedCallBack != null) {
                CardPurchasedCallBack.Invoke ();
            }

            // Runs after CardPurchasedCallBack, so the callback sees the state before the cards
            // refresh.
            GameScene.ControllerSettings.MenuManager.RefreshCards ();
            #endregion
        }

        #region IAP/Ads flow Methods

        /// <summary>
        /// Plays a rewarded video if one is still available. The ad callbacks then grant demo
        /// content or fall back to a real purchase. Setup runs right away to refresh the price
        /// text.
        /// </summary>
        protected void OnClickPlayDemo () {
            var UnityAd = AdsManager.ApponBoardAdapter;

            if (UnityAd != null && UnityAd.AdAvailable ( AdPlacement.IAP )) {
                UnityAd.ShowRewardedVideo ( AdPlacement.IAP, AdSuccessCallBack, AdFailCallBack );
            }

            Setup ( BaseCardSetting );
        }

        protected void AdSuccessCallBack () {
            if (CardSetting as GlobalIAPCardSetting != null) {
                var GemCard = BaseCardSetting as GlobalIAPCardSetting;
                // The setting's own OnPurchasedComplete grants the demo content, not this
                // component's method.
                GemCard.OnPurchasedComplete (); //Provide DemoContent
            }

            Setup ( BaseCardSetting );
        }

        protected void AdFailCallBack () {
            // A failed or skipped ad falls back to the real store purchase.
            InAppManagerBuyProduct ();
            Setup ( BaseCardSetting );
        }

        protected void InAppManagerBuyProduct () {
            // Only settings that implement IAPProduct are sent to the store; any other setting
            // does nothing.
            if (BaseCardSetting as IAPProduct != null) {
                IAPManager.BuyProductID ( BaseCardSetting as IAPProduct, this );
            }
        }

        #endregion

        /// <summary>
        /// Builds "Icons-Boosts-" plus the booster type, so Profit gives "Icons-Boosts-Profit".
        /// Seed and Metacurrency profit or production-time boosters map to the cash variants
        /// instead. A null booster returns null.
        /// </summary>
        public Sprite GetCardIcon ( BaseGlobalCardSetting Card ) {
            if (Card.Booster == null) {
                return null;
            }

            string IconName = "Icons-Boosts-" + Card.Booster.BoosterType.ToString ();

            if (Card.CurrencyType == CurrencyTypes.Seed || Card.CurrencyType == CurrencyTypes.Metacurrency) {
                switch (Card.Booster.BoosterType) {
                case BoosterTypes.Profit:
                case BoosterTypes.PermanentProfit:
                    IconName = "Icons-Boosts-CashProfit";
                    break;
                case BoosterTypes.ProductionTime:
                case BoosterTypes.PermanentProductionTime:
                    IconName = "Icons-Boosts-CashProductionTime";
                    break;
                default:
                    break;
                }
            }

            return AssetResources.Instance.GetBoostIcon ( IconName );
        }

        public void BuyButton_SetInteractable(bool enabled) {
            bool ToRefresh = false;
            if (BuyButton != null) {
                // ToRefresh holds the button's previous state, so the material and price colour
                // change only when that state flips. Without a BuyButton the previous state counts
                // as false.
                ToRefresh = BuyButton.interactable;
                BuyButton.interactable = enabled;
            }
            if (CardButton != null) {
                CardButton.interactable = enabled;
            }
            if (disabledThemeComputed == false) {
                // Captured once from the current price colour. The enabled alpha is forced to 1
                // and the disabled alpha to 0.25.
                Color baseColor = PriceText.color;
                baseColor.a = 1;

                Color disabledColor = baseColor;
                disabledColor.a = 0.25f;

                priceColorEnabled = baseColor;
                priceColorDisabled = disabledColor;
                disabledThemeComputed = true;
            }
            if (ToRefresh != enabled) {
                var priceColor = enabled ? priceColorEnabled : priceColorDisabled;
                // A null material returns the images to the default UI material.
                var newMaterial = enabled ? null : AssetResources.Instance.UIDisableMaterial;

                if (DisableImages != null) {
                    for (int i = 0; i < DisableImages.Length; i++) {
                        if (DisableImages[i] != null) {
                            DisableImages[i].material = newMaterial;
                        }
                    }
                }

                PriceText.color = priceColor;
            }
        }

        /// <summary>
        /// Swaps the buy button for the maxed-out container, or back again. It does nothing when no
        /// container is assigned.
        /// </summary>
        protected void BuyButton_SetMaxedOut(bool enabled) {
            if (MaxedOutContainer == null) {
                return;
            }
            MaxedOutContainer.SetActive(enabled);
            BuyButton.gameObject.SetActive(!enabled);
        }

        protected IEnumerator BuyButton_SetInteractableAsync(bool v)
        {
            // The half-second delay is used after a store purchase starts, for both IAP-override
            // and IAP cards.
            yield return new WaitForSeconds (0.5f);
            BuyButton_SetInteractable(v);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// True only for IAP cards that support the demo and have an IAP rewarded ad available. It
        /// is evaluated on each read, so Setup and OnClicked can disagree.
        /// </summary>
        protected bool IsPlayDemoSupported {
            get {
                if (CardSetting as GlobalIAPCardSetting != null) {
                    var GemCard = CardSetting as GlobalIAPCardSetting;
                    if (GemCard.AppOnBoardSupported == true) {
                        var UnityAd = AdsManager.ApponBoardAdapter;
                        if (UnityAd != null && UnityAd.AdAvailable ( AdPlacement.IAP )) {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        protected void OverridePriceLayoutAsIAP () {
            // The true argument includes inactive images. GetComponentsInChildren also returns an
            // Image on the button itself.
            var ButtonIcons = BuyButton.GetComponentsInChildren< Image >( true );
            // The defaults are captured before the change so the second action can restore them
            // exactly.
            var DefaultAlignment = PriceText.alignment;
            var DefaultAnchorPosition = PriceText.rectTransform.anchoredPosition;
            var DefaultSizeDelta = PriceText.rectTransform.sizeDelta;

            ReversableAction.Perform (
                () => {
                    ButtonIcons.SetActiveOptimized ( false );
                    PriceText.alignment = TextAlignmentOptions.Center;
                    PriceText.rectTransform.anchoredPosition = Vector2.zero;
                    PriceText.rectTransform.sizeDelta = Vector2.zero;
                },
                () => {
                    ButtonIcons.SetActiveOptimized ( true );
                    PriceText.alignment = DefaultAlignment;
                    PriceText.rectTransform.anchoredPosition = DefaultAnchorPosition;
                    PriceText.rectTransform.sizeDelta = DefaultSizeDelta;
                }
            ).AddTo ( PriceLayoutChanges );
        }

        #endregion

        /// <summary>
        /// Zenject injection. Setup, OnEnable and the click flow all use these services, so
        /// injection must happen before any of them runs.
        /// </summary>
        [Inject]
        public void Construct(
            LocalizationManager localizationManager,
            SoundManager soundManager,
            GameScene gameScene,
            PlayerStateManager playerStateManager,
            Sale2xFirstPurchaseManager sale2xFirstPurchaseManager,
            IAPManager iapManager,
            GameSettingsManager gameSettingsManager,
            AnalyticsManager analyticsManager,
            AdsManager adsManager,
            LocationManager locationManager
        )
        {
            LocalizationManager = localizationManager;
            SoundManager = soundManager;
            this.GameScene = gameScene;
            PlayerStateManager = playerStateManager;
            IAPManager = iapManager;
            Sale2xFirstPurchaseManager = sale2xFirstPurchaseManager;
            GameSettingsManager = gameSettingsManager;
            AnalyticsManager = analyticsManager;
            AdsManager = adsManager;
            LocationManager = locationManager;
        }
    }
}
