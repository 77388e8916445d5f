/*
 * Shows one friend gift in the inbox list and turns a claim click into the matching player reward.
 * Setup stores the gift and fills in its icon and quantity text. OnClaimClicked later reads that
 * same gift to grant a currency with a flying animation or to open a crate, then marks the gift
 * claimed in the friends state, hides the row and asks the parent popup to re-lay out the inbox.
 * Setup must run before a claim, and Zenject must have called Construct so the settings and scene
 * references exist.
 */
using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Friends;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Scenes.Game.Popups.GrowGoal;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using MelleVel.Utils;
using PlayerStateManager = MelleVel.State.PlayerStateManager;

namespace MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI
{
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using Zenject;

	public class InboxItemUI : BaseLeaderboardItem
	{
		public Image Icon;
		public TextMeshProUGUI Quanity;
		protected GameSettingsManager GameSettingsManager;
		protected GameScene GameScene;

		/// <summary>
		/// Derived from Gift, so reading it before Setup has assigned a gift throws, since Gift is
		/// still null.
		/// </summary>
		public override FriendLeaderboardItem Represent => Gift.FriendLeaderboard;

		public InboxGift Gift { get; protected set; }

		public void Setup(InboxGift gift)
		{
			// Gift is stored before the base Setup call below, so anything that reads Represent
			// during it already has a gift to read through.
			Gift = gift;

			Setup();

			var reward = Gift.Reward;
			var rewardType = reward.RewardType;
			Icon.sprite = AssetResources.GetIcon(rewardType);
			Quanity.SetLocalText(Gift.Reward.Quantity.ToString(true));
		}

		public void OnClaimClicked()
		{
			// The handle returned here is held for the whole claim and disposed as the very last
			// step, so every state change below happens between the pause and its release.
			var state = PlayerStateManager.PlayerStateSaveManager.Pause();
			var ps = PlayerStateManager.State;
			var q = Gift.Reward.Quantity;
			var iconPos = Icon.transform.position;
			// Stays null for the currency rewards; only the four crate cases set it, and that
			// alone decides below whether the crate popup opens.
			CrateSetting crateSetting = null;
			// Every flying animation starts at the reward icon's current world position and is
			// shown from the start.
			var p = new DooperParameters
			{
				StartPosition = iconPos,
				ShowBefore = true
			};

			switch (Gift.Reward.RewardType)
			{
			    case RewardType.Coins:
			        PlayerStateManager.AddMoney(q, ps);
			        GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(p);
			        break;

			    case RewardType.Cash:
			        PlayerStateManager.AddSeeds(q, ps, true);
			        GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(p);
			        break;

			    case RewardType.Gems:
			        PlayerStateManager.AddGems(q, false, true);
			        GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(p);
			        break;

			    case RewardType.Jars:
			        // Jar counts go through ToInt because these add methods take an integer, while
			        // the other rewards pass the quantity as is.
			        PlayerStateManager.AddJar(q.ToInt(), ps);
			        GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(p);
			        break;

			    case RewardType.GoldJar:
			        PlayerStateManager.AddGoldJar(q.ToInt(), ps);
			        GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(p);
			        break;

			    case RewardType.Credit:
			        PlayerStateManager.AddMetacurrency(q);
			        GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldBar(p);
			        break;

			    case RewardType.WoodCrate:
			        crateSetting = GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Wood);
			        break;

			    case RewardType.BronzeCrate:
			        crateSetting = GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Bronze);
			        break;

			    case RewardType.SilverCrate:
			        crateSetting = GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Silver);
			        break;

			    case RewardType.GoldCrate:
			        crateSetting = GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Gold);
			        break;
			}

			// Crate rewards get no flying animation and open the crate popup instead; if
			// FindByType gives back null, nothing opens, but the gift is still marked claimed
			// below.
			if (crateSetting != null)
			{
				GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(crateSetting, true, null, PlayerStateManager.State);
			}

			// Claiming and hiding the row run for every reward type, including one the switch
			// above does not match, which grants nothing.
			PlayerStateManager.FriendsState.GiftClaimed(Gift);
			gameObject.SetActiveOptimized(false);

			// ParentPopup may be unset, so the inbox layout is only refreshed when a parent
			// exists.
			if (ParentPopup != null)
			{
				ParentPopup.RefreshInboxLayout();
			}

			state.SafeDispose();
		}

		[Inject]
		public void Construct(GameSettingsManager gameSettingsManager, GameScene gameScene)
		{
			GameSettingsManager = gameSettingsManager;
			GameScene = gameScene;
		}
	}
}
