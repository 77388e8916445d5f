/*
 * Creates hidden instances of the current skin's drone prefabs and, when no drone is active, picks
 * one eligible drone setting to show. A setting is eligible when enough plots are in use, its
 * Facebook condition matches, and it reports itself triggered. When several settings qualify, a
 * chance stack weighted by each setting's ShowChanceSetting picks one. The class also grants
 * rewards by type, either adding currency with a flying animation or opening a crate popup, and it
 * pairs drone start and finish sounds. Construct must run before OnEnable, because initialization
 * reads the injected GameScene, DiContainer and settings managers.
 */
using UnityEngine;
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Sound;
using System.Linq;
using Fabric;
using ModestTree;
using Zenject;
using MelleVel.State;
using Zenject;
using MelleVel.Settings.Elements;
using MelleVel.Facebook;
using MelleVel.Extensions;
using MelleVel.Settings;
using MelleVel.Settings.Helper;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Scenes.Game.Elements.Doopers;

namespace MelleVel.Scenes.Game.Controllers
{
	public class DoopersController : MonoBehaviour
	{
		public DoopersTrigger DoopersTrigger;

		protected List<Drone> mDrones;

		/// <summary>
		/// Builds the instances on first read, so SelectDrone works even when called before
		/// OnEnable.
		/// </summary>
		public List<Drone> Drones
		{
			get
			{
				if (mDrones == null)
				{
					InitializeDrones();
				}
				return mDrones;
			}
		}

		/// <summary>
		/// Reused across Refresh calls and cleared before each pick, so only the current candidates
		/// are weighed.
		/// </summary>
		protected ChanceStackRequest<DroneSetting> mDroneChanceContainer;

		protected ChanceStackRequest<DroneSetting> DroneChanceContainer
		{
			get
			{
				if (mDroneChanceContainer == null)
				{
					mDroneChanceContainer = new ChanceStackRequest<DroneSetting>();
				}
				return mDroneChanceContainer;
			}
		}

		/// <summary>
		/// Refresh only chooses a new drone while this is null, and ShowDrone refuses to show again
		/// the drone already held here.
		/// </summary>
		public Drone ActiveDrone
		{
			get;
			set;
		}

		public bool IsInitialized
		{
			get;
			protected set;
		}

		/// <summary>
		/// The null guard makes repeated calls harmless, which matters because both OnEnable and
		/// the Drones getter call this. Instances are created through the DI container under this
		/// transform so their injections resolve, and they start inactive. Each default drone
		/// setting then has its trigger time cleared and its elapsed time reset to 0, so its timing
		/// starts fresh.
		/// </summary>
		protected void InitializeDrones()
		{
			if (mDrones != null)
			{
				return;
			}
			mDrones = new List<Drone>();

			//instantiate all drones
			GameScene.ControllerSettings.GameSkinManager.CurrentSkin.AllDrones.ForEach((Drone Prefab) =>
			{
				var result = DiContainer.InstantiatePrefabForComponent<Drone>(Prefab, transform);
				result.gameObject.SetActiveOptimized(false);
				mDrones.Add(result);
			});

			CurrentLocationSetting.DroneSettings.Where(x => x.IsDefault).ForEach((DroneSetting) =>
			{
				DroneSetting.DroneState.TriggerTime = null;
				DroneSetting.DroneState.TimePassed = 0f;
			});

			// DoopersTrigger.OnEnable skips starting its timers while this is false.
			IsInitialized = true;
		}

		public void OnEnable()
		{
			InitializeDrones();
			// The trigger is activated only after initialization, so its OnEnable sees
			// IsInitialized as true.
			DoopersTrigger.SetActiveOptimized(true);
		}

