/*
 * Holds the player's save data, with most fields mapped to JSON keys, on top of the shared
 * GrowLocationState. Many values pair a serialized backing member with a JsonIgnore getter that
 * creates a default on first read when the key was missing or null, so callers can read without
 * null checks. Some getters do more than create defaults: CurrentXPLevel caches a settings lookup
 * keyed on PlayerLevel, AchievementGoalsState moves old values into a double-based store,
 * AppOnBoardDailyLimit resets when the day changes, and TimeSynced falls back to a stored server
 * time. Tutorial activity is exposed both as a plain value and as a reactive flag kept in sync
 * with TutorialStep.
 */
using MelleVel.Achievement.States;
using MelleVel.Album.States;
using MelleVel.Boulder.State;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent.State;
using MelleVel.GameTime;
using MelleVel.ItemDecoration.State;
using MelleVel.Scenes.Game.Elements.Doopers;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Settings.Elements;
using MelleVel.State.Bonus;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MelleVel.State {
	/// <summary>
	/// Overrides the tutorial flags, TimeSynced and the bonus manager factory from the base class,
	/// and adds player-wide counters and sub-states.
	/// </summary>
	public class PlayerState : GrowLocationState {
		/// <summary>
		/// セーブデータを特定するために使用される一意のキー
		/// </summary>
		[JsonProperty("saveID")]
		public string SaveID { get; set; }

		[JsonProperty("playerID")]
		public string mPlayerID { get; set; }

		/// <summary>
		/// プレイヤーのセッション識別子
		/// </summary>
		[JsonProperty("sessionID")]
		public long SessionID { get; set; }

		/// <summary>
		/// プレイヤーの名前
		/// </summary>
		[JsonProperty("nickname")]
		public string Nickname { get; set; }

		/// <summary>
		/// ニックネームを持っているかどうか
		/// </summary>
		[JsonIgnore]
		public bool HasNickname => !string.IsNullOrEmpty(this.Nickname);

		/// <summary>
		/// プレイヤーのレベル
		/// </summary>
		[JsonProperty("playerLevel")]
		public int PlayerLevel { get; set; }

		/// <summary>
		/// 現在の経験値レベル
		/// </summary>
		[JsonIgnore]
		protected int mCachedCurrentXPLevel { get; set; }

		/// <summary>
		/// Not serialized, so it is looked up again after every load; mCachedCurrentXPLevel records
		/// the PlayerLevel it was computed for.
		/// </summary>
		[JsonIgnore]
		protected ExperienceSetting mCurrentXPLevel { get; set; }

		[JsonIgnore]
		public ExperienceSetting CurrentXPLevel {
			get {
				// A change to PlayerLevel is only noticed here, on the next read, because the
				// setter does not clear the cache.
				if (mCurrentXPLevel != null && mCachedCurrentXPLevel != PlayerLevel) {
					// The level has changed, so the value is no longer valid.
					mCurrentXPLevel = null;
				}
				if (mCurrentXPLevel == null) {
					// Takes the first entry in collection order whose Level is at least
					// PlayerLevel; with entries for levels 1, 5 and 10 in that order and
					// PlayerLevel 6, the level 10 entry is chosen.
					mCurrentXPLevel = GameSettingsManager.Setting.ExperienceSettingCollection.Where(x => x.Level >= PlayerLevel).FirstOrDefault();
					if (mCurrentXPLevel == null) {
						// A level above every entry falls back to the last one; an empty
						// collection leaves null, and because the value stays null the lookup runs
						// again on every read.
						mCurrentXPLevel = GameSettingsManager.Setting.ExperienceSettingCollection.LastOrDefault();
					}
					mCachedCurrentXPLevel = PlayerLevel;
				}
				return mCurrentXPLevel;
			}
		}

		/// <summary>
		/// チュートリアルのステップ
		/// </summary>
		[JsonProperty("tutorial")]
		public ReactiveProperty<TutorialSteps> mTutorialStep { get; set; }
		/// <summary>
		/// チュートリアルのステップ
		/// </summary>
		[JsonIgnore]
		public ReactiveProperty<TutorialSteps> TutorialStep {
			get {
				// Saves without a "tutorial" key start at the welcome popup step.
				if (mTutorialStep == null) {
					mTutorialStep = new ReactiveProperty<TutorialSteps>(TutorialSteps.Show_WelcomePopup);
				}
				return mTutorialStep;
			}
		}

		/// <summary>
		/// チュートリアルが実行中かどうか
		/// </summary>
		[JsonIgnore]
		public override bool IsTutorialActive => this.TutorialStep.Value < TutorialSteps.Completed;

		/// <summary>
		/// チュートリアルが実行中かどうか
		/// </summary>
		[JsonIgnore]
		public override ReactiveProperty<bool> IsTutorialActiveRx {
			get {
				// Built once per instance; the subscription below reevaluates IsTutorialActive on
				// every TutorialStep change, so consumers can bind to this flag instead of
				// comparing steps themselves.
				if (mIsTutorialActiveRx == null) {
					mIsTutorialActiveRx = new ReactiveBool(this.IsTutorialActive);
					// A UniRx ReactiveProperty pushes its current value to a new subscriber, so
					// this also runs once immediately after the flag is created.
					this.TutorialStep.Subscribe(TutorialStep => {
						this.mIsTutorialActiveRx.Value = this.IsTutorialActive;
					});
				}
				return mIsTutorialActiveRx;
			}
		}

		/// <summary>
		/// 永続通貨の残高
		/// </summary>
		[JsonProperty("metacurrency")]
		public ReactiveCurrency mMetacurrency { get; set; }

		/// <summary>
		/// 永続通貨の残高
		/// </summary>
		[JsonIgnore]
		public ReactiveCurrency Metacurrency {
			get {
				// Saves without a "metacurrency" key start with a zero balance.
				if (mMetacurrency == null) {
					mMetacurrency = new ReactiveCurrency(0);
				}
				return mMetacurrency;
			}
		}

		[JsonProperty("gems")]
		public ReactiveCurrency mGems { get; set; }

		[JsonIgnore]
		public ReactiveCurrency Gems {
			get {
				if (mGems == null) {
					mGems = new ReactiveCurrency(0);
				}
				return mGems;
			}
		}

		[JsonProperty("statsGemsFree")]
		public Currency mFreeGems;
		[JsonIgnore]
		public Currency FreeGems {
			get {
				// When no free-gem figure was loaded, the current Gems total is copied in, so on
				// such saves every gem counts as free; if that total is itself the default value,
				// the copy is repeated on each read.
				if (this.mFreeGems == default(Currency)) {
					this.mFreeGems = new Currency(this.Gems.Value.Numerator, this.Gems.Value.Exponent);
				}
				return this.mFreeGems;
			}
			set {
				this.mFreeGems = value;
			}
		}

		[JsonProperty("statsGemsPaid")]
		public Currency mPaidGems;
		[JsonIgnore]
		public Currency PaidGems {
			get {
				// Saves without a "statsGemsPaid" key start at zero paid gems.
				if (this.mPaidGems == default(Currency)) {
					this.mPaidGems = new Currency(0d);
				}
				return this.mPaidGems;
			}
			set {
				this.mPaidGems = value;
			}
		}

		/// <summary>
		/// 経験値
		/// </summary>
		[JsonProperty("experience")]
		public ReactiveInt mExperience { get; set; }
		/// <summary>
		/// 経験値
		/// </summary>
		[JsonIgnore]
		public ReactiveInt Experience {
			get {
				if (mExperience == null) {
					// Experience starts at 1 rather than 0 for saves without an "experience" key.
					mExperience = new ReactiveInt(1);
				}
				return mExperience;
			}
		}

		/// <summary>
		/// 最後にセーブしたときのサーバー時刻
		/// </summary>
		[JsonProperty("saveServerTime")]
		public long? SavedServerTime { get; set; }

		/// <summary>
		/// ゴールのスロット
		/// </summary>
		[JsonProperty("goalsData")]
		public GrowGoalSlotCollection mGrowGoalSlots { get; set; }
		/// <summary>
		/// ゴールのスロット
		/// </summary>
		[JsonIgnore]
		public GrowGoalSlotCollection GrowGoalSlots {
			get {
				if (mGrowGoalSlots == null) {
					mGrowGoalSlots = new GrowGoalSlotCollection();
					// Creates three default slots with indices 0, 1 and 2, each built with this
					// state's DependencyManager.
					mGrowGoalSlots.Add(GrowGoalSlotState.CreateDefault(DependencyManager, 0));
					mGrowGoalSlots.Add(GrowGoalSlotState.CreateDefault(DependencyManager, 1));
					mGrowGoalSlots.Add(GrowGoalSlotState.CreateDefault(DependencyManager, 2));
					// Goalの開始ボタンがすぐに押されるように調整
					mGrowGoalSlots.ForEach(slot => {
						// Setting the elapsed time equal to the cooldown marks each new slot's
						// cooldown as already finished.
						slot.TimePassed = slot.Cooldown;
					});
				}
				return mGrowGoalSlots;
			}
		}

		/// <summary>
		/// 広告を見た回数
		/// </summary>
		[JsonProperty("adsViewed")]
		public int AdsViewed { get; set; }

		[JsonProperty("gemsSpent")]
		public Currency mTotalGemsSpent { get; set; }

		[JsonIgnore]
		public Currency TotalGemsSpent {
			get {
				// Saves without a "gemsSpent" key start the spent counter at zero.
				if (mTotalGemsSpent == default(Currency)) {
					mTotalGemsSpent = new Currency(0d);
				}
				return mTotalGemsSpent;
			}
			set {
				mTotalGemsSpent = value;
			}
		}

		[JsonProperty("goldBarsSpent")]
		protected Currency mTotalGoldBarsSpent { get; set; }

		[JsonIgnore]
		public Currency TotalGoldBarsSpent {
			get {
				// Same default as TotalGemsSpent, for the gold bar counter stored under
				// "goldBarsSpent".
				if (mTotalGoldBarsSpent == default(Currency)) {
					mTotalGoldBarsSpent = new Currency(0d);
				}
				return mTotalGoldBarsSpent;
			}
			set {
				mTotalGoldBarsSpent = value;
			}
		}

		/// <summary>
		/// Twitterのフォロー状況
		/// </summary>
		[JsonProperty("twitterFollowed")]
		public bool TwitterFollowed { get; set; }

		/// <summary>
		/// Facebookのいいね状況
		/// </summary>
		[JsonProperty("facebookLiked")]
		public bool FacebookLiked { get; set; }

		/// <summary>
		/// Instagramのフォロー状況
		/// </summary>
		[JsonProperty("instagramFollowed")]
		public bool InstagramFollowed { get; set; }

		/// <summary>
		///プレイヤーの最大到達ランク
		/// </summary>
		[JsonProperty("highestRankInTournament")]
		public int HighestRankInTournament { get; set; }

		/// <summary>
		/// Total taps the player have done during the game.
		/// </summary>
		[JsonIgnore]
		public Currency TotalTaps => TotalDogTaps + TotalCropTaps + TotalDroneTaps;

		/// <summary>
		/// Sum of the five crate-type counters; it is computed on each read and not saved.
		/// </summary>
		[JsonIgnore]
		public int TotalCratesOpened => this.TotalWoodCratesOpened + this.TotalBronzeCratesOpened + this.TotalSilverCratesOpened + this.TotalGoldCratesOpened + this.TotalFireCratesOpened;

		/// <summary>
		/// ゴールトーナメントのステータス
		/// </summary>
		[JsonProperty("tournamentState")]
		public GoalTournamentState GoalTournamentState { get; set; }

		[JsonProperty("last2xTime")]
		public long TimeLast2xPurchase { get; set; }

		/// <summary>
		/// プレイヤーが受け取ったギフトの状態
		/// </summary>
		[JsonProperty("globalGiftsReceived")]
		public List<string> GlobalGiftsRecieved { get; set; }

		/// <summary>
		/// プレイヤーが最後に確認したNewsの日時
		/// </summary>
		[JsonProperty("lastSeenNews")]
		public DateTime LastSeenNews { get; set; }

		[JsonProperty("achievementGoalsState")]
		public AchievementGoalsState mAchievementGoalsState { get; set; }
		[JsonProperty("achievementGoalsStateDouble")]
		public AchievementGoalsStateDouble AchievementGoalsStateDouble { get; set; }
		[JsonIgnore]
		public AchievementGoalsStateDouble AchievementGoalsState {
			get {
				// Runs only when no "achievementGoalsStateDouble" data was loaded; if that data is
				// present, any data under "achievementGoalsState" is left untouched.
				if (AchievementGoalsStateDouble == null) {
					AchievementGoalsStateDouble = new AchievementGoalsStateDouble();
					if (mAchievementGoalsState != null) {
						mAchievementGoalsState.ToList().ForEach(state => { AchievementGoalsStateDouble.Add(state.Key, state.Value.ToDouble()); });
						// Clearing the old store after copying means the same entries will not be
						// copied again once the double store has been saved and reloaded.
						mAchievementGoalsState.Clear();
					}
				}
				return AchievementGoalsStateDouble;
			}
		}

		[JsonProperty("achievementsState")]
		public AchievementsState mAchievementsState { get; set; }
		[JsonIgnore]
		public AchievementsState AchievementsState {
			get {
				if (mAchievementsState == null) {
					mAchievementsState = new AchievementsState();
				}
				return mAchievementsState;
			}
		}

		/// <summary>
		/// アイテム装飾の取得状況
		/// </summary>
		[JsonProperty("itemDecorations")]
		public ItemDecorationState mItemDecorationState;
		/// <summary>
		/// アイテム装飾の取得状況
		/// </summary>
		[JsonIgnore]
		public ItemDecorationState ItemDecorationState {
			get {
				if (mItemDecorationState == null) {
					mItemDecorationState = new ItemDecorationState();
				}
				return mItemDecorationState;
			}
		}

		[JsonProperty("appOnBoardLastWatched")]
		protected DateTime ApponBoardLastWatched { get; set; }
		[JsonProperty("appOnBoardDailyLimit")]
		protected ReactiveProperty<int> mAppOnBoardDailyLimit { get; set; }
		[JsonIgnore]
		public ReactiveProperty<int> AppOnBoardDailyLimit {
			get {
				// Saves without an "appOnBoardDailyLimit" key start the counter at 0.
				if (this.mAppOnBoardDailyLimit == null) {
					this.mAppOnBoardDailyLimit = new ReactiveProperty<int>(0);
				}
				// 日付が変わったらリセットする
				var currentDate = MelleVel.GameTime.TimeManager.DeviceTime.Date;
				// The reset only happens when this getter is read, and it compares device-local
				// calendar dates, so changing the device clock also changes when the counter
				// resets.
				if (currentDate != this.ApponBoardLastWatched) {
					this.ApponBoardLastWatched = currentDate;
					this.mAppOnBoardDailyLimit.Value = 0;
				}
				return this.mAppOnBoardDailyLimit;
			}
		}

		/// <summary>
		/// ゲーム開始時間
		/// </summary>
		[JsonProperty("startDateTime")]
		public DateTime? StartDateTime { get; set; }

		/// <summary>
		/// ゲームバージョン
		/// </summary>
		[JsonProperty("startVersion")]
		public string StartVersion { get; set; }

		/// <summary>
		/// 箱を次に開けられるまでの残り時間のキャッシュ
		/// </summary>
		[JsonProperty("freeCrateCoolDownTimeLeft")]
		protected ReactiveProperty<double> mFreeCrateCoolDownTimeLeft { get; set; }

		/// <summary>
		/// 箱を次に開けられるまでの残り時間のキャッシュ
		/// </summary>
		[JsonIgnore]
		public ReactiveProperty<double> FreeCrateCoolDownTimeLeft {
			get {
				// Saves without a "freeCrateCoolDownTimeLeft" key start with no time remaining.
				if (this.mFreeCrateCoolDownTimeLeft == null) {
					this.mFreeCrateCoolDownTimeLeft = new ReactiveProperty<double>(0);
				}
				return this.mFreeCrateCoolDownTimeLeft;
			}
		}

		[JsonProperty("freeCrateClaimable")]
		public bool FreeCrateClaimable { get; set; }

		/// <summary>
		/// This field is private but still serialized through its JsonProperty attribute; the
		/// getter below replaces a missing value with a locked (false) flag.
		/// </summary>
		[JsonProperty("goldBarHudUnlocked")]
		private ReactiveBool mGoldBarHudUnlocked;
		public ReactiveBool GoldBarHudUnlocked {
			get {
				if (mGoldBarHudUnlocked == null) {
					mGoldBarHudUnlocked = new ReactiveBool(false);
				}
				return mGoldBarHudUnlocked;
			}
		}

		[JsonProperty("goldBarTutorialShown")]
		public bool GoldBarTutorialShown { get; set; }

		/// <summary>
		/// ユーザーのグループ属性
		/// </summary>
		[JsonProperty("userGroup")]
		protected string mUserGroup { get; set; }

		/// <summary>
		/// ユーザーのグループ属性
		/// </summary>
		[JsonIgnore]
		public string UserGroup {
			get {
				// The integer Random.Range excludes its upper bound, so any index from 0 to Length
				// - 1 can be picked; once set, the group is saved with the rest of the state, and
				// setting it back to null or empty triggers a new draw on the next read.
				if (string.IsNullOrEmpty(mUserGroup)) {
					// 属性が決まっていない場合はランダムに割り振る.
					mUserGroup = PlayerStateManager.UserGroups[UnityEngine.Random.Range(0, PlayerStateManager.UserGroups.Length)];
				}
				return mUserGroup;
			}
			set {
				mUserGroup = value;
			}
		}

		/// <summary>
		/// DailyEventStatsの最終更新日時
		/// </summary>
		[JsonProperty("dailyEventSentLastTime")]
		public DateTime DailyEventSentLastTime { get; set; }

		[JsonProperty("freeCrateUnlocked")]
		public bool? FreeCrateUnlocked { get; set; }

		[JsonProperty("destinationState")]
		protected DestinationState mDestinationState { get; set; }
		[JsonIgnore]
		public DestinationState DestinationState {
			get {
				if (mDestinationState == null) {
					// Created through DependencyManager rather than with new, as are BoulderState
					// and AlbumCollectionState below.
					mDestinationState = DependencyManager.Create<DestinationState>();
				}
				return mDestinationState;
			}
		}

		/// <summary>
		/// BoulderEvent関連
		/// </summary>
		[JsonProperty("boulderState")]
		protected BoulderStates mBoulderState { get; set; }
		/// <summary>
		/// BoulderEvent関連
		/// </summary>
		[JsonIgnore]
		public BoulderStates BoulderState {
			get {
				if (mBoulderState == null) {
					mBoulderState = DependencyManager.Create<BoulderStates>();
				}
				return mBoulderState;
			}
		}

		/// <summary>
		/// プレイヤーがログインしたサーバー時刻
		/// </summary>
		[JsonIgnore]
		public override double? TimeSynced {
			get {
				// Fills in a missing base value, preferring SavedServerTime and otherwise the
				// value stored in prefs under TimeManager.TimePrefKey, which is only read after at
				// least one server sync.
				if (!base.TimeSynced.HasValue) {
					// ローカルデータが壊れた場合に、サーバーから取得しておいた時刻で補う
					double timeSynced = 0;
					if (this.SavedServerTime.HasValue) {
						timeSynced = this.SavedServerTime.Value;
					} else {
						if (TimeManager.HasSyncedWithServerOnce) {
							timeSynced = PrefsUtil.GetDouble(TimeManager.TimePrefKey, 0d);
						}
					}
					// Only a positive time is stored; with no saved server time and no earlier
					// sync, timeSynced stays 0, the base value remains null, and null is returned.
					if (timeSynced > 0) {
						base.TimeSynced = timeSynced;
					}
				}
				return base.TimeSynced;
			}
			set {
				base.TimeSynced = value;
			}
		}

		[JsonProperty("termsAccepted")]
		public bool TermsAccepted { get; set; }

		/// <summary>
		/// 規約に同意した年月日
		/// </summary>
		[JsonProperty("termsAcceptanceDate")]
		public DateTime TermsAcceptanceDate { get; set; }

		/// <summary>
		/// 同意した規約のバージョン
		/// </summary>
		[JsonProperty("termsAcceptedVersion")]
		public DateTime TermsAcceptedVersion { get; set; }

		[JsonProperty("freeGemsButtonStatus")]
		public bool FreeGemsButtonStatus { get; set; }

		/// <summary>
		/// 収集要素状態Data
		/// </summary>
		[JsonProperty("albumStates")]
		protected AlbumCollectionState mAlbumCollectionState { get; set; }
		/// <summary>
		/// 収集要素状態Data
		/// </summary>
		[JsonIgnore]
		public AlbumCollectionState AlbumCollectionState {
			get {
				if (this.mAlbumCollectionState == null) {
					this.mAlbumCollectionState = this.DependencyManager.Create<AlbumCollectionState>();
				}
				return this.mAlbumCollectionState;
			}
		}

		/// <summary>
		/// Stored under the "inviteURL" key.
		/// </summary>
		[JsonProperty("inviteURL")]
		public string InviteURL { get; set; }

		/// <summary>
		/// フレンドのボーナス比率計算
		/// </summary>
		[JsonIgnore]
		public float FriendsBonus => Mathf.Min((this.PlayerStateManager.FriendsState.BonusFriendsCount * GameSettingsManager.DefaultLocationDefaults.PerFriendBonus), this.CurrentXPLevel.MaxFriendsBonus);

		/// <summary>
		/// 招待・共有報酬を受け取ったかどうか
		/// </summary>
		[JsonProperty("facebookIncentiveRewarded")]
		public bool FacebookIncentiveRewarded { get; set; }

		/// <summary>
		/// Stored under the JSON key "time"; it is nullable, so a save without that key loads as
		/// null.
		/// </summary>
		[JsonProperty("time")]
		public double? IndependentTime { get; set; }

		/// <summary>
		/// 招待・共有報酬データ
		/// </summary>
		[JsonProperty("facebookIncentiveReward")]
		public FacebookIncentiveReward FacebookIncentiveReward { get; set; }

		[JsonProperty("newsletterRewardAwarded")]
		public bool NewsletterRewardAwarded { get; set; }

		[JsonProperty("newsletterAssigneeEmail")]
		protected ReactiveProperty<string> mNewsletterEmailAddress { get; set; }

		[JsonIgnore]
		public ReactiveProperty<string> NewsletterEmailAddress {
			get {
				// Saves without a "newsletterAssigneeEmail" key get a property whose value is
				// null.
				if (mNewsletterEmailAddress == null) {
					mNewsletterEmailAddress = new ReactiveProperty<string>();
				}
				return mNewsletterEmailAddress;
			}
		}

		/// <summary>
		/// The multiplier is created through DependencyManager, and Setup receives this player
		/// state before the instance is returned.
		/// </summary>
		protected override BaseLocationBonusMultiplier CreateBonusManager() {
			return DependencyManager.Create<DefaultLocationBonusMultiplier>(Instance =>
			{
				Instance.Setup(this);
			});
		}

		/// <summary>
		/// The body is empty, and member initialization is left to the base constructor and to the
		/// lazy getters above.
		/// </summary>
		public PlayerState() : base() {
		}
	}
}
