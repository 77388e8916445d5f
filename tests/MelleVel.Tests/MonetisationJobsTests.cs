using System;
using System.IO;
using System.Linq;
using MelleVel.Monetization;
using MelleVel.Monetization.NativeAds;
using MelleVel.Persisting;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Popups.AppOnboardMultiplier;
using MelleVel.Settings;
using MelleVel.SpecialOffers;
using MelleVel.Scenes.Game.Popups.SpecialOffer;
using MelleVel.State.Elements;
using MelleVel.State;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace MelleVel.Tests
{
    /// <summary>Ads, offer wall, partner ads, in-app purchases, offers, VIP, albums.</summary>
    public class MonetisationJobsTests
    {
        public MonetisationJobsTests() { TestStore.Reset(); }

        static void NoExceptions(GameSession game) => Assert.False(game.Errors.Contains("Exception"), game.Errors);

        /// <summary>Taps a public method on the first active component of type T.</summary>
        static void TapOn<T>(GameSession game, string method) where T : Component => game.Tap(game.Find<T>().name, method);

        /// <summary>A first start with the welcome popup closed and, when asked, the tutorial skipped.</summary>
        static GameSession Start(bool skipTutorial = false)
        {
            var game = new GameSession();
            game.Tap("WelcomePopup", "ManualHide");
            game.Wait(0.5f);
            if (skipTutorial)
            {
                game.Tap("SkipTutorialButtonController", "OnClicked");
                game.Wait(0.5f);
                game.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
                game.Wait(0.5f);
            }
            return game;
        }

        /// <summary>Unlocks the first plots, their crops paid with money given for it.</summary>
        static void Plant(GameSession game, int plots)
        {
            for (int i = 0; i < plots; i++)
            {
                game.Get<PlayerStateManager>().AddMoney(100000);
                game.Tap("PlotComponent #" + i, "Interact", "Down", "Gameplay");
                game.Wait(0.5f);
                game.Tap("PresetItem(Clone)", "OnClicked");
                game.Wait(0.5f);
            }
        }

        // The music boost's rewarded ad is the house ad (enabled, first in priority, from
        // the list the device cached): once its countdown ends its banner opens the ad's address,
        // and closing it counts the view and gives the boost.
        [Fact]
        public void HouseAdOnTheMusicBoostOpensItsAddressAndClosingGivesTheBoost()
        {
            using var game = Start();
            var state = game.Get<PlayerStateManager>();
            int viewed = state.State.AdsViewed;
            Assert.True(game.WaitFor(() => game.Get<AdsManager>().NativeAdsAdapter.AdAvailable(AdPlacement.MusicBoost), 20));
            game.Tap("ShortBoostComponent", "OnClicked");
            game.Wait(0.5f);
            game.Tap("SunMultiplier", "OnActivateClicked");
            var popup = game.Find<NativeAdsPopup>();
            Assert.NotNull(popup);
            game.Wait(5f);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { game.Tap(popup.name, "OnClickBanner"); } finally { Console.SetOut(console); }
            Assert.Contains("[OpenURL] https://promo.example/game", output.ToString());
            game.Tap(popup.name, "Hide");
            Assert.Equal(viewed + 1, state.State.AdsViewed);
            Assert.True(state.CurrentLocationState.GetBoost(BoostTypes.Music).TimeLeft() > 0);
            Assert.Equal(1f, Time.timeScale);
            NoExceptions(game);
        }

        // Before enough plots are in use the offer wall is closed and a tap on free gems shows
        // the video error; then the button shows and the wall's completed offer is credited as gems.
        [Fact]
        public void FreeGemsOfferWallCreditsItsOfferAsGems()
        {
            using var game = Start(true);
            var state = game.Get<PlayerStateManager>();
            game.Tap("FreeGemsController", "FreeGemsClicked");
            game.Wait(0.5f);
            var error = game.Find<GameScene>().ControllerSettings.PopupManager.VideoErrorPopup;
            Assert.True(error.IsVisible);
            game.Tap(error.name, "ManualHide");
            Plant(game, 2);
            var gems = state.State.Gems.Value;
            Assert.True(game.WaitFor(() => game.Find<FreeGemsController>().FreeGemsButton.activeSelf, 12));
            game.Tap("FreeGemsController", "FreeGemsClicked");
            Assert.True(game.WaitFor(() => state.State.Gems.Value > gems, 5));
            Assert.Equal(gems + IronSource.OfferCredits, state.State.Gems.Value);
            NoExceptions(game);
        }

        // With plots in use the partner button shows after its start-up delay; its popup plays
        // the partner's demo and gives the partner boost, counted against the daily limit.
        [Fact]
        public void PartnerBoostIsGivenAfterItsDemo()
        {
            using var game = Start(true);
            var state = game.Get<PlayerStateManager>();
            Plant(game, 2);
            game.Wait(30f);
            Assert.True(game.WaitFor(() => game.Find<AppOnboardButtonController>().AppOnboardButton.gameObject.activeSelf, 16));
            game.Tap("AppOnboardButtonController", "OnClick");
            game.Wait(0.5f);
            TapOn<AppOnboardMultiplierPopup>(game, "OnActivateClicked");
            var boost = state.CurrentLocationState.GetBoost(BoostTypes.AppOnboard);
            Assert.True(game.WaitFor(() => boost.TimeLeft() > 0, 5));
            Assert.Equal(1, state.State.AppOnBoardDailyLimit.Value);
            NoExceptions(game);
        }

        // While the partner's in-app zone is ready the gem card that supports it plays the
        // demo in place of a purchase and gives the card's gems (the first doubled: the
        // first-purchase sale is on); past the daily limit the card is bought from the store.
        [Fact]
        public void GemCardPlaysThePartnerDemoUpToTheDailyLimit()
        {
            using var game = Start(true);
            var state = game.Get<PlayerStateManager>();
            game.Tap("GameScene", "ToggleIAPMenu");
            game.Wait(0.5f);
            var gems = state.State.Gems.Value;
            for (int i = 1; i <= 3; i++)
            {
                game.Tap("IAPCardComponentPreset(Clone)#3", "OnClicked");
                Assert.True(game.WaitFor(() => state.State.AppOnBoardDailyLimit.Value == i, 5));
                game.Wait(0.5f);
            }
            Assert.Equal(gems + 4 * 1200, state.State.Gems.Value);
            BuyUnpaidThenPaid(game, "gems_pack_large", () => game.Tap("IAPCardComponentPreset(Clone)#3", "OnClicked"), () => state.State.Gems.Value > gems + 4 * 1200);
            Assert.Equal(gems + 5 * 1200, state.State.Gems.Value);
            NoExceptions(game);
        }

        // A gem pack from the IAP tab: the store answers unpaid and nothing is given; once the
        // store approves it, its receipt is validated and the pack's gems are booked as paid.
        [Fact]
        public void GemPackIsGivenOnlyWhenThePurchaseIsPaid()
        {
            using var game = Start(true);
            var state = game.Get<PlayerStateManager>();
            var gems = state.State.Gems.Value;
            game.Tap("GameScene", "ToggleIAPMenu");
            game.Wait(0.5f);
            game.Tap("IAPCardComponentPreset(Clone)", "OnClicked");
            game.Wait(1f);
            Assert.Equal(gems, state.State.Gems.Value);
            TestStore.Approve("gems_pack_small");
            game.Wait(0.5f);
            game.Tap("IAPCardComponentPreset(Clone)", "OnClicked");
            Assert.True(game.WaitFor(() => state.State.Gems.Value > gems, 5));
            // Twice the pack's 100: the first-purchase sale is on.
            Assert.Equal(gems + 200, state.State.Gems.Value);
            Assert.Equal(gems + 200, state.State.PaidGems);
            NoExceptions(game);
        }
    
        /// <summary>Whether a toast was given this text (toasts hide themselves again on their own).</summary>
        static bool Toasted(string text) => EngineHost.AllObjects.Where(g => g.GetComponent<MelleVel.Scenes.Game.Toast.Toast>() != null)
            .SelectMany(g => g.GetComponentsInChildren<TMPro.TMP_Text>(true)).Any(t => t.text != null && t.text.Contains(text));

        /// <summary>Buys with the store's answer: unpaid first (nothing changes), then approved.</summary>
        static void BuyUnpaidThenPaid(GameSession game, string productId, Action buy, Func<bool> given)
        {
            buy();
            game.Wait(1f);
            Assert.False(given());
            TestStore.Approve(productId);
            buy();
            Assert.True(game.WaitFor(given, 5));
        }

        // Restore purchases from the settings tab: on Android it only makes sure the store is
        // up (no toast); on Apple the store restores and the game toasts it.
        [Fact]
        public void RestorePurchasesToastsOnlyOnApple()
        {
            using var game = Start(true);
            game.Tap("GameScene", "ToggleMenu");
            game.Tap("MenuManager", "SwitchTab", "Settings");
            game.Tap("SettingController", "RestorePurchasesClicked");
            game.Wait(1f);
            Assert.True(game.Get<MelleVel.IAP.IAPManager>().IsInitialized);
            Assert.False(Toasted("Purchases Restored!"));
            Application.platform = RuntimePlatform.IPhonePlayer;
            try { game.Tap("SettingController", "RestorePurchasesClicked"); game.Wait(0.5f); }
            finally { Application.platform = RuntimePlatform.Android; }
            Assert.True(Toasted("Purchases Restored!"));
            NoExceptions(game);
        }

        // The first plot brings the starter offer; its button opens the offer popup with its
        // skin's content and the game's own prices; its buy button reaches billing (unpaid, then
        // paid): the offer's contents are given, the offer is spent and the popup closes.
        [Fact]
        public void SpecialOfferGivesItsContentsWhenPaid()
        {
            using var game = Start(true);
            var state = game.Get<PlayerStateManager>();
            state.AddMoney(100000);
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            game.Wait(0.5f);
            game.Tap("PresetItem(Clone)", "OnClicked");
            game.Wait(1f);
            var offer = game.Get<MelleVel.SpecialOffers.SpecialOffersManager>().CurrentSpecialOffer.Value;
            Assert.Equal("starter-pack", offer.Key);
            game.WaitForOfferSkin();
            game.Tap("SpecialOfferButtonController", "OfferButtonClicked");
            game.Wait(0.5f);
            var popup = game.Find<SpecialOfferPopup>();
            Assert.True(popup.IsVisible);
            var content = game.Find<MelleVel.SpecialOffers.Remote.SpecialOfferComponent>();
            Assert.Equal("$2.99", content.TextPrice[0].text);
            Assert.Equal("<s color=#FF0000>4.98 USD", content.TextDisountPrice[0].text);
            var gems = state.State.Gems.Value;
            var jars = state.CurrentLocationState.Jars.Value;
            BuyUnpaidThenPaid(game, "offer_starter_pack", () => game.Tap(content.name, "OnBuyClicked"), () => offer.OfferState.Purchased);
            Assert.Equal(gems + 150, state.State.Gems.Value);
            Assert.Equal(jars + 5, state.CurrentLocationState.Jars.Value);
            game.Wait(0.5f);
            Assert.False(popup.IsVisible);
            NoExceptions(game);
        }

        // Left idle, the starter offer opens on its own once the idle time (5 s) has passed.
        [Fact]
        public void StarterOfferOpensItselfAfterTheIdleTime()
        {
            using var game = Start(true);
            game.Get<PlayerStateManager>().AddMoney(100000);
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            game.Tap("PresetItem(Clone)", "OnClicked");
            game.WaitForOfferSkin();
            game.Wait(4.5f);
            Assert.Null(game.Find<SpecialOfferPopup>());
            game.Wait(1f);
            Assert.True(game.Find<SpecialOfferPopup>().IsVisible);
            NoExceptions(game);
        }

        // During the first-purchase sale its button shows and opens the menu; the first gem
        // pack bought gives its gems twice, the next one once.
        [Fact]
        public void FirstPurchaseInTheSaleGivesDoubleGems()
        {
            using var game = Start(true);
            game.Wait(1.5f);
            Assert.True(game.Find<Sale2xFirstPurchaseButtonController>().contentRoot.activeSelf);
            game.Tap("Sale2xFirstPurchaseButtonController", "OnButtonClicked");
            game.Tap("MenuManager", "SwitchTab", "IAP");
            game.Wait(0.5f);
            var state = game.Get<PlayerStateManager>();
            var gems = state.State.Gems.Value;
            BuyUnpaidThenPaid(game, "gems_pack_small", () => game.Tap("IAPCardComponentPreset(Clone)", "OnClicked"), () => state.State.Gems.Value > gems);
            Assert.Equal(gems + 200, state.State.Gems.Value);
            game.Wait(1f);
            Assert.False(game.Find<Sale2xFirstPurchaseButtonController>().contentRoot.activeSelf);
            TestStore.Approve("gems_pack_small");
            game.Tap("IAPCardComponentPreset(Clone)", "OnClicked");
            Assert.True(game.WaitFor(() => state.State.Gems.Value > gems + 200, 5));
            Assert.Equal(gems + 300, state.State.Gems.Value);
            NoExceptions(game);
        }

        // The VIP button of the menu opens the subscription popup, whose labels show the store
        // price, the trial length and each perk's amount from the settings; its buy button reaches
        // billing (unpaid, then paid): the player is subscribed, a reward is claimable and the
        // receipt is tracked on the game server. Two cooldowns away from the game unsubscribed before
        // it give one cooldown's reward besides the subscription's own, not one per cooldown away.
        [Fact]
        public void SubscriptionWhenPaidSubscribesAndTracksTheReceipt()
        {
            using var game = Start(true);
            var vip = game.Get<GameSettingsManager>().CurrentLocationSettings.SubscriptionSettings.Single();
            game.Server.Clock = () => DateTime.UtcNow.AddSeconds(2 * vip.RewardCooldownTimer + 60);
            Host.Commands.Run("pause");
            Host.Commands.Run("resume");
            game.Tap("GameScene", "ToggleMenu");
            // The VIP button shows once its skin is in.
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Subscription.SubscriptionButtonController>() != null, 10));
            game.Tap("ButtonController(Clone)", "OnActivateClicked");
            game.Wait(0.5f);
            Assert.True(game.Find<MelleVel.Subscription.Popup.SubscriptionPopup>().IsVisible);
            var offer = game.Find<MelleVel.Subscription.SubscriptionActivateComponent>();
            static string Shown(Component label) => label.GetComponent<TMPro.TMP_Text>()?.text;
            Assert.Equal("Try 3d free, then $4.99 a week", Shown(offer.TextBuyButton[0]));
            Assert.Equal("Gems every day: 50", Shown(offer.TextGemsDesc));
            Assert.Equal("Gold jars every day: 1", Shown(offer.TextGoldJarsDesc));
            Assert.Equal("x2 profit", Shown(offer.TextProfitMultiplierTitle));
            Assert.Equal("x2 idle income", Shown(offer.TextIdleIncomeMultiplierTitle));
            BuyUnpaidThenPaid(game, "vip_weekly", () => game.Tap("ContainerSubscriptionActivate", "OnBuyClicked"), () => vip.SubscriptionState.IsSubscribed.Value);
            Assert.True(vip.SubscriptionState.ClaimableCount.Value > 0);
            game.Wait(0.1f);
            Assert.Equal(2, vip.SubscriptionState.ClaimableCount.Value);
            Assert.True(game.WaitFor(() => game.Server.WasCalled("players/subscription/track"), 10));
            NoExceptions(game);
        }

        // The album button (shown once the album's skin is in) opens its description popup,
        // whose purchase reaches billing (unpaid, then paid): the album is owned, with its
        // bundled decoration, and its download popup opens.
        [Fact]
        public void AlbumWhenPaidIsOwnedWithItsDecoration()
        {
            using var game = Start(true);
            var album = game.Get<GameSettingsManager>().Setting.AlbumSettings.Single();
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Album.AlbumButtonController>().Container.activeSelf, 5));
            BuyUnpaidThenPaid(game, "album_summer", () =>
            {
                game.Tap("AlbumButtonController", "OnClick");
                Assert.True(game.Find<MelleVel.Album.Popups.AlbumDescriptionPopup>().IsVisible);
                game.Tap("AlbumDescriptionPopup(Clone)", "PurchaseClicked");
            }, () => album.IsPurchased);
            Assert.StartsWith("GPA.", album.AlbumState.TransactionID);
            var led = game.Get<MelleVel.ItemDecoration.ItemDecorationManager>().ItemCollectionSetting.Single(x => x.ItemID == "led-festival");
            Assert.True(led.ItemState.Purchased.Value);
            Assert.True(game.Find<MelleVel.Album.Popups.AlbumDownloadPopup>().IsVisible);
            NoExceptions(game);
        }
    }
}