		/// <summary>
		/// Example: of three settings, if two pass both filters and none is active, the chance
		/// stack picks between them. If exactly one passes, it is shown directly. If none pass,
		/// nothing happens.
		/// </summary>
		public void Refresh()
		{
			//filter only drones that are available for play
			List<DroneSetting> AvailableDroneSettings = CurrentLocationSetting.DroneSettings
				.Where(x => IsDroneAvailable(x))
				.Where(x => x.IsTriggered())
				.ToList();

			//if no current drone is selected yet, select one
			if (ActiveDrone == null)
			{
				DroneSetting Drone = null;

				//more than 1 drone: pick one by show chance setting
				if (AvailableDroneSettings.Count > 1)
				{
					DroneChanceContainer.Clear();
					DroneChanceContainer.AddRange(AvailableDroneSettings.Select(x => x.ShowChanceSetting));
					Drone = DroneChanceContainer.GetChanceItemByStack().Item;
				}
				//only 1 drone is available
				else if (AvailableDroneSettings.Count == 1)
				{
					Drone = AvailableDroneSettings.FirstOrDefault();
				}

				if (Drone != null)
				{
					ShowDrone(Drone);
				}
			}
		}

		/// <summary>
		/// Example: with AfterPlot 3 and 2 plots in use, the drone is unavailable. A
		/// Facebook-dependent setting with FacebookRequired false is only available while the
		/// player is not connected.
		/// </summary>
		protected bool IsDroneAvailable(DroneSetting DroneSetting)
		{
			var IsFirstGoldBarHud = PlayerStateManager.State.GoldBarHudUnlocked.Value;
			var PlotsInUse = CurrentLocationState.PlotsInUse.Value;
			var IsFacebookConnected = FacebookManager.HasConnected.Value;

			var IsAvailable = true;

			//dependent on opened plots
			if (DroneSetting.AfterPlot > PlotsInUse)
			{
				IsAvailable = false;
			}

			//dependent on facebook status
			if (DroneSetting.FacebookDependent && DroneSetting.FacebookRequired != IsFacebookConnected)
			{
				IsAvailable = false;
			}

			return IsAvailable;
		}

		/// <summary>
		/// Matches DroneIDTransformed against the given ID and returns null when no instance
		/// matches.
		/// </summary>
		public Drone SelectDrone(string DroneID)
		{
			return Drones
				.Where(x => x.DroneIDTransformed == DroneID)
				.FirstOrDefault();
		}

		/// <summary>
		/// A non-default active drone is stopped only in the default location. The first IsDefault
		/// setting is then shown, and the result is false if no such setting exists or its drone is
		/// already active.
		/// </summary>
		public bool ShowDefaultDrone()
		{
			//stop previously active drone if needed
			if (ActiveDrone != null && CurrentLocationState.IsDefault)
			{
				if (ActiveDrone.DroneID != Drone.DefaultDroneID)
				{
					ActiveDrone.Stop();
				}
			}

			var DefaultDrone = CurrentLocationSetting.DroneSettings.Where(x => x.IsDefault).FirstOrDefault();

			var Result = ShowDrone(DefaultDrone);
			return Result;
		}

		/// <summary>
		/// Returns true only when an instance matches the setting's ID and is not the active one.
		/// It does not assign ActiveDrone itself.
		/// </summary>
		public bool ShowDrone(DroneSetting DroneSetting)
		{
			if (DroneSetting == null)
			{
				return false;
			}

			var target = SelectDrone(DroneSetting.ID);
			if (target != null && ActiveDrone != target)
			{
				target.Show(DroneSetting, DroneSetting.DroneState);
				return true;
			}
			return false;
		}

		public void PlayDroneSound()
		{
			if (!IsDroneSoundPlaying)
			{
				SoundManager.TriggerEvent("OnDroneStarted", EventAction.PlaySound);
				IsDroneSoundPlaying = true;
			}
		}

		public void StopDroneSound()
		{
			if (IsDroneSoundPlaying)
			{
				SoundManager.TriggerEvent("OnDroneFinished", EventAction.PlaySound);
				IsDroneSoundPlaying = false;
			}
		}

