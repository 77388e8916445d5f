/*
 * Tracks which destination event or boulder the player is visiting and drives travel between those
 * locations and the main farm. A travel request fades the active game scene to black when there is
 * one, kills all running tweens and asks StageManager to load the travel scene. Only in that load
 * callback are VisitingEventID and VisitingBoulderID updated. The visiting settings, skin bundle
 * and skin are looked up on demand from those two IDs against GameSettingsManager data. The bundle
 * and external asset helpers are created lazily on first access, and bundle downloads start once
 * game state has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Localization;
using MelleVel.Location.Popups;
using MelleVel.Location.Popups.SelectLocationElements;
using MelleVel.Location.Setting;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using MelleVel.State.Elements;
using Random = UnityEngine.Random;

namespace MelleVel.Location
{
	public class LocationManager : BasePersistingSubManager
	{
		protected LocationBundlesManager	mLocationBundlesManager;
		protected LocationExternalAssets	mExternalAssets;

		protected DestinationEventManager DestinationEventManager;
		protected StageManager				StageManager;
		protected TimeManager				TimeManager;
		protected GameSettingsManager		GameSettingsManager;
		protected PlayerStateManager		PlayerStateManager;
		protected AnalyticsManager			AnalyticsManager;
		protected DependencyManager			DependencyManager;
		protected DiContainer				DiContainer;

		[Inject]
		public void Construct( DestinationEventManager DestinationEventManager, StageManager stageManager, TimeManager timeManager, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, DependencyManager dependencyManager, DiContainer diContainer)
		{
			this.DestinationEventManager = DestinationEventManager;
			StageManager					= stageManager;
			TimeManager						= timeManager;
			GameSettingsManager				= gameSettingsManager;
			PlayerStateManager				= playerStateManager;
			AnalyticsManager				= analyticsManager;
			DependencyManager				= dependencyManager;
			DiContainer						= diContainer;
		}

		public override int EventExecutionOrder
		{
			get { return 10; }
		}

		#region Public Properties

		public LocationBundlesManager LocationBundlesManager
		{
			get
			{
				// Created through DependencyManager on first access; later reads reuse the same
				// instance.
				if (mLocationBundlesManager == null)
				{
					mLocationBundlesManager = DependencyManager.Create<LocationBundlesManager>();
				}
				return mLocationBundlesManager;
			}
		}
		
		public LocationExternalAssets ExternalAssets
		{
			get
			{
				if (mExternalAssets == null)
				{
					// Added as a component on this manager's own GameObject on first access, with
					// injection through the DI container.
					mExternalAssets = DiContainer.InstantiateComponent<LocationExternalAssets>(gameObject);
				}
				return mExternalAssets;
			}
		}
		
		/// <summary>
		/// The travel code sets at most one of these two IDs: finishing a travel clears the other
		/// one, and returning to the main farm clears both.
		/// </summary>
		public string VisitingEventID { get; protected set; }
		public string VisitingBoulderID { get; protected set; }

		public bool IsVisiting
		{
			get { return IsVisitingEvent || IsVisitingBoulder; }
		}

		public bool IsVisitingEvent
		{
			get { return !string.IsNullOrEmpty(VisitingEventID); }
		}

		public bool IsVisitingBoulder
		{
			get { return !string.IsNullOrEmpty(VisitingBoulderID); }
		}

		public DestinationEventSetting VisitingEventSetting
		{
			get
			{
				if (IsVisitingEvent)
				{
					// Linear search over the configured events; returns null when no event has a
					// matching ID.
					DestinationEventSetting Setting =
						GameSettingsManager.Setting.DestinationEvents.Where(x => x.EventID == VisitingEventID)
							.FirstOrDefault();
					if (Setting != null)
					{
						return Setting;
					}
				}

				return null;
			}
		}

		public BoulderSetting VisitingBoulderSetting
		{
			get
			{
				if (IsVisitingBoulder)
				{
					BoulderSetting Setting = GameSettingsManager.Setting.BoulderSettings.Where(x => x.BoulderID == VisitingBoulderID).FirstOrDefault();
					if (Setting != null)
					{
						return Setting;
					}
				}

				return null;
			}
		}
		
		public ILocationBundle VisitingSkinBundle
		{
			get
			{
				// The event is checked first, then the boulder.
				if (IsVisitingEvent)
				{
					return VisitingEventSetting.SkinBundle;
				}
				if (IsVisitingBoulder)
				{
					return VisitingBoulderSetting.SkinBundle;
				}
				return null;
			}
		}

		public GameSkin VisitingSkin
		{
			get
			{
				if (IsVisitingEvent)
				{
					return VisitingEventSetting.SkinBundle.Skin.Value;
				}
				if (IsVisitingBoulder)
				{
					return VisitingBoulderSetting.SkinBundle.Skin.Value;
				}
				return null;
			}
		}

		public bool AreLocationUnlocked
		{
			get
			{
				// The unlock is latched: once true is stored in player state, it is never
				// recomputed. Example: with type Plot and a threshold of 5, six plots in use
				// stores true. With any other type, the season is compared against the same
				// threshold.
				if (!PlayerStateManager.State.LocationsUnlocked)
				{
					if (GameSettingsManager.Setting.Defaults.LocationButtonEnabledType == LocationUnlockTypes.Plot)
					{
						PlayerStateManager.State.LocationsUnlocked = PlayerStateManager.State.PlotsInUseCount >= GameSettingsManager.Setting.Defaults.LocationButtonEnabledOnValue;
					}
					else
					{
						PlayerStateManager.State.LocationsUnlocked = PlayerStateManager.State.Season >= GameSettingsManager.Setting.Defaults.LocationButtonEnabledOnValue;
					}
				}
				return PlayerStateManager.State.LocationsUnlocked;
			}
		}
		
		#endregion

		public void OnEnable()
		{
		}
		
		public override void OnGameStateLoaded()
		{
			// Broken destination states are cleaned before the bundle downloads start.
			PlayerStateManager.State.DestinationState.CleanUpBrokenStates();
			LocationBundlesManager.DownloadAssetBundles();
		}
		
		public void OnIsConnectToInternetChanged(bool Status)
		{
			// Losing the connection while at an event sends the player back to the main farm;
			// boulder visits are left alone.
			if (!Status && IsVisitingEvent)
			{
				TravelTo();
			}
		}

		public void FinsihedEvent(DestinationEventSetting EventSetting)
		{
			if (EventSetting.EventState != null)
			{
				// Analytics is reported before the state is cleared, so it still receives the
				// event's state. An event with no state does nothing.
				AnalyticsManager.OnCollectDestinationEvent(EventSetting, EventSetting.EventState);
				
				PlayerStateManager.State.DestinationState.ClearEventState(EventSetting);
			}
		}

		public void TravelTo()
		{
			TravelToMainFarm(null);
		}

		public void TravelToMainFarm( Action CallBack)
		{
			StartCoroutine( TravelToMainFarmRoutine( CallBack));
		}
		
		protected IEnumerator TravelToMainFarmRoutine( Action CallBack)
		{
			// Waits for the end of the current frame before starting the fade.
			yield return new WaitForEndOfFrame();
			FadeBlackComponent.FadeInGameScene = true;
			if (GameScene != null)
			{
				// Scene loading waits until the fade to black completes; with no active game scene
				// it goes ahead immediately.
				GameScene.ControllerSettings.FadeBlackComponent.Show(() =>
				{
					TravelToMainFarmRoutineCallBack(CallBack);
				});
			}
			else
			{
				TravelToMainFarmRoutineCallBack(CallBack);
			}
		}
		
		
		protected void TravelToMainFarmRoutineCallBack( Action CallBack)
		{
			// Stops every running tween before the scene is replaced.
			DOTween.KillAll();
			
			StageManager.LoadTravelScene(() =>
			{
				// The visiting IDs are cleared only after the travel scene has loaded, and then
				// the caller's callback runs.
				ForceLocationToMainFarm(CallBack);
			});
		}

		public void ForceLocationToMainFarm( Action CallBack = null)
		{
			VisitingBoulderID = null;
			VisitingEventID = null;

			if (CallBack != null)
			{
				CallBack();
			}
		}

		public void TravelTo(DestinationEventSetting EventSetting)
		{
			// Joining happens only on the first visit, which creates an event state and reports it
			// to analytics. Later visits go straight to travel.
			if ( !EventSetting.HasPlayerJoinedEvent)
			{
				DestinationEventState EventState = PlayerStateManager.State.DestinationState.CreateEventState( EventSetting);
				
				AnalyticsManager.OnJoinedDestinationEvent(EventSetting, EventState);
			}
			
			TravelToEventRoutine( EventSetting);
		}

		public void TravelToEventRoutine(IVisitableSetting LocationSetting)
		{
			FadeBlackComponent.FadeInGameScene = true;
			if (GameScene != null)
			{
				// The setting is passed through the fade and the scene load so that
				// TravelToEventLoaded receives it.
				GameScene.ControllerSettings.FadeBlackComponent.Show(TravelToEventRoutineCallBack, LocationSetting);
			}
			else
			{
				TravelToEventRoutineCallBack(LocationSetting);
			}
		}

		protected void TravelToEventRoutineCallBack(IVisitableSetting LocationSetting)
		{
			DOTween.KillAll();
			
			StageManager.LoadTravelScene(TravelToEventLoaded, LocationSetting);
		}

		protected void TravelToEventLoaded(IVisitableSetting LocationSetting)
		{
			// A setting of any other type leaves both visiting IDs unchanged.
			if (LocationSetting is DestinationEventSetting)
			{
				VisitingBoulderID = null;
				VisitingEventID = LocationSetting.ID;
			}
			else if (LocationSetting is BoulderSetting)
			{
				VisitingBoulderID = LocationSetting.ID;
				VisitingEventID = null;
			}
		}
		
		protected GameScene GameScene
		{
			get
			{
				// Null when the active scene is not a GameScene, which makes the travel paths skip
				// the fade.
				if (StageManager.ActiveScene is GameScene)
				{
					return StageManager.ActiveScene as GameScene;
				}
				
				return null;
			}
		}
	}
}
