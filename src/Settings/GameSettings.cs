/*
 * Root object for the game's configuration, filled from JSON by Json.NET and given its
 * DependencyManager through Zenject injection. Most collections live in JSON-bound backing
 * properties prefixed with m. A matching JsonIgnore getter creates an empty instance on first
 * read, so callers never see null there. The plain auto-properties without such a getter stay null
 * when their key is absent. GiftRewards goes further: when nothing was loaded it builds a default
 * set through the injected DependencyManager, so that getter relies on injection having happened
 * first.
 */
using MelleVel.Album.Settings;
using MelleVel.Boulder.Setting;
using MelleVel.Collections;
using MelleVel.Dependency;
using MelleVel.Friends.Settings;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Achievement.Settings;
using MelleVel.Extensions;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.Settings.Elements.Notifications;
using Newtonsoft.Json;
using System.Collections.Generic;
using Zenject;

namespace MelleVel.Settings
{
    public class GameSettings
    {
        /// <summary>
        /// Excluded from both binary and JSON serialization; it is set only by Zenject's Inject,
        /// and in this class only the GiftRewards fallback uses it.
        /// </summary>
        [System.NonSerialized, Inject, JsonIgnore]
        protected DependencyManager DependencyManager;

        /// <summary>
        /// Keyed by string; there is no lazy getter, so this is null when the JSON lacks
        /// locationSettings.
        /// </summary>
        [JsonProperty("locationSettings")]
        public Dictionary<string, LocationGameSettings> LocationSettings { get; set; }

        [JsonProperty("expSettingCollection")]
        public ExperienceSettingCollection ExperienceSettingCollection { get; set; }

        [JsonProperty("iapCardSettingCollection")]
        public BaseListCollection<GlobalIAPCardSetting> IAPCardSettingCollection { get; set; }

        [JsonProperty("localNotifications")]
        public ScheduleLocalNotificationCollection ScheduleNotificationCollection { get; set; }

        [JsonProperty("jarCosts")]
        protected Dictionary<string, List<JarCostSetting>> mJarCosts { get; set; }

        /// <summary>
        /// Creates and keeps an empty dictionary on first read when jarCosts was absent, so entries
        /// later added through this getter are retained.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<JarCostSetting>> JarCosts
        {
            get
            {
                if (mJarCosts == null)
                {
                    mJarCosts = new Dictionary<string, List<JarCostSetting>>();
                }
				
                return mJarCosts;
            }
        }

        [JsonProperty("defaults")]
        public DefaultSettings Defaults { get; set; }
        
        /// <summary>
        /// The backing property has a public setter, so code can replace or null the collection
        /// directly; GrowGoals then recreates an empty one on the next read.
        /// </summary>
        [JsonProperty("growGoals")]
        public GrowGoalSettingCollection mGrowGoals { get; set; }
        
        [JsonProperty("tournamentEvents")]
        public List<GoalTournamentEvent> GoalTournamentEvents { get; set; }
        
        [JsonProperty("tournamentRewards")]
        public List<GoalTournamentReward> GoalTournamentRewards { get; set; }

        [JsonProperty("destinationEvents")]
        public List<DestinationEventSetting> mDestinationEvents { get; set; }
        
        [JsonIgnore]
        public List<DestinationEventSetting> DestinationEvents
        {
            get
            {
                if (mDestinationEvents == null)
                {
                    mDestinationEvents = new List<DestinationEventSetting>();
                }

                return mDestinationEvents;
            }
        }

        /// <summary>
        /// DestinationRewards and DestinationLeaderboardRewards have no lazy getter and are null
        /// when absent; the leaderboard list reuses the GoalTournamentReward type.
        /// </summary>
        [JsonProperty("destinationRewards")]
        public List<DestinationEventReward> DestinationRewards { get; set; }
        
        [JsonProperty("destinationLeaderboardRewards")]
        public List<GoalTournamentReward> DestinationLeaderboardRewards { get; set; }
        
        [JsonIgnore]
        public GrowGoalSettingCollection GrowGoals
        {
            get
            {
                if (mGrowGoals == null)
                {
                    mGrowGoals = new GrowGoalSettingCollection();
                }

                return mGrowGoals;
            }
        }
        
