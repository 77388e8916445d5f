/*
 * Shows the result of the tournament the player joined and hands out its rewards. Refresh points
 * the leaderboard at the event that was active at the player's join time and reloads it.
 * OnLeaderboardResponse caches rank and score, toggles the reward or no-reward content and starts
 * a screenshot for the share button. OnCollectClicked pauses saving, records the best rank and
 * analytics, clears the tournament state, hides the popup and grants the drops. Crate drops are
 * queued and opened one at a time by a coroutine that releases the save pause at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using Zenject;
using UnityEngine.Purchasing;

using DG.Tweening;

using MelleVel;
using MelleVel.Base;
using MelleVel.Achievement;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Scenes.Game.Controllers;

using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;

using MelleVel.GoalTournament;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.Server.Endpoints.Player.Response;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
	public class GoalTournamentCollectRewardsPopup : BasePopup
	{
		public override InventoryFlag HasInventory { get { return InventoryFlag.All; } }
		
		public Transform CloseButton;
		public TournamentRewardCard Prize;
		public Transform LeaderboardSurroundingRoot;
		public TextMeshProUGUI PlayerFinishedRankLabel;
		public GoalTournamentLeaderboard Leaderboard;
		public Scenes.Game.Elements.UI.ScreenshotShareButton ShareButton;
		public GameObject ContainerRewardAvailable;
		public GameObject ContainerNoReward;
		
		/// <summary>
		/// Both stay 0 until a leaderboard response arrives, and OnCollectClicked reads them.
		/// </summary>
		private int PlayerRank;
		private int PlayerScore;
		
		private PlayerStateManager PlayerStateManager;
		private GameScene GameScene;
		private GoalTournamentManager GoalTournamentManager;
		private MelleVel.Persisting.AnalyticsManager AnalyticsManager;
		private MelleVel.Achievement.AchievementManager AchievementManager;

		/// <summary>
		/// Holds the total crates per skin queued by awardDrop. It is cleared at each collect and
		/// read by WaitAndRewardCrate.
		/// </summary>
		public Dictionary<CrateSkinType, int> CrateRewardsAchieved = new Dictionary<CrateSkinType, int>();
		
		private void OnEnable()
		{
			// The share button stays hidden until OnCaptureComplete receives a new screenshot.
			ShareButton.gameObject.SetActive(false);
			Refresh();
		}
		
		public void Refresh()
		{

			if (Leaderboard != null)
			{
				// Removing before adding keeps a single subscription no matter how often Refresh
				// runs.
				Leaderboard.OnLeaderboardResponse -= OnLeaderboardResponse;
				Leaderboard.OnLeaderboardResponse += OnLeaderboardResponse;

				//Get what tournament the player was a part of
				if (PlayerStateManager.State.GoalTournamentState != null)
				{
					// When GoalTournamentState is null, the leaderboard keeps whatever Tournament
					// it already had.
					var JoinedTime = PlayerStateManager.State.GoalTournamentState.JoinedTime;
					this.Leaderboard.Tournament = GoalTournamentManager.GetEventActiveAtTime(JoinedTime);
				}

				Leaderboard.Refresh();
			}
		}
		
		private void OnLeaderboardResponse(TournamentLeaderboardResponse Response)
		{
			//Cache the data, used for the capture as well as drop calculations
			PlayerRank = Response.PlayerRank;
			PlayerScore = Response.PlayerScore;

			PlayerFinishedRankLabel.SetLocalText(
				LocalizationManager.Resolve("[#Tournament.ResultSummary]")
				.Replace("{rank}", Response.PlayerRank.ToString())
			);

			// A zero or negative score counts as no reward: the no-reward container is shown and
			// the tournament state is dropped right away rather than at collection.
			bool bNoReward = PlayerScore <= 0;

			ContainerRewardAvailable.gameObject.SetActive(!bNoReward);
			ContainerNoReward.gameObject.SetActive(bNoReward);

			//Gifted tournament, give it up, player didn't play
			if( bNoReward )
			{
				PlayerStateManager.State.GoalTournamentState = null;
			}

			// CloseButton and the parent Canvas are passed to the capture, and the resulting
			// sprite arrives in OnCaptureComplete.
			if (ShareButton != null)
			{
				//Capture the screenshot
				this.GameScene.CaptureController.CaptureScreen(
					OnCaptureComplete,
					new Transform[] { CloseButton },
					new Canvas[] { this.gameObject.GetComponentInParent<Canvas>() }
				);
			}
		}

		protected void OnCaptureComplete(Sprite processedSprite)
		{
			if (ShareButton != null)
			{
				this.ShareButton.Setup(processedSprite, forceShow: true);
				this.ShareButton.gameObject.SetActive(true);
			}
		}

		public void OnCollectClicked()
		{
			// The pause handle is passed to WaitAndRewardCrate and is held until every queued
			// crate popup has closed.
			IDisposable SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

			GoalTournamentReward Reward = Prize.Reward;
			int AdPlays = PlayerStateManager.State.AdsViewed - PlayerStateManager.State.GoalTournamentState.AdsWatchedWhenJoined;
			int GemSpend = Mathf.RoundToInt((float)(PlayerStateManager.State.TotalGemsSpent - PlayerStateManager.State.GoalTournamentState.GemsSpentWhenJoined).ToDouble());

			// A lower rank is better, and a stored value of 0 or less means no rank yet. For
			// example, a stored 7 and a new 3 store 3, while a new 9 keeps 7.
			if (PlayerStateManager.State.HighestRankInTournament <= 0 || this.PlayerRank < PlayerStateManager.State.HighestRankInTournament)
				PlayerStateManager.State.HighestRankInTournament = this.PlayerRank;
			
			//Send event
			AnalyticsManager.SendEvent("Tournament Collect", new Dictionary<string, object> {
				{ "TournamentId", this.Leaderboard.Tournament.Id },
				{ "Tier", PlayerStateManager.State.GoalTournamentState.JoinedTier },
				{ "Rank", this.PlayerRank },
				{ "Score", this.PlayerScore },
				{ "Tournament_AdsViewed", AdPlays },
				{ "Tournament_GemsSpent", GemSpend },
				{ "LeaderboardId", PlayerStateManager.State.GoalTournamentState.JoinedLeaderboardId },
				{ "1_Reward_" + Reward.DropType1.ToString(), Reward.DropQuantity1 },
				{ "2_Reward_" + Reward.DropType2.ToString(), Reward.DropQuantity2 },
				{ "3_Reward_" + Reward.DropType3.ToString(), Reward.DropQuantity3 },
				{ "4_Reward_" + Reward.DropType4.ToString(), Reward.DropQuantity4 },
			});

			//Update the player state, remove the active flag
			PlayerStateManager.State.GoalTournamentState = null;

			// achievement
			if (this.PlayerRank >= 1 && this.PlayerRank <= 3)
			{
				// Ranks 1 to 3 count as a tournament win.
				AchievementManager.Processor.OnTournamentWins();
			}

			//Disburse the rewards
			CrateRewardsAchieved.Clear();
			// Earlier crate totals were cleared just above. The popup hides before the drops play,
			// and the crate coroutine runs on GameScene rather than on this hidden popup.
			ManualHide();

			// show rewards in order
			awardDrop(Reward.DropType1, Reward.DropQuantity1);
			// When GoldJar sits in slot 2 or 3, slot 3 is granted before slot 2. For example,
			// slots Gems, GoldJar, Jars are granted as Gems, Jars, GoldJar.
			if (Reward.DropType2 == GoalTournamentRewardType.GoldJar || Reward.DropType3 == GoalTournamentRewardType.GoldJar)
			{
				awardDrop(Reward.DropType3 , Reward.DropQuantity3);
				awardDrop(Reward.DropType2, Reward.DropQuantity2);
			}
			else
			{
				awardDrop(Reward.DropType2, Reward.DropQuantity2);
				awardDrop(Reward.DropType3, Reward.DropQuantity3);				
			}

			// Slot 4 is granted only when its quantity is positive, while slots 1 to 3 are always
			// passed to awardDrop.
			if (Reward.DropQuantity4 > 0)
			{
				awardDrop(Reward.DropType4, Reward.DropQuantity4);
			}

			//Start a coroutine to wait for the popup to completion
			GameScene.StartCoroutine(WaitAndRewardCrate(SaveLock));
		}

		/// <summary>
		/// Sums counts per skin. For example, Wood drops of 1 and then 2 leave Wood at 3.
		/// </summary>
		public void AddCrateReward(CrateSkinType skinType, int numCrates)
		{
			if (CrateRewardsAchieved.ContainsKey(skinType))
			{
				CrateRewardsAchieved[skinType] += numCrates;
			}
			else
			{
				CrateRewardsAchieved[skinType] = numCrates;
			}
		}

		/// <summary>
		/// Gives the popups opened by awardDrop time to appear before the coroutine starts polling
		/// IsVisible.
		/// </summary>
		const float WaitDelay = 0.1f;

		/// <summary>
		/// After the reward popups close, opens every queued crate one by one, waiting a frame for
		/// each to appear and then until no popup is visible, and finally releases the save pause.
		/// </summary>
		public IEnumerator WaitAndRewardCrate(IDisposable SaveLock)
		{
			GamePopupManager PopupManager = this.GameScene.ControllerSettings.PopupManager;

			//Wait till the popup touts present
			yield return new WaitForSeconds(WaitDelay);

			//Wait till all popups closes
			while (PopupManager.IsVisible)
			{
				// Yielding a non-null value resumes the coroutine on the next frame.
				yield return true;
			}

			if (CrateRewardsAchieved.Count > 0)
			{
				foreach (var Item in CrateRewardsAchieved)
				{
					// The settings are read through GameSettingsManager.Instance because this
					// class has no injected settings manager.
					CrateSetting crateSetting = GameSettingsManager.Instance.Setting.Crates.FindByType(Item.Key);

					for (int iIndex = 0; iIndex < Item.Value; ++iIndex)
					{
						//Show crate popup
						PopupManager.CrateOpenPopup.OpenCrate(crateSetting, true, false, PlayerStateManager.State, null, null);

						//Wait for it to appear
						yield return new WaitForEndOfFrame();

						//Wait until the popup dismisses
						while (PopupManager.IsVisible)
						{
							yield return true;
						}
					}
				}
			}

			// Called only after every crate popup has closed, so the save pause covers the whole
			// reward sequence.
			SaveLock.SafeDispose();
		}

		/// <summary>
		/// Applies one drop by type. Jars, gems and crates round the quantity with RoundToInt,
		/// GoldJar truncates it with a cast (2.7 gives 3 versus 2), and Credit passes the raw value
		/// to the gold bar popup. Crates are only queued, and types without a case do nothing.
		/// </summary>
		private void awardDrop(GoalTournamentRewardType rewardType, double qty)
		{
			FlyingCoinsController flyingCoinController = this.GameScene.ControllerSettings.FlyingCoinController;
			// Sets up the coin animation to start at screen center with 3 flying items.
			DooperParameters param = new DooperParameters()
			{
				StartPosition = this.GameScene.LayoutReferences.CenterScreenPosition,
				Count = 3,
			};

			switch (rewardType)
			{
				case GoalTournamentRewardType.Jars:
					PlayerStateManager.AddJar(Mathf.RoundToInt((float)qty));
					flyingCoinController.DOAnimateJarDrop(param);
					break;
				
				case GoalTournamentRewardType.Credit:
					//Get the dopper's worth of credit reward
					this.GameScene.ControllerSettings.PopupManager.GoldBarRewardPopup.Show(
						RewardValue: qty,
						EarnedFrom : GoldBarEarnedFrom.TournamentRewards
					);
					break;

				case GoalTournamentRewardType.Gems:
					PlayerStateManager.AddGems(Mathf.RoundToInt((float)qty));
					flyingCoinController.DOAnimateGem(param);
					break;

				case GoalTournamentRewardType.WoodCrate:
					this.AddCrateReward(CrateSkinType.Wood, Mathf.RoundToInt((float)qty));
					break;

				case GoalTournamentRewardType.BronzeCrate:
					this.AddCrateReward(CrateSkinType.Bronze, Mathf.RoundToInt((float)qty));
					break;

				case GoalTournamentRewardType.SilverCrate:
					this.AddCrateReward(CrateSkinType.Silver, Mathf.RoundToInt((float)qty));
					break;

				case GoalTournamentRewardType.GoldCrate:
					this.AddCrateReward(CrateSkinType.Gold, Mathf.RoundToInt((float)qty));
					break;

				case GoalTournamentRewardType.GoldJar:
					PlayerStateManager.AddGoldJar((int)qty);
					flyingCoinController.DOAnimateGoldJarDrop(param);
					break;
			}
		}

		/// <summary>
		/// Zenject supplies the managers here, and every method above reads them.
		/// </summary>
		[Inject]
		void Construct(PlayerStateManager playerStateManager, GameScene gameScene, GoalTournamentManager goalTournamentManager, AnalyticsManager analyticsManager, AchievementManager achievementManager)
		{
			PlayerStateManager = playerStateManager;
			this.GameScene = gameScene;
			this.GoalTournamentManager = goalTournamentManager;
			this.AnalyticsManager = analyticsManager;
			this.AchievementManager = achievementManager;
		}

	}
}