		/// <summary>
		/// Keeps start and finish events paired, so repeated Play or Stop calls trigger each sound
		/// only once.
		/// </summary>
		protected bool IsDroneSoundPlaying = false;

		#region Injections

		protected GameSettingsManager GameSettingsManager;
		protected PlayerStateManager PlayerStateManager;
		protected FacebookManager FacebookManager;
		protected SoundManager SoundManager;
		protected DiContainer DiContainer;
		protected GameScene GameScene;

		/// <summary>
		/// Both properties are read on every access, so a change of current location is picked up
		/// without any cache.
		/// </summary>
		protected GrowLocationState CurrentLocationState { get { return PlayerStateManager.CurrentLocationState; } }
		protected LocationGameSettings CurrentLocationSetting { get { return GameSettingsManager.CurrentLocationSettings; } }

		[Inject]
		public void Construct(
			GameSettingsManager gameSettingsManager,
			PlayerStateManager playerStateManager,
			FacebookManager facebookManager,
			SoundManager soundManager,
			DiContainer diContainer,
			GameScene gameScene
		)
		{
			GameSettingsManager = gameSettingsManager;
			PlayerStateManager = playerStateManager;
			FacebookManager = facebookManager;
			SoundManager = soundManager;
			DiContainer = diContainer;
			GameScene = gameScene;
		}
		#endregion

		/// <summary>
		/// Currency rewards are added to player state and animated from AnimateStartPosition. Jar
		/// amounts are converted to integers. Crate rewards ignore RewardValue and open the crate
		/// popup with the crate setting of the matching skin type, passing the force and override
		/// flags through. Reward types not listed do nothing.
		/// </summary>
		public void GiveReward(Vector3 AnimateStartPosition, RewardType RewardType, Currency RewardValue, bool ForceShowCratePopup = false, bool? OverrideHidePreviousPopupCratePopup = null)
		{
			var CrateSettingCollection = GameSettingsManager.Setting.Crates;

			var FlyCoinParameters = new DooperParameters()
			{
				StartPosition = AnimateStartPosition,
				ShowBefore = true
			};

			// The rounding is done before the switch, so every currency grant and animation uses
			// the rounded amount.
			RewardValue = RewardValue.Round(200);

			switch (RewardType)
			{
				case RewardType.Coins:
					PlayerStateManager.AddMoney(RewardValue, CurrentLocationState);
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(FlyCoinParameters);
					break;

				case RewardType.Cash:
					PlayerStateManager.AddSeeds(RewardValue, CurrentLocationState, false);
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(FlyCoinParameters);
					break;

				case RewardType.Gems:
					PlayerStateManager.AddGems(RewardValue, false, false);
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(FlyCoinParameters);
					break;

				case RewardType.Jars:
					PlayerStateManager.AddJar(RewardValue.ToInt(), CurrentLocationState);
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(FlyCoinParameters);
					break;

				case RewardType.GoldJar:
					PlayerStateManager.AddGoldJar(RewardValue.ToInt(), CurrentLocationState);
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(FlyCoinParameters);
					break;

				case RewardType.Credit:
					PlayerStateManager.AddMetacurrency(RewardValue);
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldBar(FlyCoinParameters);
					break;

				case RewardType.WoodCrate:
					GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateSettingCollection.FindByType(CrateSkinType.Wood), ForceShowCratePopup, OverrideHidePreviousPopupCratePopup);
					break;

				case RewardType.BronzeCrate:
					GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateSettingCollection.FindByType(CrateSkinType.Bronze), ForceShowCratePopup, OverrideHidePreviousPopupCratePopup);
					break;

				case RewardType.SilverCrate:
					GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateSettingCollection.FindByType(CrateSkinType.Silver), ForceShowCratePopup, OverrideHidePreviousPopupCratePopup);
					break;

				case RewardType.GoldCrate:
					GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateSettingCollection.FindByType(CrateSkinType.Gold), ForceShowCratePopup, OverrideHidePreviousPopupCratePopup);
					break;
			}
		}
	}
}
