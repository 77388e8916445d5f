using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel;
using MelleVel.Achievement;
using MelleVel.Album;
using MelleVel.Assets;
using MelleVel.Common;
using MelleVel.Common.Elements.UI;
using MelleVel.Common.Layouts;
using MelleVel.Common.Tabs;
using MelleVel.ItemDecoration.Popups;
using MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI;
using MelleVel.Scenes.Game.Popups.DestinationEvent;
using MelleVel.Scenes.Game.Popups.GoalTournament;
using MelleVel.Scenes.Game.Popups.GrowGoal;
using TMPro;
using UnityEngine.UI;
using MelleVel.Base;
using MelleVel.DailyRewards;
using MelleVel.DestinationEvent;
using MelleVel.FreeCrate;
using MelleVel.GrowGoal;
using MelleVel.ItemDecoration;
using MelleVel.Location;
using MelleVel.Monetization.NativeAds;
using MelleVel.Location.Popups;
using MelleVel.Location.Popups.SelectLocationElements;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Installer;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Menu.Elements;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Scenes.Game.Popups.AdminGift;
using MelleVel.Scenes.Game.Popups.CommunityCodes;
using MelleVel.Scenes.Game.Popups.IdleIncome;
using MelleVel.Scenes.Game.Popups.NewsLetter;
using MelleVel.Scenes.Game.Toast;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.SpecialOffers;
using MelleVel.Subscription;
using MelleVel.Subscription.Elements;
using Mellevel.DestinationEvent;
using Mellevel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Doopers;
using UnityEngine;
using Zenject;

namespace Host
{
    /// <summary>
    /// The Game scene: camera, the GameScene object (scene, layout references, controllers, popups,
    /// menu, HUD, boosts), one plot placeholder per plot of the current location, and the prefabs the
    /// scene's code loads from Resources or takes from AssetResources.PopupPrefabs.
    /// </summary>
    public static class GameSceneBuilder
    {
        /// <summary>Components the code looks up under the HUD rather than through fields.</summary>
        static readonly Type[] HudTypes =
        {
            typeof(DailyRewardButtonController), typeof(GrowGoalButtonController), typeof(ItemDecorationButtonController),
            typeof(AppOnboardButtonController), typeof(PlotUpgradesButtonController), typeof(FreeGemsController),
            typeof(LocationButtonController), typeof(SubscriptionHomeController), typeof(RedeemCodeController),
            typeof(IdleIncomeButtonController), typeof(NewsletterHomeButtonController), typeof(AdminGiftController),
            typeof(ExperienceController), typeof(FlyingCoinsController), typeof(JarHudController),
            typeof(AchievementButtonController), typeof(SpecialOfferButtonController), typeof(Sale2xFirstPurchaseButtonController),
            typeof(SubscriptionButtonController), typeof(AlbumButtonController), typeof(GoalTournamentJoinButtonController),
            typeof(DestinationEventProgress), typeof(DestinationEventDealsButtonController), typeof(SkipTutorialButtonController),
            typeof(ToastManager),
        };

        /// <summary>The farm's objects the code finds under the GameScene object.</summary>
        static readonly Type[] WorldTypes =
        {
            typeof(ShortBoostComponent), typeof(LongBoostComponent), typeof(TurntableBoostComponent), typeof(SofaComponent),
        };

        /// <summary>Prefabs the scene's code loads from Resources, with the component each carries.</summary>
        static readonly (string, Type)[] ResourcePrefabs =
        {
            ("Prefabs/Elements/[UI] PlotUpgrade Mode", typeof(PlotUpgradeModeSlideComponent)),
            ("Prefabs/Elements/ScreenCaptureSetup", typeof(CaptureController)),
            ("Prefabs/Elements/[Preset] Drone Failed Reward", typeof(PremiumDroneRewardFailedAnimationComponent)),
            ("Prefabs/Elements/[Preset] TimeSkip Animation", typeof(TimeSkipComponent)),
            ("Prefabs/Elements/[Preset] Plot Multiplier Animation", typeof(PlotMultiplierAnimationComponent)),
            ("Prefabs/Elements/[Preset] Instant Harvest Animation", typeof(InstantHarvestAnimationComponent)),
            ("Prefabs/Elements/[Preset] Briefcase Drop Animation", typeof(BriefcaseDropAnimationComponent)),
            ("Prefabs/Elements/[Preset] Settings Language", typeof(LanguageButtonController)),
            ("Prefabs/Elements/[Preset] Settings Redeem Code", typeof(RedeemCodeButtonController)),
            ("Prefabs/Elements/[Preset] Free Crate Card", typeof(FreeCrateCardComponent)),
            ("Prefabs/[Container] LED Particles", typeof(ParticleSystem)),
            ("MenuCardIconLoader", typeof(GameObject)),
            ("Prefabs/Elements/AdsGuard", typeof(AdsGuard)),
            ("Prefabs/NativeAdsPopup", typeof(NativeAdsPopup)),
        };

