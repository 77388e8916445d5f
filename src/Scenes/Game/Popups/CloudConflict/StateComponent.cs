/*
 * Renders one save state, local or remote, as a panel in the cloud conflict popup and reports the
 * player's pick. SetupForLocal builds a ConflictingState from the running game, while Setup takes
 * one sent by the server. Both store the matching callback, toggle the local or remote container
 * objects, and call Assign. Assign writes each stat through the Text extensions, then refills
 * three pooled lists: boulder rows, event rows and caption–value stats. OnClicked calls whichever
 * callback the last setup stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CloudConflict
{
    /// <summary>
    /// Each overload turns a stat into a string or null; null or empty hides the text's parent
    /// object, so a missing stat removes its whole row rather than showing a blank.
    /// </summary>
    public static class StateComponentExtensions
    {
        public static void Text(this TextMeshProUGUI Text, Booster Element)
        {
            // A booster shows its effect with an X suffix, for example an effect of 3 gives 3X; a
            // null booster hides the field.
            Text.Text(Element == null ? null : Element.BoosterEffect.ToString("n0") + "X");
        }

        public static void Text(this TextMeshProUGUI Text, int Element)
        {
            // Zero and negative counts are hidden rather than shown as 0.
            Text.Text(Element <= 0 ? null : Element.ToString());
        }

        public static void Text(this TextMeshProUGUI Text, Currency Element)
        {
            // Currency.IsNull decides whether the value counts as absent and hides the field.
            Text.Text(Currency.IsNull(Element) ? null : Element.ToString(true));
        }

        public static void Text(this TextMeshProUGUI Text, string Element)
        {
            if (!string.IsNullOrEmpty(Element))
            {
                Text.SetLocalText(Element);
                Text.transform.parent.SetActiveOptimized(true);
            }
            else
            {
                Text.transform.parent.SetActiveOptimized(false);
            }
        }
    }

    public class StateComponent : MonoBehaviour
    {
        /// <summary>
        /// Objects shown only on the local panel; ContainerRemote holds the remote counterparts.
        /// Each array is toggled as a group by the two setup methods.
        /// </summary>
        public GameObject[] ContainerLocal;
        public GameObject[] ContainerRemote;

        public TextMeshProUGUI TextCoins;
        public TextMeshProUGUI TextCash;
        public TextMeshProUGUI TextGems;
        public TextMeshProUGUI TextGoldBars;
        public TextMeshProUGUI TextLevel;
        public TextMeshProUGUI TextSeason;
        public TextMeshProUGUI TextDJBoost;
        public TextMeshProUGUI TextLedBoost;
        public TextMeshProUGUI TextStrains;
        public TextMeshProUGUI TextItemDecoration;

        public GameObject ContainerFacebook;
        public GameObject ContainerGameCenter;

        public Transform ContainerLocations;
        public BoulderStateComponent PresetLocationStateComponent;
        protected ComponentPooler mBoulderStatePooler;

        public Transform ContainerEvents;
        public EventStateComponent PresetEventStateComponent;
        protected ComponentPooler mEventStatePooler;

        public Transform ContainerStats;
        public StatStateComponent PresetStatStateComponent;
        protected ComponentPooler mStatStatePooler;

        /// <summary>
        /// Null on the local panel; OnClicked fires the remote callback only when this is set.
        /// </summary>
        protected ConflictingState ConflictState;

        protected System.Action<ConflictingState> RemoteCallBack;
        protected System.Action LocalCallBack;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected DependencyManager DependencyManager;
        protected AnalyticsManager AnalyticsManager;
        protected FacebookManager FacebookManager;
        protected DiContainer DiContainer;

        public ComponentPooler BoulderStatePooler
        {
            get
            {
                // Each pooler is created on first access, after injection has set DiContainer.
                // SetActiveOnCreate(false) keeps new boulder and event rows hidden until Assign
                // decides from their Setup result whether to show them.
                return mBoulderStatePooler ??
                       (mBoulderStatePooler =
                           ComponentPooler.Create<BoulderStateComponent>(DiContainer, ContainerLocations,
                                   PresetLocationStateComponent, 0)
                               .SetActiveOnCreate(false));
            }
        }

        public ComponentPooler EventStatePooler
        {
            get
            {
                return mEventStatePooler ??
                       (mEventStatePooler =
                           ComponentPooler.Create<EventStateComponent>(DiContainer, ContainerEvents,
                                   PresetEventStateComponent, 2)
                               .SetActiveOnCreate(false));
            }
        }

        public ComponentPooler StatStatePooler
        {
            get
            {
                return mStatStatePooler ??
                       (mStatStatePooler =
                           ComponentPooler.Create<StatStateComponent>(DiContainer, ContainerStats,
                               PresetStatStateComponent, 0));
            }
        }

        [Inject]
        protected void Construct(
            PlayerStateManager PlayerStateManager,
            DependencyManager DependencyManager,
            AnalyticsManager AnalyticsManager,
            FacebookManager FacebookManager, DiContainer DiContainer)
        {
            this.PlayerStateManager = PlayerStateManager;
            this.DependencyManager = DependencyManager;
            this.AnalyticsManager = AnalyticsManager;
            this.FacebookManager = FacebookManager;
            this.DiContainer = DiContainer;
        }

        public void Setup(ConflictingState ConflictState, System.Action<ConflictingState> CallBack)
        {
            this.ConflictState = ConflictState;
            this.RemoteCallBack = CallBack;
            // Clearing the local callback matters because panels are pooled: one last used as the
            // local panel must not also trigger a save.
            this.LocalCallBack = null;

            this.ContainerLocal.SetActiveOptimized(false);
            this.ContainerRemote.SetActiveOptimized(true);

            Assign(this.ConflictState);
        }

        public void SetupForLocal(System.Action CallBack)
        {
            // Clearing the remote side means a click on this panel only ever triggers the local
            // save.
            this.ConflictState = null;
            this.RemoteCallBack = null;
            this.LocalCallBack = CallBack;

            this.ContainerLocal.SetActiveOptimized(true);
            this.ContainerRemote.SetActiveOptimized(false);

            var CurrentState = PlayerStateManager.State;

            // Only display fields are filled; GameData and Hash stay null, and Stats is created
            // through DependencyManager and initialized from the live player state.
            var LocalState = new ConflictingState()
            {
                DeviceName = AnalyticsManager.DeviceName,
                SaveDeviceID = AnalyticsManager.DeviceID,
                GameData = null,
                Hash = null,
                Nickname = CurrentState.Nickname,
                PlayerID = PlayerStateManager.GetPlayerID(),
                SaveID = CurrentState.SaveID,
                Stats = DependencyManager.Create<ConflictingStateDefaultLocationStats>((e) =>
                {
                    e.InitializeForLocation(PlayerStateManager.State);
                })
            };

            this.Assign(LocalState);
        }

        protected void Assign(ConflictingState State)
        {
            // The Facebook and GameCenter badges show only when the state carries a non-empty id;
            // the local state's initializer sets neither.
            var FacebookIDExists = !string.IsNullOrEmpty(State.FacebookID);
            var GameCenterIDExists = !string.IsNullOrEmpty(State.GameCenterID);

            this.ContainerFacebook.SetActiveOptimized(FacebookIDExists);
            this.ContainerGameCenter.SetActiveOptimized(GameCenterIDExists);

            this.TextCoins.Text(State.Stats.Coins);
            this.TextCash.Text(State.Stats.Cash);
            this.TextGems.Text(State.Stats.Gems);
            this.TextGoldBars.Text(State.Stats.GoldBars);

            this.TextLevel.Text(State.Stats.Level);
            this.TextSeason.Text(State.Stats.Season);
            this.TextDJBoost.Text(State.Stats.DJBoost);
            this.TextLedBoost.Text(State.Stats.LEDBoost);

            string strainsText = null;
            // The values in StrainStatus are summed as the unlocked count, and the total shown is
            // at least that count. For example, 5 unlocked with StrainsCount 4 gives 5/5, and 3
            // unlocked with 10 gives 3/10. With none unlocked the text stays null and the field is
            // hidden.
            var unlockedStrains = State.Stats.StrainStatus.Select(x => x.Value).Sum();
            var strainCount = Math.Max(unlockedStrains, State.Stats.StrainsCount);
            if (unlockedStrains > 0)
            {
                strainsText = unlockedStrains + "/" + strainCount;
            }

            this.TextStrains.Text(strainsText);
            this.TextItemDecoration.Text(State.Stats.ItemsPurchased);

            // Each list is swept and its container hidden first. A container comes back only when
            // one of its rows sets up successfully, so an empty or fully skipped list stays
            // hidden.
            this.BoulderStatePooler.Sweep();
            this.ContainerLocations.SetActiveOptimized(false);

            this.EventStatePooler.Sweep();
            this.ContainerEvents.SetActiveOptimized(false);

            this.StatStatePooler.Sweep();
            this.ContainerStats.SetActiveOptimized(false);

            // Every boulder gets a pooled row, but a row whose setting lookup fails is deactivated
            // instead of being shown half-filled.
            State.Stats.Boulder.ForEach(Boulder =>
            {
                this.BoulderStatePooler.CreateObject<BoulderStateComponent>((e) =>
                {
                    var isSetup = e.Setup(Boulder);
                    e.SetActiveOptimized(isSetup);
                    if (isSetup)
                    {
                        this.ContainerLocations.SetActiveOptimized(true);
                    }
                });
            });

            // Events without a setting are dropped before creating rows, because
            // EventStateComponent reads EventSetting.Title.
            State.Stats.Events.Where(e => (e.EventSetting != null)).ToList().ForEach((Event) =>
            {
                this.EventStatePooler.CreateObject<EventStateComponent>((e) =>
                {
                    var isSetup = e.Setup(Event);
                    e.SetActiveOptimized(isSetup);
                    if (isSetup)
                    {
                        this.ContainerEvents.SetActiveOptimized(true);
                    }
                });
            });

            // Caption–value pairs are collected in display order: start, last seen, play time,
            // nickname and device.
            var StateStats = new List<KeyValuePair<string, string>>();

            if (State.Stats.FirstSeen > 0)
            {
                // Stored times go through AdjustTime before the span to now is measured; spans of
                // one second or less are left out.
                var FirstSeen = TimeManager.SpanSince(TimeManager.AdjustTime(State.Stats.FirstSeen));
                if (FirstSeen.TotalSeconds > 1)
                    StateStats.Add(
                        new KeyValuePair<string, string>(
                            "Started Ago:",
                            FirstSeen.ToReadableString(2) + " ago"));
            }

            if (State.Stats.LastSeen > 0)
            {
                var LastSeen = TimeManager.SpanSince(TimeManager.AdjustTime(State.Stats.LastSeen));
                if (LastSeen.TotalSeconds > 1)
                    StateStats.Add(
                        new KeyValuePair<string, string>(
                            "Last Seen:",
                            LastSeen.ToReadableString(2) + " ago"));
            }

            if (State.Stats.TimeSpend > 0)
            {
                // TimeSpend is taken as seconds, for example 3725 is 1 hour, 2 minutes and 5
                // seconds before ToReadableString formats it with two units.
                var TimeSpend = TimeSpan.FromSeconds(State.Stats.TimeSpend);
                if (TimeSpend.TotalSeconds > 1)
                    StateStats.Add(
                        new KeyValuePair<string, string>(
                            "Time Spend:",
                            TimeSpend.ToReadableString(2)));
            }

            if (!string.IsNullOrEmpty(State.Nickname))
            {
                StateStats.Add(new KeyValuePair<string, string>("Nickname:", State.Nickname));
            }

            if (!string.IsNullOrEmpty(State.DeviceName))
            {
                var DeviceName = State.DeviceName;
                // Device names longer than 12 characters are cut to their first 12.
                if (DeviceName.Length > 12)
                {
                    DeviceName = DeviceName.Substring(0, 12);
                }

                StateStats.Add(new KeyValuePair<string, string>("Device:", DeviceName));
            }


            StateStats.ForEach(Stats =>
            {
                // The stats container is shown only when at least one pair was collected, since
                // this runs once per pair.
                this.ContainerStats.SetActiveOptimized(true);
                this.StatStatePooler.CreateObject<StatStateComponent>((e) =>
                {
                    e.Setup(Stats.Key, Stats.Value);
                });
            });
        }

        public void OnClicked()
        {
            // Both callbacks are checked, but each setup leaves only one of them set, so a click
            // triggers either the local or the remote choice.
            if (LocalCallBack != null)
            {
                LocalCallBack.Trigger();
            }

            if (RemoteCallBack != null && ConflictState != null)
            {
                RemoteCallBack.Trigger<ConflictingState>(ConflictState);
            }
        }
    }
}
