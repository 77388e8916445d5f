/*
 * Decides whether the free-crate card is unlocked and visible, and counts its cooldown down. The
 * unlock result is computed once and stored in player state. Players whose start version is
 * unknown or older than the configured free-crate start version unlock from season 1. Everyone
 * else unlocks once their plots in use reach the configured count. OnAddSeconds subtracts elapsed
 * time from the cooldown, stopping at zero.
 */
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Persisting.Base;
using MelleVel.Settings;
using MelleVel.State;
using System;
using Zenject;

namespace MelleVel.FreeCrate {

    public class FreeCrateCardManager : BasePersistingSubManager {

        protected LocationManager LocationManager = null;
        protected GameSettingsManager GameSettingsManager = null;
        protected PlayerStateManager PlayerStateManager = null;
        protected DestinationEventManager DestinationEventManager = null;

        [Inject]
        public void Construct(
            GameSettingsManager gameSettingsManager,
            DestinationEventManager destinationEventManager,
            PlayerStateManager playerStateManager,
            LocationManager locationManager
        ) {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DestinationEventManager = destinationEventManager;
            LocationManager = locationManager;
        }

        public int PlotsInUseForFreeCrate {
            get {
                return GameSettingsManager.Setting.Defaults.PlotsInUseForFreeCrate;
            }
        }

        /// <summary>
        /// Returns false without touching state when any manager, the state or the settings are
        /// missing. Once FreeCrateUnlocked has a value, even false, this getter returns it and
        /// never recomputes it.
        /// </summary>
        public bool IsUnlocked {
            get {
                if (!(PlayerStateManager == null || PlayerStateManager.State == null || GameSettingsManager == null || GameSettingsManager.Setting == null)) {
                    if (!PlayerStateManager.State.FreeCrateUnlocked.HasValue) {
                        Version FreeCrateStartVersion = GameSettingsManager.Setting.Defaults.FreeCrateStartVersion.TryParseVersion();
                        // A null start version is treated as older. For example, with no start
                        // version and Season 0, false is stored.
                        if (PlayerStateManager.StartVersion == null || PlayerStateManager.StartVersion < FreeCrateStartVersion) {
                            PlayerStateManager.State.FreeCrateUnlocked = PlayerStateManager.State.Season >= 1;
                        }
                        else {
                            PlayerStateManager.State.FreeCrateUnlocked = PlayerStateManager.State.PlotsInUseCount >= PlotsInUseForFreeCrate;
                        }
                    }
                    return PlayerStateManager.State.FreeCrateUnlocked.Value;
                }
                return false;
            }
        }

        /// <summary>
        /// Also requires the card to be enabled in the defaults and the player not to be visiting
        /// another location.
        /// </summary>
        public bool CheckToShow() {
            return IsUnlocked && GameSettingsManager.Setting.Defaults.FreeCrateCardEnabled && !LocationManager.IsVisiting;
        }

        /// <summary>
        /// For example, 30 seconds left and 45 passed gives -15, which is clamped to 0. The value
        /// is written only when it changes, so an expired cooldown is not rewritten on every tick.
        /// </summary>
        public void OnAddSeconds(double TimePassed) {
            double TimeLeft = PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value - TimePassed;
            if (TimeLeft < 0) {
                TimeLeft = 0;
            }
            if (PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value != TimeLeft) {
                PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value = TimeLeft;
            }
        }

    }

}