        /// <summary>Components the code gets from its own object (GetComponent), each with those it expects beside it.</summary>
        static readonly Type[][] Companions =
        {
            new[] { typeof(DjNodeAnimator), typeof(Animation) }, new[] { typeof(FadeBlackComponent), typeof(Image) },
            new[] { typeof(PopupOverlayComponent), typeof(Image) }, new[] { typeof(ManualHideTrigger), typeof(Image), typeof(Button) },
            new[] { typeof(GameInterfaceBasedSprite), typeof(Image) }, new[] { typeof(SkinnedGameSpriteAutoResizer), typeof(SkinnedGameSprite) },
            new[] { typeof(GrowGoalCard), typeof(CanvasGroup) }, new[] { typeof(GoalTournamentActivePopup), typeof(GoalTournamentLeaderboard) },
            new[] { typeof(ItemStorePopup), typeof(TabsContainer) }, new[] { typeof(FriendsLeaderboardPopup), typeof(TabsContainer) },
            new[] { typeof(InviteLinkLoader), typeof(Image), typeof(Button) }, new[] { typeof(DestinationEventRewardCard), typeof(Animator), typeof(Image), typeof(Button) },
            new[] { typeof(CashComponent), typeof(TextMeshProUGUI) }, new[] { typeof(GemsComponent), typeof(TextMeshProUGUI) },
            new[] { typeof(JarsComponent), typeof(TextMeshProUGUI) }, new[] { typeof(MainFarmCashComponent), typeof(TextMeshProUGUI) },
            new[] { typeof(MetacurrencyComponent), typeof(TextMeshProUGUI) }, new[] { typeof(MoneyComponent), typeof(TextMeshProUGUI) },
            new[] { typeof(OpenHyperLink), typeof(TextMeshProUGUI) }, new[] { typeof(LayoutAsChild), typeof(ContentSizeFitter) },
            new[] { typeof(IsometricSorterCanvas), typeof(Canvas) }, new[] { typeof(IsometricSorterSpriteRenderer), typeof(SpriteRenderer) },
        };

