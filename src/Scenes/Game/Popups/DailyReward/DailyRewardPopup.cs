/*
 * Shows the daily reward calendar as a grid of items, lets the player select any day, and claims
 * the one reward that is currently claimable. Refresh builds the grid once from
 * DailyRewardManager's calendar, binds every item to its calendar entry and picks a default
 * selection. ItemClicked then shows either the claim button or a disabled button whose text
 * explains why that day cannot be claimed. OnClaimClicked writes the claim into DailyRewardState,
 * grants the reward through PlayerStateManager or a follow-up popup, and sends analytics. Update
 * runs every frame to show a countdown title, reruns Refresh once the countdown runs out, and
 * closes the popup when time is not online and synced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MelleVel.Achievement;
using MelleVel.Base;
using MelleVel.DailyRewards;
using MelleVel.DailyRewards.Settings;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent.Popups;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.State;
using MelleVel.State.Helpers;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Scenes.Game.Popups.Metacurrency;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

namespace MelleVel.Scenes.Game.Popups.DailyReward
{
    /// <summary>
    /// Popup for the daily reward calendar. Its dependencies arrive through Construct and must be
    /// set before OnEnable runs, because OnEnable, Refresh and Update all dereference them.
    /// </summary>
    public class DailyRewardPopup : BaseDestinationEventPopup
    {
        /// <summary>
        /// One item per calendar entry, in calendar order, so a list index is also a reward index.
        /// Refresh fills it only on its first run.
        /// </summary>
        public List<DailyRewardItem> Collection = new List<DailyRewardItem>();

        /// <summary>
        /// Text and colour pairs that OnEnable applies each time the popup is shown.
        /// </summary>
        public DailyRewardTextColor[] TextColors;

        /// <summary>
        /// Template that CreateItem clones for every grid cell. Its rect width is also used to work
        /// out the horizontal spread of the columns.
        /// </summary>
        public DailyRewardItem RewardPreset;
        public RectTransform ItemsContainer;

        public GameObject ClaimContainer;
        public GameObject CannotClaimContainer;

        public TextMeshProUGUI CannotClaimButtonText;

        public TextMeshProUGUI MonthTitle;
        public TextMeshProUGUI MainTitle;

        /// <summary>
        /// Set once the grid has been built, so later Refresh calls only rebind the existing items
        /// instead of adding duplicates.
        /// </summary>
        protected bool PreparedUI = false;

        /// <summary>
        /// Index of the day the player is viewing. It is null until Refresh or ItemClicked assigns
        /// it.
        /// </summary>
        public int? SelectedIndex = null;
        /// <summary>
        /// Item that OnClaimClicked acts on. Only a claim whose ItemIndex matches
        /// ClaimableRewardIndex grants anything.
        /// </summary>
        protected DailyRewardItem LastSelected;

        protected GameSettingsManager GameSettingsManager;
        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected FacebookManager FacebookManager;
        protected AnalyticsManager AnalyticsManager;
        protected TimeManager TimeManager;
        protected AchievementManager AchievementManager;
        protected LocationManager LocationManager;

        public override bool IsAutoHideTriggerAllowed => false;

        public override InventoryFlag HasInventory => InventoryFlag.All;

        public DailyRewardManager DailyRewardManager => GameScene.DailyRewardManager;

        /// <summary>
        /// Uses the plain title key when the player is not visiting another location. Otherwise it
        /// uses a title key with a "location" parameter set to the current location id.
        /// </summary>
        public LocalizedTextParameters DailyRewardTitle
        {
            get
            {
                if (!LocationManager.IsVisiting)
                    return "[#Popups.DailyReward.Title1]";

                var loc = new LocalizedTextParameters("[#Popups.DailyReward.LocationTitle1]");
                loc.SetParameter("location", GameSettingsManager.CurrentLocationSettings.LocationId);
                return loc;
            }
        }

        /// <summary>
        /// When the player is not visiting, the popup can be closed by hand only while no daily
        /// reward notification is pending. If one is pending, the player has to go through the
        /// claim button, which calls ManualHide itself.
        /// </summary>
        public void OnEnable()
        {
            if (!LocationManager.IsVisiting)
                IsManualHideTriggerAllowed.Value = !GameScene.DailyRewardManager.NotificationStatus.Value;

            // The manager is initialised here only if it has not been already. Refresh then calls
            // Initialize again on every run.
            if (!GameScene.DailyRewardManager.HasInitialized)
                GameScene.DailyRewardManager.Initialize();

            for (var i = 0; i < TextColors.Length; i++)
            {
                TextColors[i].Text.color = TextColors[i].Color;
            }

            // The grid is built or rebound each time the popup becomes visible.
            Refresh();
        }

        /// <summary>
        /// Rebuilds the view from the manager's calendar and state. It then selects the claimable
        /// day, or the day after the last claimed one, and scrolls to it.
        /// </summary>
        public void Refresh()
        {
            DailyRewardManager.Initialize();
            var Calendar = DailyRewardManager.GetRewardsCalender();
            // The layout below runs only the first time. Items are spread over rows of ten, with
            // columns linearly spaced between the container's left and right edges, inset by half
            // an item width.
            if (!PreparedUI)
            {
                var ItemRect = RewardPreset.transform as RectTransform;
                float WidthSpacing = ItemsContainer.rect.width - ItemRect.rect.width;
                float FromX = -(WidthSpacing / 2);
                float ToX = WidthSpacing / 2;
                float RowItems = 10f;
                for (var i = 0; i < Calendar.Count; i++)
                {
                    var Item = CreateItem();
                    var Reward = Item.GetComponent<DailyRewardItem>();
                    Collection.Add(Reward);

                    var ItemTransform = Item.transform as RectTransform;

                    float ItemNumber = i + 1;

                    // For example, i = 12 gives ItemNumber 13, so Row = ceil(1.3) - 1 = 1 and
                    // Column = 12 % 10 = 2. X is then Lerp(FromX, ToX, 2/9), the third column
                    // position of the second row.
                    var Row = Mathf.CeilToInt(ItemNumber / RowItems) - 1;

                    var Column = Mathf.CeilToInt(i % RowItems);

                    float X = Mathf.Lerp(FromX, ToX, Column / (RowItems - 1));

                    // Rows stack downwards by one item height each, starting at y = 0.
                    ItemTransform.anchoredPosition = new Vector2(X, -(Row * ItemTransform.sizeDelta.y));

                    // New items stay hidden until the binding loop below activates them for a
                    // non-null calendar entry.
                    Reward.gameObject.SetActive(false);
                }

                PreparedUI = true;
            }

            // A pending claim takes priority as the default selection.
            SelectedIndex = DailyRewardManager.DailyRewardState.ClaimableRewardIndex;
            // Indexes into Calendar with the same index as Collection, so it relies on the
            // calendar being at least as long as the grid built on the first run.
            for (var i = 0; i < Collection.Count; i++)
            {
                if (Collection[i] == null)
                    continue;

                if (Calendar[i] == null)
                    continue;

                Collection[i].Setup(Calendar[i], this, i);
                Collection[i].gameObject.SetActive(true);
                Collection[i].Refresh();
            }

            if (SelectedIndex != null)
            {
                // LastSelected is set before ItemClicked so the snap below targets the claimable
                // item. ItemClicked still runs if the index is out of range and simply leaves
                // LastSelected as it was.
                if (SelectedIndex.Value < Collection.Count)
                    LastSelected = Collection[SelectedIndex.Value];
                ItemClicked(SelectedIndex.Value);
            }
            else if (DailyRewardManager.DailyRewardState.LastRewardReceivedIndex != null)
            {
                // With nothing claimable, the day after the last claimed one is selected, clamped
                // to the final item. For example, a last index of 29 in a 30-item grid selects
                // index 29. When neither index is set, nothing is selected.
                var Index = DailyRewardManager.DailyRewardState.LastRewardReceivedIndex.Value + 1;
                if (Collection.Count <= Index)
                    Index = Collection.Count - 1;

                ItemClicked(Index);
            }

            MainTitle.SetLocalText(DailyRewardTitle);

            // Scrolling is attempted only when the container sits inside a ScrollRect and a
            // selection exists.
            var ScrollRect = ItemsContainer.GetComponentInParent<ScrollRect>();
            if (ScrollRect != null && ScrollRect.content != null && LastSelected != null && LastSelected.transform != null)
            {
                SnapTo(ScrollRect, ScrollRect.content, LastSelected.transform as RectTransform);
            }
        }

        /// <summary>
        /// Saving is paused for the whole claim so that all state changes are held together, and
        /// the hold is released at the end. The popup is hidden and the notification status updated
        /// whether or not a reward was granted.
        /// </summary>
        public void OnClaimClicked()
        {
            var hold = PlayerStateManager.PlayerStateSaveManager.Pause();

            if (LastSelected != null)
            {
                if (DailyRewardManager.DailyRewardState.ClaimableRewardIndex != null)
                {
                    // Only the exact claimable day can be claimed. Clicking claim while any other
                    // day is selected just closes the popup.
                    if (DailyRewardManager.DailyRewardState.ClaimableRewardIndex.Value == LastSelected.ItemIndex)
                    {
                        // In fixed mode, the received time is aligned to the start-based period
                        // grid rather than to the current time. For example, with a duration of
                        // 86400 seconds and a current time 2.5 periods after StartDateTime,
                        // TotalMissed is 2.5, Floor gives 2, and LastRewardReceivedAt becomes
                        // start plus two days. The next period then begins at start plus three
                        // days.
                        if (DailyRewardManager.DailyRewardState.IsFixedRewards)
                        {
                            var Duration = GameSettingsManager.CurrentLocationDefaults.DailyRewardDuration;
                            var StartSpan = DailyRewardManager.StartDateTime.Value;
                            var EndSpan = GameScene.DailyRewardManager.CurrentDateTime.Value;
                            var TimeSpanCanClaim = EndSpan.Subtract(StartSpan);
                            var TotalMissed = TimeSpanCanClaim.TotalSeconds / Duration;
                            var NextFromRemold = StartSpan.AddSeconds(Math.Floor(TotalMissed) * Duration);
                            DailyRewardManager.DailyRewardState.LastRewardReceivedAt = NextFromRemold;
                        }
                        else
                            DailyRewardManager.DailyRewardState.LastRewardReceivedAt = GameScene.DailyRewardManager.CurrentDateTime;

                        DailyRewardManager.DailyRewardState.LastRewardReceivedIndex = LastSelected.ItemIndex;
                        // Clearing the claimable index stops the same day being claimed twice and
                        // makes Update switch to the countdown title.
                        DailyRewardManager.DailyRewardState.ClaimableRewardIndex = null;
                        PlayerStateManager.CurrentLocationState.TotalDailyRewardsClaimed++;
                        AchievementManager.Processor.OnDailyRewardClaimed();

                        var ElementPosition = (LastSelected.transform as RectTransform);
                        // The quantity comes from the manager rather than straight from the item
                        // setting. Each case below casts it to the unit that its grant method
                        // takes.
                        var Value = DailyRewardManager.GetActualQuantity(LastSelected.Item);

                        Currency RewardValue;
                        int RewardValueInt;
                        var DooperArgs = new DooperParameters
                        {
                            StartPosition = ElementPosition.GetWorldPositionFromRectTransform(),
                            ShowBefore = true,
                        };
                        Currency RewardAnalyticsValue = 0;
                        switch (LastSelected.Item.Reward)
                        {
                            // Gold bars are not added here. The amount is handed to
                            // GoldBarRewardPopup, which replaces this popup
                            // (HidePreviousPopupOnShow) and is given the event or normal source
                            // depending on whether an event location is being visited.
                            case DailyRewardType.Credit:
                                RewardValue = (int)Value;

                                RewardValue = CheckCanDouble(RewardValue, LastSelected.Item);

                                RewardAnalyticsValue = RewardValue;

                                GameScene.ControllerSettings.PopupManager.GoldBarRewardPopup.Show(
                                    RewardValue.ToDouble(),
                                    true,
                                    LocationManager.IsVisitingEvent ? GoldBarEarnedFrom.DailyRewardEvent : GoldBarEarnedFrom.DailyReward,
                                    OverrideTrigger: new PopupTrigger()
                                    {
                                        HidePreviousPopupOnShow = true,
                                        Priority = PopupTrigger.Priorities.DailyReward_Reward,
                                        OverrideAutoHideAllowed = false,
                                    });
                                break;
                            case DailyRewardType.Coin:
                            case DailyRewardType.Coins:
                                // Coins, cash, gems, jars, gold jars and XP all follow the same
                                // pattern: apply the optional doubling, grant the amount, then
                                // start a flying icon animation from the item's world position.
                                RewardValue = (Currency)Value;

                                RewardValue = CheckCanDouble(RewardValue, LastSelected.Item);

                                RewardAnalyticsValue = RewardValue;

                                PlayerStateManager.AddMoney(RewardValue);

                                GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(DooperArgs);
                                break;
                            case DailyRewardType.Cash:
                                RewardValue = (Currency)Value;

                                RewardValue = CheckCanDouble(RewardValue, LastSelected.Item);

                                RewardAnalyticsValue = RewardValue;

                                PlayerStateManager.AddSeeds(RewardValue);

                                GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(DooperArgs);
                                break;
                            case DailyRewardType.Gem:
                            case DailyRewardType.Gems:
                                RewardValueInt = (int)Value;

                                RewardValueInt = CheckCanDouble(RewardValueInt, LastSelected.Item);

                                RewardAnalyticsValue = RewardValueInt;

                                PlayerStateManager.AddGems(RewardValueInt);

                                GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(DooperArgs);
                                break;
                            case DailyRewardType.Jar:
                            case DailyRewardType.Jars:
                                RewardValueInt = (int)Value;

                                RewardValueInt = CheckCanDouble(RewardValueInt, LastSelected.Item);

                                RewardAnalyticsValue = RewardValueInt;

                                PlayerStateManager.AddJar(RewardValueInt);

                                GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(DooperArgs);
                                break;
                            case DailyRewardType.GoldenJar:
                            case DailyRewardType.GoldJar:
                            case DailyRewardType.GoldJars:
                                RewardValueInt = (int)Value;

                                RewardValueInt = CheckCanDouble(RewardValueInt, LastSelected.Item);

                                RewardAnalyticsValue = RewardValueInt;

                                PlayerStateManager.AddGoldJar(RewardValueInt);

                                GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(DooperArgs);
                                break;
                            case DailyRewardType.XP:
                                RewardValueInt = (int)Value;

                                RewardValueInt = CheckCanDouble(RewardValueInt, LastSelected.Item);

                                RewardAnalyticsValue = RewardValueInt;

                                PlayerStateManager.AddStar(RewardValueInt);

                                GameScene.ControllerSettings.FlyingCoinController.DOAnimateStar(DooperArgs);
                                break;
                            case DailyRewardType.TimeSkip:
                                RewardValueInt = (int)Value;

                                RewardValueInt = CheckCanDouble(RewardValueInt, LastSelected.Item);

                                RewardAnalyticsValue = RewardValueInt;

                                // Time skip advances the simulation by the given number of seconds
                                // with a boost reason, and has no flying animation.
                                PlayerStateManager.AddSeconds(RewardValueInt, TimestepReason.Boost);
                                break;
                            case DailyRewardType.CrateWooden:
                            case DailyRewardType.WoodCrate:
                            case DailyRewardType.CrateBronze:
                            case DailyRewardType.BronzeCrate:
                            case DailyRewardType.CrateSilver:
                            case DailyRewardType.SilverCrate:
                            case DailyRewardType.CrateGold:
                            case DailyRewardType.GoldCrate:
                            case DailyRewardType.CratePlatinum:
                                // Wooden types keep the default id. Every other crate type maps to
                                // its tier's first crate id, and that crate is opened in
                                // CrateOpenPopup, which replaces this popup.
                                var CrateId = "Wooden1";
                                switch (LastSelected.Item.Reward)
                                {
                                    case DailyRewardType.CrateBronze:
                                    case DailyRewardType.BronzeCrate:
                                        CrateId = "Bronze1";
                                        break;
                                    case DailyRewardType.CrateSilver:
                                    case DailyRewardType.SilverCrate:
                                        CrateId = "Silver1";
                                        break;
                                    case DailyRewardType.CrateGold:
                                    case DailyRewardType.GoldCrate:
                                        CrateId = "Gold1";
                                        break;
                                    case DailyRewardType.CratePlatinum:
                                        CrateId = "Platinum1";
                                        break;
                                }

                                // Crates are reported to analytics as a quantity of one, whatever
                                // the configured value.
                                RewardAnalyticsValue = 1;

                                var Crate = GameSettingsManager.Instance.Setting.Crates.FindById(CrateId);
                                GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(Crate, false, OverrideTrigger: new PopupTrigger()
                                {
                                    HidePreviousPopupOnShow = true,
                                    Priority = PopupTrigger.Priorities.DailyReward_Reward,
                                    OverrideAutoHideAllowed = false,
                                });
                                break;
                        }

                        AnalyticsManager.OnDailyRewardClaimed();
                        AnalyticsManager.SendEvent("Daily Reward Claimed", new Dictionary<string, object>()
                        {
                            { "RewardType", LastSelected.Item.Reward.ToString() },
                            { "RewardQty", RewardAnalyticsValue.ToString(true) },
                        });
                    }
                }
            }

            ManualHide();
            GameScene.DailyRewardManager.UpdateNotificationStatus();
            hold.SafeDispose();
        }

        /// <summary>
        /// Doubles the reward only when the item allows a Facebook double and the player is
        /// connected. For example, 500 becomes 1000; otherwise the value is returned unchanged.
        /// </summary>
        int CheckCanDouble(int reward, BaseDailyRewardSetting Item)
        {
            if (Item.FacebookDouble && FacebookManager.IsConnected) //double
                return reward * 2;
            return reward;
        }
        /// <summary>
        /// Currency overload of the same rule, used for coins, cash and gold bars.
        /// </summary>
        Currency CheckCanDouble(Currency reward, BaseDailyRewardSetting Item)
        {
            if (Item.FacebookDouble && FacebookManager.IsConnected) //double
                return reward * 2;
            return reward;
        }

        /// <summary>
        /// Selects a day and configures the bottom button for it. It does nothing until current
        /// time, player state and daily reward state are all available.
        /// </summary>
        public void ItemClicked(int Index)
        {
            if (!GameScene.DailyRewardManager.CurrentDateTime.HasValue)
                return;

            if (PlayerStateManager.State == null)
                return;

            if (DailyRewardManager.DailyRewardState == null)
                return;

            SelectedIndex = Index;
            // The previously selected item and the new one are both refreshed after SelectedIndex
            // changes, so each can redraw for the new selection.
            if (LastSelected != null)
                LastSelected.Refresh();

            if (Index < Collection.Count && Collection[Index] != null)
            {
                Collection[Index].Refresh();
                LastSelected = Collection[Index];
            }

            if (DailyRewardManager.DailyRewardState.ClaimableRewardIndex != null)
            {
                // The claim button is shown only for the claimable day. Every other day gets the
                // disabled button with an explanatory text.
                if (DailyRewardManager.DailyRewardState.ClaimableRewardIndex == Index)
                {
                    if (ClaimContainer != null)
                        ClaimContainer.SetActive(true);
                    if (CannotClaimContainer != null)
                        CannotClaimContainer.SetActive(false);
                }
                else
                {
                    if (ClaimContainer != null)
                        ClaimContainer.SetActive(false);
                    if (CannotClaimContainer != null)
                        CannotClaimContainer.SetActive(true);

                    var buttonText = string.Empty;

                    // Days up to and including the last received index show the already-claimed
                    // text. Later days ask the manager whether they fall in a future span that can
                    // still be claimed, or in one that was missed.
                    if (DailyRewardManager.DailyRewardState.LastRewardReceivedIndex != null && (Index <= DailyRewardManager.DailyRewardState.LastRewardReceivedIndex))
                    {
                        buttonText = "[#Popups.DailyReward.Button.AlreadyClaimed]";
                    }
                    else
                    {
                        var CanClaim = DailyRewardManager.CanClaimInSpan(Index);
                        if (CanClaim.Claimable)
                        {
                            buttonText = LocalizationManager.Resolve("[#Popups.DailyReward.Button.ClaimInFutureSpan]");
                        }
                        else
                        {
                            // Event locations use a separate missed-span text.
                            if (EventSetting != null)
                                buttonText = "[#Popups.Event.DailyReward.Button.MissedSpan]";
                            else
                                buttonText = "[#Popups.DailyReward.Button.MissedSpan]";
                        }

                        // Only the largest whole unit is kept for display: 1 day 5 hours shows as
                        // 1 day, and 3 hours 20 minutes as 3 hours. Below one minute, the seconds
                        // component, raised to at least 1, is passed to FromMinutes.
                        if (CanClaim.Duration.TotalDays >= 1)
                            CanClaim.Duration = TimeSpan.FromDays(CanClaim.Duration.Days);
                        else if (CanClaim.Duration.TotalHours >= 1)
                            CanClaim.Duration = TimeSpan.FromHours(CanClaim.Duration.Hours);
                        else if (CanClaim.Duration.TotalMinutes >= 1)
                            CanClaim.Duration = TimeSpan.FromMinutes(CanClaim.Duration.Minutes);
                        else
                            CanClaim.Duration = TimeSpan.FromMinutes(Math.Max(1, CanClaim.Duration.Seconds));


                        buttonText = LocalizationManager.Resolve(buttonText, new Dictionary<string, string>() {
                            {"span", CanClaim.Duration.ToReadableString(true) },
                        });
                    }

                    CannotClaimButtonText.SetLocalText(buttonText);
                }
            }
            else
            {
                // With no claimable day at all, every selection shows the disabled button. The
                // text rules are the same as in the branch above.
                if (ClaimContainer != null)
                    ClaimContainer.SetActive(false);
                if (CannotClaimContainer != null)
                    CannotClaimContainer.SetActive(true);

                var buttonText = string.Empty;

                if (DailyRewardManager.DailyRewardState.LastRewardReceivedIndex != null && (Index <= DailyRewardManager.DailyRewardState.LastRewardReceivedIndex))
                {
                    buttonText = "[#Popups.DailyReward.Button.AlreadyClaimed]";
                }
                else
                {
                    var CanClaim = DailyRewardManager.CanClaimInSpan(Index);
                    if (CanClaim.Claimable)
                    {
                        buttonText = LocalizationManager.Resolve("[#Popups.DailyReward.Button.ClaimInFutureSpan]");
                    }
                    else
                    {
                        if (EventSetting != null)
                            buttonText = "[#Popups.Event.DailyReward.Button.MissedSpan]";
                        else
                            buttonText = "[#Popups.DailyReward.Button.MissedSpan]";
                    }

                    if (CanClaim.Duration.TotalDays >= 1)
                        CanClaim.Duration = TimeSpan.FromDays(CanClaim.Duration.Days);
                    else if (CanClaim.Duration.TotalHours >= 1)
                        CanClaim.Duration = TimeSpan.FromHours(CanClaim.Duration.Hours);
                    else if (CanClaim.Duration.TotalMinutes >= 1)
                        CanClaim.Duration = TimeSpan.FromMinutes(CanClaim.Duration.Minutes);
                    else
                        CanClaim.Duration = TimeSpan.FromMinutes(Math.Max(1, CanClaim.Duration.Seconds));

                    buttonText = LocalizationManager.Resolve(buttonText, new Dictionary<string, string>() {
                        {"span", CanClaim.Duration.ToReadableString(true) },
                    });

                }
                CannotClaimButtonText.SetLocalText(buttonText);
            }
        }

        /// <summary>
        /// Clones the template as a child of the grid container, keeping its local layout values
        /// rather than its world position.
        /// </summary>
        protected GameObject CreateItem()
        {
            var Item = Instantiate(RewardPreset.gameObject, ItemsContainer, false);
            return Item;
        }

        /// <summary>
        /// Runs every frame. The title is hidden first and shown again only when there is a claim
        /// to announce or a countdown to display.
        /// </summary>
        public void Update()
        {
            if (MonthTitle != null)
                MonthTitle.gameObject.SetActive(false);

            if (DailyRewardManager.DailyRewardState != null)
            {
                if (DailyRewardManager.DailyRewardState.ClaimableRewardIndex != null)
                {
                    if (MonthTitle != null)
                    {
                        MonthTitle.SetLocalText(LocalizationManager.Resolve("[#Popups.DailyReward.Titles.Collect.Now]"));
                        MonthTitle.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (DailyRewardManager.DailyRewardState.LastRewardReceivedAt != null)
                    {
                        if (GameScene.DailyRewardManager.CurrentDateTime != null)
                        {
                            // Next claim time is the last receipt plus the configured duration in
                            // seconds. For example, a receipt at 10:00 with a duration of 86400
                            // gives 10:00 the next day, so at 22:00 the title shows 12 hours
                            // remaining.
                            var StartTime = DailyRewardManager.DailyRewardState.LastRewardReceivedAt.Value;
                            var EndTime = GameScene.DailyRewardManager.CurrentDateTime.Value;
                            var NextTime = StartTime.AddSeconds(GameSettingsManager.CurrentLocationDefaults.DailyRewardDuration);
                            var Remaining = NextTime.Subtract(EndTime);
                            if (Remaining.TotalSeconds > 0)
                            {
                                if (MonthTitle != null)
                                {
                                    var MonthTitleValue = LocalizationManager.Resolve("[#Popups.DailyReward.Titles.Collect.Later]");
                                    MonthTitleValue = MonthTitleValue.Replace("{time}", Remaining.ToReadableString(true));
                                    MonthTitle.SetLocalText(MonthTitleValue);
                                    MonthTitle.gameObject.SetActive(true);
                                }
                            }
                            else
                            {
                                // Once the countdown reaches zero, the view is rebuilt so it can
                                // pick up a newly claimable day.
                                Refresh();
                            }

                        }
                    }
                }
            }

            // Without synced online time, the popup closes itself and the must-be-online popup is
            // shown instead.
            if (!TimeManager.IsOnlineAndSynced)
            {
                AutoHide();
                GameScene.ControllerSettings.PopupManager.MustBeOnlinePopup.Show(false);
            }
        }

        public void SnapTo(ScrollRect Container, RectTransform ContentPanel,  RectTransform Target)
        {
            StartCoroutine(SnapToAsync(Container, ContentPanel, Target));
        }

        /// <summary>
        /// Layout is forced and one frame end is awaited so the item positions are final before
        /// they are measured. The offset between the content and the target, taken in the
        /// ScrollRect's local space, is then applied to the content's y only, leaving horizontal
        /// scroll unchanged.
        /// </summary>
        protected IEnumerator SnapToAsync(ScrollRect Container, RectTransform ContentPanel, RectTransform Target)
        {
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();
            Vector2 NewPosition =
                (Vector2)Container.transform.InverseTransformPoint(ContentPanel.position)
                - (Vector2)Container.transform.InverseTransformPoint(Target.position);
            ContentPanel.anchoredPosition =
                new Vector2(ContentPanel.anchoredPosition.x, NewPosition.y);
        }

        [Inject]
        public void Construct(
            GameSettingsManager gameSettingsManager,
            PlayerStateManager playerStateManager,
            GameScene gameScene,
            FacebookManager facebookManager,
            AnalyticsManager analyticsManager,
            TimeManager timeManager,
            AchievementManager achievementManager,
            LocationManager locationManager
        )
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
            FacebookManager = facebookManager;
            AnalyticsManager = analyticsManager;
            TimeManager = timeManager;
            AchievementManager = achievementManager;
            LocationManager = locationManager;
        }
    }

    /// <summary>
    /// Pairs a text element with the colour that OnEnable assigns to it.
    /// </summary>
    [Serializable]
    public class DailyRewardTextColor
    {
        public TextMeshProUGUI Text;
        public Color Color;
    }
}
