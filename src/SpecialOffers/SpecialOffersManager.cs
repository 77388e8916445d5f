/*
 * Chooses and times the special offer shown in the current location, and mirrors it into
 * CurrentSpecialOffer. Refresh is the central step: it rebinds to the location's active offer,
 * drops one that was purchased and rebuilds the available-offer query. It then either activates an
 * offer whose time window is open, or lets RefreshActiveOffer pick a random regular offer once the
 * cooldown reaches zero. Game-time ticks count down the offer timer and the cooldown, and call
 * Refresh when either runs out or a scheduled start passes. The manager also caches one remote
 * skin loader per skin ID.
 */
using System.Collections.Generic;
using System.Linq;
using Fabric;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.IAP;
using MelleVel.Location;
using MelleVel.Persisting.Base;
using MelleVel.RemoteAssets;
using MelleVel.Settings;
using MelleVel.Sound;
using MelleVel.SpecialOffers.Remote;
using MelleVel.State;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.SpecialOffers
{
    public class SpecialOffersManager : BasePersistingSubManager
    {
        public override int EventExecutionOrder { get { return 13; } }

        /// <summary>
        /// Cached deferred query, cleared on each Refresh.
        /// </summary>
        protected IEnumerable<SpecialOfferSetting> mAvailableOffers;
        public ReactiveProperty<SpecialOfferSetting> CurrentSpecialOffer = new ReactiveProperty<SpecialOfferSetting>();

        public Dictionary<string, RemoteSpecialOfferLoader> OffersSkinProvider = new Dictionary<string, RemoteSpecialOfferLoader>();
        protected CompositeDisposable DisposableContainer = new CompositeDisposable();
        /// <summary>
        /// Minimum gap, in TimeManager.Time units, between two real scans for time-window offers.
        /// LastChecked and LastCheckResponse keep the time and result of the last scan.
        /// </summary>
        protected long CheckInterval = 1;
        protected long LastChecked;
        protected bool LastCheckResponse;
        /// <summary>
        /// Start of the next time-window offer, or 0 when none is pending.
        /// </summary>
        protected float NextRefreshTime;

        public IEnumerable<SpecialOfferSetting> AvailableOffers
        {
            get
            {
                if (mAvailableOffers == null)
                {
                    // The query is deferred, so the filters run again on each enumeration with the
                    // current purchase flags and plot count. For example, an offer with
                    // ShowAfterPlot 3 stays out while 2 plots are in use.
                    mAvailableOffers = CurrentLocationSetting.SpecialOffers
                        .Where(Offer => IAPManager.IsValidIAP(Offer))
                        .Where(Offer => !Offer.OfferState.Purchased)
                        .Where(Offer => Offer.ShowAfterPlot <= CurrentLocationState.PlotsInUse.Value);
                }
                return mAvailableOffers;
            }
        }

        protected SpecialOfferStates SpecialOfferStates { get { return CurrentLocationState.SpecialOfferStates; } }

        protected GrowLocationState CurrentLocationState { get { return PlayerStateManager.CurrentLocationState; } }

        protected LocationGameSettings CurrentLocationSetting { get { return GameSettingsManager.CurrentLocationSettings; } }

        protected PlayerStateManager PlayerStateManager;
        protected DependencyManager DependencyManager;
        protected GameSettingsManager GameSettingsManager;
        protected SoundManager SoundManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected LocationManager LocationManager;
        protected IAPManager IAPManager;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, DependencyManager dependencyManager,
            SoundManager soundManager, GameSettingsManager gameSettingsManager,
            RemoteAssetsManager remoteAssetsManager, LocationManager locationManager,
            IAPManager iAPManager)
        {
            PlayerStateManager = playerStateManager;
            SoundManager = soundManager;
            GameSettingsManager = gameSettingsManager;
            RemoteAssetsManager = remoteAssetsManager;
            LocationManager = locationManager;
            IAPManager = iAPManager;
            DependencyManager = dependencyManager;
        }

        public override void OnGameSceneLoaded()
        {
            PreloadAssetBundles();
            Refresh();
        }

        public override void OnGameStateLoaded()
        {
            // Refresh reads the current location state, so it waits until player state is loaded.
            if (PlayerStateManager.IsStateLoaded)
            {
                Refresh();
            }
        }

        public override void OnGameSettingsLoaded()
        {
            if (PlayerStateManager.IsStateLoaded)
            {
                Refresh();
            }
        }

        public override void OnGameStarted()
        {
            // Countdowns start only once the game has started; OnDisable detaches the same
            // handler.
            PlayerStateManager.SecondsAdded += OnGameTimeChanged;
        }

        protected void PreloadAssetBundles()
        {
            // Creates a loader for each skinned offer, earliest plot first. Offers sharing a skin
            // share one cached loader.
            CurrentLocationSetting.SpecialOffers
                .OrderBy(x => x.ShowAfterPlot)
                .Where(x => !string.IsNullOrEmpty(x.SkinID))
                .ToList()
                .ForEach(Setting =>
                {
                    GetOfferProvider(Setting);
                });
        }

        public void OnPlotUnlocked(int plotInUse)
        {
            Refresh();
        }

        public void OnDisable()
        {
            PlayerStateManager.SecondsAdded -= OnGameTimeChanged;
        }

        protected void Refresh()
        {
            // Drops the previous subscription so repeated refreshes don't stack. UniRx's Subscribe
            // emits the current value immediately, so CurrentSpecialOffer is set at once.
            DisposableContainer.Clear();
            SpecialOfferStates.ActiveSpecialOffer.Subscribe(Offer =>
            {
                CurrentSpecialOffer.Value = Offer;
            }).AddTo(DisposableContainer).AddTo(this);

            // Clearing the view here leaves the saved key unchanged.
            if (SpecialOfferStates.ActiveSpecialOffer.Value != null && SpecialOfferStates.ActiveSpecialOffer.Value.OfferState.Purchased)
            {
                SpecialOfferStates.ActiveSpecialOffer.Value = null;
            }

            // Rebuilt so the query binds to the current location's settings after a location
            // change.
            mAvailableOffers = null;

            UpdateNextRefreshTime();

            // An open time-window offer takes precedence. Random rotation runs only when the scan,
            // or its cached answer within the interval, found none.
            if (!CheckForTimeBasedEvents())
            {
                RefreshActiveOffer();
            }
        }

        protected bool CheckForTimeBasedEvents()
        {
            long CurrentTime = GameTime.TimeManager.Time;
            // Example: after a scan at 100 with an interval of 1, a call at 100 returns the cached
            // answer, and a call at 101 scans again. A LastChecked of 0 means no scan has run yet.
            if (LastChecked != 0L && (CurrentTime - LastChecked < CheckInterval))
            {
                return LastCheckResponse;
            }
            LastChecked = CurrentTime;

            SpecialOfferSetting CurrentTimeBasedSpecialOffer = AvailableOffers
                    .Where(x => x.IsTimeBased)
                    .Where(x => x.StartTime < CurrentTime && x.EndTime > CurrentTime)
                    .FirstOrDefault();

            if (CurrentTimeBasedSpecialOffer != null)
            {
                SpecialOfferStates.SetActiveSpecialOffer(CurrentTimeBasedSpecialOffer,
                    CurrentTimeBasedSpecialOffer.EndTime - CurrentTime);
                LastCheckResponse = true;
            }
            else
            {
                LastCheckResponse = false;
            }

            return LastCheckResponse;
        }

        protected void UpdateNextRefreshTime()
        {
            long CurrentTime = GameTime.TimeManager.Time;
            // Takes the first upcoming start in settings order. When there is none it gives 0,
            // which OnGameTimeChanged treats as nothing pending.
            NextRefreshTime = AvailableOffers
                    .Where(x => x.IsTimeBased)
                    .Where(x => CurrentTime < x.StartTime)
                    .Select(x => x.StartTime)
                    .FirstOrDefault();
        }

        protected void RefreshActiveOffer()
        {
            // While the cooldown runs, an expired offer is hidden but no new one is picked. With
            // lifetime 3600 and cooldown 7200, the offer hides after 3600 and the next appears
            // after 10800 in total.
            if (SpecialOfferStates.CoolDownTimeLeft.Value > 0)
            {
                if (SpecialOfferStates.ActiveSpecialOffer.Value != null && !SpecialOfferStates.ActiveSpecialOffer.Value.OfferState.HasTimeLeft)
                {
                    SpecialOfferStates.ActiveSpecialOffer.Value = null;
                }
                return;
            }

            if (SpecialOfferStates.ActiveSpecialOffer.Value != null && !SpecialOfferStates.ActiveSpecialOffer.Value.OfferState.HasTimeLeft)
            {
                SpecialOfferStates.ActiveSpecialOffer.Value = null;
            }

            // The cooldown must be exactly 0; the countdown clamps at 0, so it gets there.
            if (SpecialOfferStates.ActiveSpecialOffer.Value == null && SpecialOfferStates.CoolDownTimeLeft.Value == 0)
            {
                RecycleOffers();
            }
        }

        protected void RecycleOffers()
        {
            if (SpecialOfferStates.ActiveSpecialOffer.Value == null)
            {
                // Only offers without a time window rotate. A null pick leaves nothing active.
                SpecialOfferSetting[] Offers = AvailableOffers.Where(x => !x.IsTimeBased).ToArray();
                SpecialOfferSetting SelectedOffer = Offers.Random();

                if (SelectedOffer != null)
                {
                    SpecialOfferStates.SetActiveSpecialOffer(SelectedOffer);
                }
            }
        }

        public bool OfferPurchased(SpecialOfferSetting PurchasedOffer)
        {
            // Always returns true. The following Refresh clears the purchased active offer, and
            // the Purchased flag keeps it out of AvailableOffers.
            SoundManager.TriggerEvent("OnSpecialOfferPurchased", EventAction.PlaySound);

            PurchasedOffer.OfferState.Purchased = true;
            PurchasedOffer.GiveRewards();

            Refresh();

            return true;
        }

        protected void OnGameTimeChanged(double Seconds, GrowLocationState LocationState, State.Helpers.TimestepReason Reason)
        {
            // Boost time steps advance neither the offer timer nor the cooldown.
            if (Reason == State.Helpers.TimestepReason.Boost)
            {
                return;
            }

            bool ShouldRefresh = false;

            if (NextRefreshTime > 0 && NextRefreshTime < GameTime.TimeManager.Time)
            {
                ShouldRefresh = true;
            }

            // Clamping at 0 makes the equality check reliable: a cooldown of 5 with a step of 10
            // becomes 0 and triggers a refresh.
            if (LocationState.SpecialOfferStates.CoolDownTimeLeft.Value > 0)
            {
                LocationState.SpecialOfferStates.CoolDownTimeLeft.Value = System.Math.Max(0, LocationState.SpecialOfferStates.CoolDownTimeLeft.Value - Seconds);

                if (LocationState.SpecialOfferStates.CoolDownTimeLeft.Value == 0)
                {
                    ShouldRefresh = true;
                }
            }

            // Timers tick on the location passed in by the event, while Refresh works on the
            // current location.
            SpecialOfferSetting CurrentSpecialOffer = LocationState.SpecialOfferStates.ActiveSpecialOffer.Value;
            if (CurrentSpecialOffer != null)
            {
                if (CurrentSpecialOffer.OfferState.HasTimeLeft)
                {
                    double TimeLeft = System.Math.Max(0, CurrentSpecialOffer.OfferState.TimeLeft.Value - Seconds);
                    CurrentSpecialOffer.OfferState.TimeLeft.Value = TimeLeft;

                    if (TimeLeft == 0)
                    {
                        ShouldRefresh = true;
                    }
                }
            }

            if (ShouldRefresh)
            {
                Refresh();
            }
        }

        public T GetLegacySupportedCustomData<T>(string Key, GrowLocationState LocationState, T DefaultValue)
        {
            // Reads the value only for the default location and only if the key exists. The key is
            // deleted after reading, so later calls return DefaultValue.
            if (LocationState.IsDefault && PlayerPrefs.HasKey(Key))
            {
                T Value = UnityExtensions.GetPlayerPrefs(Key, DefaultValue);
                PlayerPrefs.DeleteKey(Key);

                return Value;
            }

            return DefaultValue;
        }

        public RemoteSpecialOfferLoader GetOfferProvider(SpecialOfferSetting OfferSetting)
        {
            // Keeps one loader per SkinID, created through DependencyManager and initialized with
            // that ID; later calls return the cached loader.
            if (!OffersSkinProvider.ContainsKey(OfferSetting.SkinID))
            {
                OffersSkinProvider[OfferSetting.SkinID] = DependencyManager.Create<RemoteSpecialOfferLoader>(Item =>
                {
                    Item.Initialize(OfferSetting.SkinID);
                });
            }

            return OffersSkinProvider[OfferSetting.SkinID];
        }
    }
}