        static GameSceneBuilder()
        {
            // Card templates the code sets up before showing a copy.
            SceneFill.InactivePresets.UnionWith(new[] { "PresetHarvestBonusCard", "GoldPlotCardComponentPreset", "CardPreset" });
            SceneFill.SceneTypes.UnionWith(typeof(GameSceneControllers).GetFields().Select(f => f.FieldType));
            SceneFill.SceneTypes.Add(typeof(GameLayoutReferences));
            foreach (var with in Companions) SceneFill.Companions[with[0]] = with.Skip(1).ToArray();
            SceneFill.PrefabFields.Add("DefaultSkin");
            SceneFill.Children[typeof(SelectLocationPopup)] = new[] { typeof(DefaultLocationCard) };
            SceneFill.Children[typeof(AdsGuard)] = SceneFill.Children[typeof(NativeAdsPopup)] = new[] { typeof(Canvas) };
            // Each popup's close button (the back key closes a popup that has one, when it allows).
            foreach (var t in typeof(BasePopup).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BasePopup))))
                SceneFill.Children[t] = SceneFill.Children.GetValueOrDefault(t, Type.EmptyTypes).Append(typeof(ManualHideTrigger)).ToArray();
            SceneFill.Hidden.UnionWith(new[] { "AchievementsPopup.PresetItem", "GameStatsPopup.PresetItem", "CrateInfoPopup.CrateDropInfoPreset",
                "CrateOpenPopup.PresetCard", "CrateOpenPopup.PresetCrate", "ExperienceController.LevelUpToastManager", "ToastManager.UnlockToastManager" });
            // Row templates the friends and language popups pool beside themselves.
            SceneFill.Hidden.UnionWith(new[] { "FriendsLeaderboardPopup.FriendItemUIPreset", "FriendsLeaderboardPopup.FacebookFriendItemPreset",
                "FriendsLeaderboardPopup.InboxItemUIPreset", "ChangeLanguagePopup.PresetItem" });
            SceneFill.FieldCompanions["PlantingComponent.PanelTransform"] = new[] { typeof(SortingGroupOffset) };
            SceneFill.FieldCompanions["MachinePartAnimation.DropImageTransform"] = new[] { typeof(SpriteRenderer) };
            SceneFill.FieldCompanions["ItemDecorationCard.ButtonPurchase"] = new[] { typeof(Image), typeof(Button) };
            SceneFill.FieldCompanions["GameLayoutReferences.PlantingButton"] = new[] { typeof(Image), typeof(Button) };
            // The event's collect screen: its button in a row, its cards in a scroll view (the code hides their parents).
            SceneFill.InRow.Add("DestinationEventProgressPopup.CollectButton");
            SceneFill.Nested["DestinationEventProgressPopup.CollectRewardCardsRoot"] = new[] { "CollectScroll", "Viewport", "Content" };
            SceneFill.FieldCompanions["GrowGoalPopup.Container"] = new[] { typeof(CanvasGroup) };
            SceneFill.FieldCompanions["CloudConflictPopup.Container"] = new[] { typeof(VerticalLayoutGroup) };
            // Each save card's label lies in a row the card hides when the value is empty.
            SceneFill.InRow.UnionWith(new[] { "Coins", "Cash", "Gems", "GoldBars", "Level", "Season", "DJBoost", "LedBoost", "Strains", "ItemDecoration" }.Select(n => "StateComponent.Text" + n));
            SceneFill.FieldCompanions["CrateOpenPopup.PresetCrate"] = new[] { typeof(SkinnedCrateIcon), typeof(Animator), typeof(CrateAnimationController) };
            SceneFill.Unset.UnionWith(new[] { "CrateOpenPopup.CurrentCrate", "CrateOpenPopup.CurrentCard", "CrateOpenPopup.CurrentCrateSkin" });
            SceneFill.FieldCompanions["BorrowUIGameObject.Container"] = new[] { typeof(BorrowUIGameObjectTrigger) };
            // The turntable's countdown label keeps its "{time}" filled through its LocalizedText; the gift a finger taps is the global gift's.
            SceneFill.FieldCompanions["TurntableBoostComponent.TimeLeftBeforeForceEndText"] = new[] { typeof(MelleVel.Localization.LocalizedText) };
            SceneFill.FieldCompanions["GlobalGiftController.GiftContainer"] = new[] { typeof(GlobalGiftComponent) };
            // The VIP offer's labels, whose authored texts take the subscription's price, trial and perks.
            foreach (var (field, text) in new[] { ("TextBuyButton", "[#Subscription.Buy]"), ("TextGemsDesc", "[#Subscription.Gems]"), ("TextGoldJarsDesc", "[#Subscription.GoldJars]"),
                ("TextProfitMultiplierTitle", "[#Subscription.Profit]"), ("TextIdleIncomeMultiplierTitle", "[#Subscription.IdleIncome]") })
                SceneFill.Texts["SubscriptionActivateComponent." + field] = text;
        }

        public static void Build()
        {
            SceneFill.Reset();
            var settings = ProjectContext.Instance.Container.Resolve<GameSettingsManager>();
            RegisterPrefabs();

            var root = SceneFill.Obj("Game", null, false);
            var camera = SceneFill.Obj("Main Camera", root.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var go = SceneFill.Obj("GameScene", root.transform);
            var scene = SceneFill.Share(go.AddComponent<GameScene>());
            var layout = SceneFill.Share(go.AddComponent<GameLayoutReferences>());
            scene.RootElements = new[] { go };

            // The controllers exist before anything is filled, so every field of their types points at them.
            scene.ControllerSettings = new GameSceneControllers();
            var controllers = typeof(GameSceneControllers).GetFields().Where(x => typeof(Component).IsAssignableFrom(x.FieldType)).ToList();
            foreach (var f in controllers)
            {
                f.SetValue(scene.ControllerSettings, SceneFill.Share(SceneFill.AddWith(SceneFill.Obj(f.Name, go.transform), f.FieldType)));
            }
            var popups = scene.ControllerSettings.PopupManager;
            foreach (var f in typeof(GamePopupManager).GetFields().Where(x => typeof(BasePopup).IsAssignableFrom(x.FieldType)))
            {
                f.SetValue(popups, SceneFill.Share(SceneFill.AddWith(SceneFill.Obj(f.Name, popups.transform, false), f.FieldType)));
            }
            BuildMenu(scene.ControllerSettings.MenuManager);
            // The tournament collect popup's prize card is its leaderboard's current prize.
            var collect = popups.GoalTournamentCollectRewardsPopup;
            collect.Leaderboard = SceneFill.Add<GoalTournamentLeaderboard>(collect.transform, "Leaderboard");
            collect.Prize = collect.Leaderboard.CurrentPrize;
            foreach (var c in controllers.Select(f => (Component)f.GetValue(scene.ControllerSettings))) SceneFill.Fill(c, c.transform, 0);
            // The watering slide is planting mode's panel: shown, and its OnEnable run, in that mode only.
            scene.ControllerSettings.WateringModeSlideComponent.gameObject.AddComponent<GameInterfaceBasedVisibility>().PlantingMode = true;
            foreach (var c in popups.GetComponentsInChildren<BasePopup>(true)) { SceneFill.Fill(c, c.transform, 0); SceneFill.Animate(c.gameObject); }
            // Each tournament leaderboard filled, with rows for the top three and the five around the player (what the server sends).
            foreach (var board in popups.GetComponentsInChildren<GoalTournamentLeaderboard>(true))
            {
                if (board.ContentRoot == null) SceneFill.Fill(board, board.transform, 0);
                foreach (var (list, rows) in new[] { (board.LeaderboardTop3Root, 3), (board.LeaderboardSurroundingRoot, 5) })
                    for (int i = 0; i < rows; i++) SceneFill.Add<TournamentLeaderboardRow>(list, "Row").DefaultProfilePictures = new[] { new Sprite() };
            }
            // Each popup lies on its overlay (BasePopup.Overlay looks it up among the children).
            foreach (var c in popups.GetComponentsInChildren<BasePopup>(true).Where(c => c.Overlay == null)) SceneFill.Add<PopupOverlayComponent>(c.transform, "Overlay");
            foreach (var c in popups.GetComponentsInChildren<BasePopup>(true)) SceneFill.Add<ManualHideTrigger>(c.transform);
            // The crate info's drop template is the first entry of its list.
            var crateInfo = popups.CrateInfoPopup;
            crateInfo.CrateDropInfoPreset.transform.SetParent(crateInfo.CrateDropListRoot, false);
            crateInfo.CrateDropInfoPreset.gameObject.SetActive(true);

            // HUD: the layout's containers, with the controllers the layout searches for.
            layout.GameplayUIContainer = SceneFill.Obj("GameplayUIContainer", go.transform);
            layout.Hud = SceneFill.Obj("Hud", layout.GameplayUIContainer.transform);
            foreach (var t in HudTypes) SceneFill.Add(t, layout.Hud.transform);
            // The code hides these buttons' parents, each the button's own holder.
            layout.TournamentButton = SceneFill.Obj("TournamentButton", SceneFill.Obj("Tournament", layout.Hud.transform).transform);
            layout.DestinationEventButton = SceneFill.Obj("DestinationEventButton", SceneFill.Obj("DestinationEvent", layout.Hud.transform).transform);
            layout.DestinationEventDealsButton = SceneFill.Obj("DestinationEventDealsButton", SceneFill.Obj("DestinationEventDeals", layout.Hud.transform).transform);
            SceneFill.Fill(layout, layout.Hud.transform, 0);
            var world = WorldTypes.Select(t => SceneFill.Add(t, go.transform)).ToList();

            // The farm's background under the skin manager: the harvest vehicle and the decoration slots.
            var background = SceneFill.Add<DefaultGameBackground>(scene.ControllerSettings.GameSkinManager.transform, "Background");
            var vehicle = background.Vehicle;
            vehicle.TruckContainer.name = "[Container] Truck";
            background.ReplaceableItems = new[] { ItemDecorationType.Ride, ItemDecorationType.LED, ItemDecorationType.Kennel, ItemDecorationType.Couch }
                .Select(type => new ReplaceableItemSetting { ItemType = type, Container = background.transform,
                    Default = type == ItemDecorationType.Ride ? vehicle.gameObject : SceneFill.Obj(type.ToString(), background.transform) }).ToArray();

            // Plots: one placeholder per plot of the current location.
            var plots = scene.PlotsSettings = new GameScenePlotSettings { PlotsContainer = SceneFill.Obj("PlotsContainer", go.transform) };
            plots.PlotsPlaceHolders = Enumerable.Range(0, settings.CurrentLocationSettings.Plots.Count)
                .Select(i => SceneFill.Obj("PlotPlaceHolder #" + i, plots.PlotsContainer.transform)).ToArray();
            SceneFill.Fill(plots, go.transform, 0);
            plots.PlotPreset.DefaultPlotBackground.gameObject.AddComponent<SkinnedGameSprite>();
            // The bud's collect clip ends by handing the bud back to the pool.
            plots.BudCollectAnimation.name = "BudCollect";
            plots.BudCollectAnimation.events = new[] { new AnimationEvent { time = 1f, functionName = "OnAnimationFinished" } };

            // What a touch can hit (TouchController casts at the touch's world point): the plots in
            // two columns from the bottom, the boosts and the sofa above them, the vehicle on top.
            Touchable(plots.PlotPreset, 0, 0);
            for (int i = 0; i < plots.PlotsPlaceHolders.Length; i++) plots.PlotsPlaceHolders[i].transform.position = new Vector3(i % 2 * 2.8f - 1.4f, i / 2 * 1.6f - 4f, 0);
            for (int i = 0; i < world.Count; i++) Touchable(world[i], i * 1.4f - 2.1f, 1.5f);
            Touchable(vehicle, 0, 3.5f);
            // The skin's promo drone, the settings' drone "FacebookIncentive".
            var promo = (Drone)SceneFill.Prefab(typeof(FacebookIncentiveDrone), "FacebookIncentiveDrone");
            promo.DroneID = "FacebookIncentive";
            scene.ControllerSettings.GameSkinManager.DefaultSkin.Drones = new List<Drone> { promo };
            foreach (var drone in scene.ControllerSettings.GameSkinManager.DefaultSkin.AllDrones) Touchable(drone, 0, 0);
            Touchable(scene.ControllerSettings.GlobalGiftController.GiftContainer.transform, 2.1f, 3.5f);
            SceneFill.Fill(scene, go.transform, 0);

            var installer = root.AddComponent<GameSceneInstaller>();
            installer.Scene = scene;
            SceneContext.Run(root, installer);
        }

        /// <summary>
        /// The menu (hidden until MenuManager.Show): its tabs under the tab container, each card
        /// list (and the settings panel) in its tab's content, the left buttons' list.
        /// </summary>
        static void BuildMenu(MenuManager menu)
        {
            menu.gameObject.SetActive(false);
            SceneFill.Obj("[List] Left Buttons", SceneFill.Obj("[Container] Buttons", menu.transform).transform);
            // The tabs' buttons lie in the menu's "Container" (the boulder tutorial takes its first child's).
            menu.TabContainer = SceneFill.Add<TabsContainer>(SceneFill.Obj("Container", menu.transform).transform, "TabContainer");
            var tabs = new[] { ("General", "GeneralUpgradeList"), ("Coins", "MoneyUpgradeList"), ("Cash", "SeedUpgradeList"), ("Gems", "GemUpgradeList"),
                ("GemsPlot", "GemsUpgradePlotList"), ("GoldBar", "GoldPlotList"), ("IAP", "IAPUpgradeList"), ("Settings", null) };
            foreach (var (tab, list) in tabs)
            {
                var item = SceneFill.Add<TabItem>(menu.TabContainer.transform, "TabItem" + tab);
                item.Key = tab;
                typeof(MenuManager).GetField("TabItem" + tab).SetValue(menu, item);
                if (list != null) typeof(MenuManager).GetField(list).SetValue(menu, SceneFill.Obj(list, item.Content.transform).transform);
            }
            menu.SettingController = SceneFill.Add<SettingsController>(menu.TabItemSettings.Content.transform, "SettingController");
            // The newsletter button of the settings panel, which no field points at.
            SceneFill.Add<MelleVel.Scenes.Game.Popups.Newsletter.NewsletterMenuButtonController>(menu.SettingController.transform);
        }

        static void Touchable(Component c, float x, float y)
        {
            c.transform.position = new Vector3(x, y, 0);
            c.gameObject.layer = LayerMask.NameToLayer("Gameplay Interactable");
            c.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
        }

        /// <summary>
        /// Once per run: the Resources prefabs, the crops' prefabs and the popups GamePopupManager
        /// makes on demand (AssetResources.PopupPrefabs, each an inactive prefab).
        /// </summary>
        static void RegisterPrefabs()
        {
            if (!SceneFill.Assets.TryGetValue(typeof(CrateSkinsPrefab), out var crates) || crates == null)
            {
                // The crates' skins: one per skin type.
                var skins = (CrateSkinsPrefab)SceneFill.Prefab(typeof(CrateSkinsPrefab), "CrateSkins");
                foreach (CrateSkinType type in Enum.GetValues(typeof(CrateSkinType)))
                {
                    var skin = new CrateSkin { SkinType = type };
                    SceneFill.Fill(skin, null, 0);
                    skins.Skins.Add(skin);
                }
                SceneFill.Assets[typeof(CrateSkinsPrefab)] = skins;
            }
            foreach (var (path, type) in ResourcePrefabs.Where(p => Resources.Load<GameObject>(p.Item1) == null))
            {
                var prefab = type == typeof(GameObject) ? EngineHost.BuildPrefab(path, () => new GameObject(path))
                    : SceneFill.Prefab(type, path.Split('/').Last()).gameObject;
                // The native ad's popup is saved hidden: the adapter gives it its ad, then shows it.
                if (type == typeof(NativeAdsPopup)) prefab.SetActive(false);
                EngineHost.RegisterPrefab(path, prefab);
            }
            // The time skip's particles tint one material (its fade reads the first).
            var timeSkip = Resources.Load<GameObject>("Prefabs/Elements/[Preset] TimeSkip Animation").GetComponent<TimeSkipComponent>();
            if (timeSkip.ParticlesMaterials.Length == 0) timeSkip.ParticlesMaterials = new[] { new Material { name = "TimeSkipParticles" } };
            foreach (var path in new[] { "Prefabs/Products/[Prefab] Plant1", "Prefabs/Products/[Prefab] PlantLoading" })
            {
                if (Resources.Load<GameObject>(path) != null) continue;
                EngineHost.BuildPrefab(path, () =>
                {
                    var product = SceneFill.Obj(path.Split('/').Last(), null);
                    var animator = SceneFill.Obj("[Animator]", product.transform).transform;
                    SceneFill.Obj("Bud", SceneFill.Obj("[Container] Bud", animator).transform);
                    SceneFill.Obj("[Sprite] Plant", SceneFill.Obj("[Container] Product", animator).transform);
                    return product;
                });
            }
            var assets = AssetResources.Instance;
            if (assets.PopupPrefabs == null) assets.PopupPrefabs = new List<BasePopup>();
            // The manager's popup properties, and the one other popup the code asks GetDynamicPopup for.
            var dynamic = typeof(GamePopupManager).GetProperties().Where(x => typeof(BasePopup).IsAssignableFrom(x.PropertyType))
                .Select(x => x.PropertyType).Append(typeof(DestinationEventLeaderboardPopup));
            foreach (var t in dynamic)
            {
                if (assets.PopupPrefabs.Any(x => x != null && x.GetType() == t)) continue;
                assets.PopupPrefabs.Add((BasePopup)SceneFill.Prefab(t, t.Name));
            }
            // The decoration store's card lists: one per item type its misc container doesn't hold.
            var store = assets.GetPopupPrefab<ItemStorePopup>();
            if (store.CardsContainer.Length == 0)
                store.CardsContainer = new[] { ItemDecorationType.Ride, ItemDecorationType.LED, ItemDecorationType.Drone }
                    .Select(type => new ItemStorePopupStoreList { ItemType = type, Container = SceneFill.Obj(type + "Cards", store.transform).transform }).ToArray();
        }
    }
}
