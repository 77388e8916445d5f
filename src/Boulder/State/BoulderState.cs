/*
 * Holds the persisted player state for one boulder: tutorial and animation flags, and a reactive
 * unlock cool-down timer saved as unlockTimeLeft. CoolDownState turns the time left into a
 * speed-up offer. It picks the first speed-up card whose range contains the time left, falls back
 * to the first card and then to a built-in default, and prices the skip in gems. The result is
 * cached and rebuilt only when the rounded-up whole-second time left changes. The boulder's
 * setting is found by BoulderID in the game settings.
 */
using MelleVel.State;
using MelleVel.Extensions;
using Newtonsoft.Json;
using System;
using MelleVel.DataTypes;
using UniRx;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.Popups;
using System.Linq;


namespace MelleVel.Boulder.State
{
    /// <summary>
    /// Container
    /// </summary>
    public class BoulderState : GrowLocationState
    {
        // Editor
        [JsonProperty("boulderID")]
        public string BoulderID { get; set; }

        [JsonProperty("seenTutorial")]
        public bool HasSeenTutorial { get; set; }
        
        [JsonProperty("unlockTimeLeft")]
        protected ReactiveProperty<double> mUnlockCoolDownTimeLeft { get; set; }

        [JsonIgnore]
        public ReactiveProperty<double> UnlockCoolDownTimeLeft { 
            get {
                // Creates a timer at 0 when none was loaded, so a missing value means no cool-down
                // is running.
                if (this.mUnlockCoolDownTimeLeft == null)
                {
                    this.mUnlockCoolDownTimeLeft = new ReactiveProperty<double>(0);
                }

                return this.mUnlockCoolDownTimeLeft; 
            } 
            set {
                this.mUnlockCoolDownTimeLeft = value;
            } 
        }
        
        [JsonIgnore]
        public bool IsUnlockCoolDownTimeLeft { get => this.UnlockCoolDownTimeLeft.Value > 0; }

        [JsonProperty("animPlayed")]
        public bool UnlockAnimationPlayed { get; set; }

        /// <summary>
        /// The rounded-up second for which mCoolDownState was last built.
        /// </summary>
        [JsonIgnore] 
        protected int LastGeneratedTime; // To prevent multiple calls

        [JsonIgnore]
        protected BoulderCoolDownState mCoolDownState;

        protected BoulderCoolDownState GenerateCoolDownState()
        {
            var HasCoolDownTimer = this.IsUnlockCoolDownTimeLeft;
            var CoolDownTimeLeft = this.UnlockCoolDownTimeLeft.Value;


            var BoulderSetting = this.BoulderSetting;

            // Get all possible setting
            var MatchedSettingList = BoulderSetting.SpeedUpCardSettings
                .Where(x => InRange(x.TimeLeftRangeMax, x.TimeLeftRangeMin, CoolDownTimeLeft));

            var PickedSetting = MatchedSettingList.FirstOrDefault();

            if (PickedSetting == null)
            {
                // When no range matches, the first configured card is used whatever its range.
                PickedSetting = BoulderSetting.SpeedUpCardSettings.FirstOrDefault();
            }

            if (PickedSetting == null)
            {
                // With no cards configured, the default charges 0.37 gems per minute for the whole
                // remaining time.
                PickedSetting = new BoulderSpeedupCardSetting()
                {
                    BoulderID = BoulderSetting.BoulderID,
                    Gems = 0.37,
                    IsFixedValue = false,
                    TimeLeftRangeMin = 0,
                    TimeLeftRangeMax = CoolDownTimeLeft,
                };
            }

            var TimeSkippable = PickedSetting.SkipInterval;

            // A non-fixed card skips all the remaining time. A fixed card skips SkipInterval
            // seconds for its Gems price as given.
            if (!PickedSetting.IsFixedValue)
            {
                TimeSkippable = CoolDownTimeLeft;
            }

            var TimeSkippableSpan = TimeSpan.FromSeconds(TimeSkippable);

            var Price = PickedSetting.Gems;

            if (!PickedSetting.IsFixedValue)
            {
                var Minute = TimeSkippableSpan.TotalMinutes;

                // For example, at 0.37 gems per minute with 600 seconds left: 10 minutes gives
                // 3.7, which rounds up to 4 gems.
                Price = System.Math.Ceiling(PickedSetting.Gems * Minute);
            }

            return new BoulderCoolDownState()
            {
                HasCoolDownTimer = IsUnlockCoolDownTimeLeft,
                CoolDownTimeLeft = CoolDownTimeLeft,
                SpeedupCardSetting = PickedSetting,
                TimeSkippable = TimeSkippable,
                TimeSkippableSpan = TimeSkippableSpan,
                SkipGemPrice = Price
            };
        }

        protected bool InRange(double MaxTime, 
                               double MinTime, 
                               double CurrentTime)
        {
            return CurrentTime >= MinTime && CurrentTime <= MaxTime;
        }

        [JsonIgnore]
        public BoulderCoolDownState CoolDownState 
        { 
            get {
                // Rounded up, so 59.2 and 59.9 both give 60. The offer is therefore rebuilt about
                // once per second while the timer runs.
                var CurrentTime = this.UnlockCoolDownTimeLeft.Value.CeilToInt();

                if (CurrentTime != this.LastGeneratedTime)
                {
                    this.LastGeneratedTime = CurrentTime;
                    this.mCoolDownState = this.GenerateCoolDownState();
                }

                return this.mCoolDownState;
            }
        }

        // Container
        [JsonIgnore]
        public BoulderSetting BoulderSetting => this.GameSettingsManager.Setting.BoulderSettings.FirstOrDefault(x => x.BoulderID == this.BoulderID);
    }
}