        [JsonProperty("crates")]
        public CrateSettingCollection mCrates { get; set; }

        [JsonIgnore]
        public CrateSettingCollection Crates
        {
            get
            {
                if (mCrates == null)
                {
                    mCrates = new CrateSettingCollection();
                }

                return mCrates;
            }
        }
        
        [JsonProperty("crateStore")]
        public List<CrateStoreItem> CrateStoreItems { get; set; }

        [JsonProperty("achievements")]
        public AchievementSettingCollection mAchievements { get; set; }
        
        [JsonIgnore]
        public AchievementSettingCollection Achievements
        {
            get
            {
                if (mAchievements == null)
                {
                    mAchievements = new AchievementSettingCollection();
                }

                return mAchievements;
            }
        }
        
        /// <summary>
        /// Bound to the itemDecorations3 key; the JSON must use that exact name, or the setting
        /// falls back to an empty ItemCollectionSetting.
        /// </summary>
        [JsonProperty("itemDecorations3")]
        protected ItemCollectionSetting mItemDecorationsSetting { get; set; }

        [JsonIgnore]
        public ItemCollectionSetting ItemDecorationsSetting
        {
            get
            {
                if (mItemDecorationsSetting == null)
                {
                    mItemDecorationsSetting = new ItemCollectionSetting();
                }

                return mItemDecorationsSetting;
            }
        }

        [JsonProperty("boulderLocations")]
        protected List<BoulderSetting> mBoulderSettings { get; set; }

        [JsonIgnore]
        public List<BoulderSetting> BoulderSettings
        {
            get
            {
                if (mBoulderSettings == null)
                {
                    mBoulderSettings = new List<BoulderSetting>();
                }

                return mBoulderSettings;
            }
        }

        [JsonProperty("albums")]
        protected List<AlbumSetting> mAlbumSettings { get; set; }

        [JsonIgnore]
        public List<AlbumSetting> AlbumSettings
        {
            get
            {
                if (mAlbumSettings == null)
                {
                    mAlbumSettings = new List<AlbumSetting>();
                }

                return mAlbumSettings;
            }
        }
        
        [JsonProperty("giftRewards")]
        protected GiftRewardSettingCollection mGiftRewards { get; set; }

        /// <summary>
        /// Defaults are built only when the field is null, that is, when the JSON had no
        /// giftRewards key or the value was null. An empty list in the JSON yields an empty
        /// collection and no defaults. The result is cached in the field, so the defaults are added
        /// only once.
        /// </summary>
        [JsonIgnore]
        public GiftRewardSettingCollection GiftRewards
        {
            get
            {
                if (mGiftRewards == null)
                {
                    // Created through DependencyManager rather than with new, so DependencyManager
                    // must be injected before the first read; otherwise this line throws a
                    // NullReferenceException.
                    mGiftRewards = DependencyManager.Create<GiftRewardSettingCollection>();
                    
                    // Three fallback entries: coins from 3600 to 9000 with minimum default 500 and
                    // pool chance 250, gems from 1 to 10 with minimum default 1 and pool chance
                    // 200, and cash from 1 to 60 with minimum default 10 and pool chance 200.
                    mGiftRewards.AddRange(new GiftRewardSetting[]
                    {
                        new GiftRewardSetting()
                        {
                            RewardType = Elements.RewardType.Coins,
                            MinimumDefault = 500L,
                            MinReward = 3600,
                            MaxReward = 9000,
                            PoolChances = 250,
                        },
                        new GiftRewardSetting()
                        {
                            RewardType = Elements.RewardType.Gems,
                            MinimumDefault = 1L,
                            MinReward = 1,
                            MaxReward = 10,
                            PoolChances = 200,
                        },
                        new GiftRewardSetting()
                        {
                            RewardType = Elements.RewardType.Cash,
                            MinimumDefault = 10L,
                            MinReward = 1,
                            MaxReward = 60,
                            PoolChances = 200,
                        },
                    });
                }

                return mGiftRewards;
            }
        }
    }
}
