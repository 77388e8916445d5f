/*
 * Shows one shared briefcase-drop animation at a position, then rolls a reward and hides itself.
 * Show creates the prefab on first use through the DiContainer, so it receives injection. It then
 * stores the reward and drone settings and activates the object. OnComplete, called from the click
 * trigger, opens the reward popup. OnApplicationPause instead pays the reward directly through the
 * doopers controller while the animation is showing.
 */
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Scenes.Game;
using MelleVel.State;
using System;
using UnityEngine;
using Zenject;
using MelleVel.Extensions;

namespace Mellevel.Scenes.Game.Elements {
	public class BriefcaseDropAnimationComponent : MonoBehaviour {
		/// <summary>
		/// A single instance shared by all Show calls and reused after it is hidden.
		/// </summary>
		private static BriefcaseDropAnimationComponent mAnimationComponent;

		protected PlayerStateManager PlayerStateManager;
		protected GameScene GameScene;
		public DroneRewardSetting NextReward {
			get;
			private set;
		}
		public DroneSetting DroneSetting {
			get;
			set;
		}

		[Inject]
		public void Construct(PlayerStateManager PlayerStateManager, GameScene GameScene) {
			this.PlayerStateManager = PlayerStateManager;
			this.GameScene = GameScene;
		}

		private static BriefcaseDropAnimationComponent GetAnimation(DiContainer DiContainer) {
			if (mAnimationComponent == null) {
				mAnimationComponent = DiContainer.InstantiatePrefabForComponent<BriefcaseDropAnimationComponent>(Resources.Load<GameObject>("Prefabs/Elements/[Preset] Briefcase Drop Animation"));
			}
			return mAnimationComponent;
		}

		public static void Show(DiContainer DiContainer, Vector3 Position, DroneRewardSetting Reward, DroneSetting DroneSetting) {
			BriefcaseDropAnimationComponent mBriefcaseDropAnimationComponent = GetAnimation(DiContainer);
			mBriefcaseDropAnimationComponent.transform.position = Position;
			mBriefcaseDropAnimationComponent.NextReward = Reward;
			mBriefcaseDropAnimationComponent.DroneSetting = DroneSetting;
			mBriefcaseDropAnimationComponent.SetActiveOptimized(true);
		}

		public void OnComplete() {
			Currency Reward = CalculateRewards();
			GameScene.ControllerSettings.PopupManager.BriefcaseOpenPopup.Show(NextReward, Reward, DroneSetting);
		}

		protected Currency CalculateRewards() {
			// Deactivating here makes the activeInHierarchy check in OnApplicationPause fail
			// afterwards, so a later pause does not pay out again.
			gameObject.SetActiveOptimized(false);
			GrowLocationState State = PlayerStateManager.CurrentLocationState;
			// Rolls a value between MinReward and MaxReward, then scales it by reward type; other
			// types keep the raw roll.
			Currency Reward = (Currency)UnityEngine.Random.Range(NextReward.MinReward, NextReward.MaxReward);
			switch (NextReward.RewardType) {
				case RewardType.Coins:
					// For example, a roll of 30 with a profit of 2 per second gives 60; a result
					// below Default is raised to Default. Cash is scaled the same way by the last
					// harvest's cash.
					Reward = State.ProfitPerSecond * Reward;
					if (Reward < NextReward.Default) {
						Reward = NextReward.Default;
					}
					break;
				case RewardType.Cash:
					Reward = State.CashFromLastHarvest * Reward;
					if (Reward < NextReward.Default) {
						Reward = NextReward.Default;
					}
					break;
			}
			return Reward;
		}

		public void OnApplicationPause(bool pauseStatus) {
			if (gameObject.activeInHierarchy) {
				Currency Reward = CalculateRewards();
				GameScene.ControllerSettings.DoopersController.GiveReward(GameScene.LayoutReferences.CenterScreenPosition, NextReward.RewardType, Reward);
			}
		}
	}
}
