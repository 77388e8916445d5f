/*
 * Drives the boot screen. On enable it fills the build, player ID and version labels and records
 * the boot start time. One frame later it queues the loaders and runs them one after another. Each
 * loader is added as a component on the scene's GameObject and carries a weight. Progress
 * callbacks turn a loader's own 0–1 progress into a share of the total weight, and completion
 * callbacks add that weight and start the next loader, while Update eases the bar toward that
 * target. Loaders call back into the scene to show the force update, admin restore and internet
 * connection popups.
 */
using System.Collections.Generic;
using MelleVel.Build;
using MelleVel.GameTime;
using MelleVel.Localization;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using MelleVel.Scenes;
using MelleVel.Scenes.Attributes;
using MelleVel.Scenes.Base;
using MelleVel.Scenes.Bootup.Loaders;
using TMPro;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Bootup.Loaders.Base;
using MelleVel.Scenes.Bootup.Popups;
using MelleVel.Settings;
using MelleVel.Server;

namespace MelleVel.Scenes.Bootup {
	[Scene("Bootup")]
	public class BootupScene : BaseScene {

		/// <summary>
		/// Prevent Local Data from getting saved to Server before the Server Data Load is done
		/// </summary>
		public override bool AllowDataSaveOnPaused { get { return false; } }

		public Text PlayerIDText;
		public Text BuildIDText;
		public TextMeshProUGUI[] VersionText;
		public Image ProgressBar;
		/// <summary>
		/// Target fill for the bar. It only rises, and Update moves the visible fill toward it.
		/// </summary>
		protected float ProgressBarProgress = 0f;

		/// <summary>
		/// These are static so they outlive this scene; DidTimeSyncOnBoot is set by GameSceneLoader
		/// just before the game scene loads.
		/// </summary>
		public static long TimeWhenBootStarted;
		public static bool DidTimeSyncOnBoot;
		#region ForceUpdate

		public GameObject ForceUpdatePopupContainer;
		public TextMeshProUGUI UpdateMessage;

		#endregion

		#region AdminRestore
		public AdminRestoreProgressPopup AdminRestoreProgressPopup;
		#endregion

		#region InternetConnection
		public InternetConnectionPopup InternetConnectionPopup;
		/// <summary>
		/// Retry action run by the internet popup. Each call to ShowInternetConnectionRequired
		/// replaces the previous one.
		/// </summary>
		public System.Action InternetPopupCloseCallBack;
		#endregion

		[Inject]
		public void Construct(DiContainer diContainer, LocalizationManager localizationManager) {
			DiContainer = diContainer;
			LocalizationManager = localizationManager;
		}

		protected DiContainer DiContainer;
		protected LocalizationManager LocalizationManager;

		public List<BaseLoader> Loaders = new List<BaseLoader>();

		/// <summary>
		/// Sum of the weights of every added loader, used as the denominator for the bar. With
		/// remote bundles the four loaders give 0.25 + 0.125 + 0.125 + 0 = 0.5.
		/// </summary>
		public float MaxWeight { get; private set; }
		public float CompletedWeight { get; private set; }
		public int CompletedLoaders { get; private set; }

		public override void OnEnable() {
			if (this.BuildIDText != null && BuildConfigurationManager.BuildConfiguration != null) {
				// Shows the build ID only when BuildConfiguration is available.
				this.BuildIDText.text = BuildConfigurationManager.BuildConfiguration.BuildID;
			}

			//Only check if new build available when Build Configuration are available
			if (BuildConfigurationManager.BuildConfiguration != null) {
				this.CheckForUpdated();
			}

			if (this.PlayerIDText != null) {
				// Only a cached ID is shown; an empty cache leaves the label as authored.
				var PlayerID = PlayerStateManager.StateMeta.CachedPlayerID;
				if (!string.IsNullOrEmpty(PlayerID)) {
					this.PlayerIDText.text = PlayerID;
				}
			}

			//Set Boot Up Time
			TimeWhenBootStarted = TimeManager.Time;

			base.OnEnable();

			if (this.VersionText != null) {
				for (int i = 0; i < this.VersionText.Length; i++) {
					if (this.VersionText[i] != null) {
						this.VersionText[i].SetLocalText("ver " + Application.version);
					}
				}
			}

			StartCoroutine(OnEnableAsync());
		}

		protected IEnumerator OnEnableAsync() {
			// Loaders are added and started at the end of the frame after enabling, not inside
			// OnEnable itself.
			yield return new WaitForEndOfFrame();

			this.ProgressBarProgress = 0f;

			// The order of these calls is the run order. RemoteAssetsLoader joins only when
			// external asset bundles are in use, and without it MaxWeight is 0.25 instead of 0.5.
			if (RemoteAssetsManager.UsingExternalAssetBundles) {
				this.AddLoader<RemoteAssetsLoader>();
			}
			this.AddLoader<GameDataLoader>();
			this.AddLoader<ServerLoader>();
			this.AddLoader<GameSceneLoader>();

			StartLoader();
		}

		public void AddLoader<TLoader>() where TLoader: BaseLoader {
			// Creating through the container runs the loader's injected Construct methods, and the
			// component lives on this scene's GameObject.
			var Loader = DiContainer.InstantiateComponent<TLoader>(this.gameObject);
			this.MaxWeight += Loader.Weight;
			this.Loaders.Add(Loader);
		}


		protected void StartLoader() {
			// CompletedLoaders doubles as the index of the next loader to run, so loaders run
			// strictly one at a time in list order.
			if (this.Loaders != null && this.Loaders.Count > 0 && this.Loaders.Count > this.CompletedLoaders) {
				this.Loaders[this.CompletedLoaders].StartLoader(LoaderProgressCallBack, LoaderCompleteCallBack);
			}
		}

		protected void LoaderProgressCallBack(BaseLoader Loader, float Progress) {
			// Example with MaxWeight 0.5 and 0.25 already completed: a loader of weight 0.125 at
			// progress 0.5 gives 0.3125, which is 0.625 of the bar.
			var Completed = this.CompletedWeight + Progress * Loader.Weight;
			var ProgressValue = Completed / this.MaxWeight;
			// Max keeps the bar from moving back when a loader reports a lower value, such as
			// after a retry.
			this.ProgressBarProgress = Mathf.Max(ProgressValue, this.ProgressBarProgress);
			// Instant loaders set the fill directly; for all others, Update eases the fill in.
			if (Loader.InstantProgress) {
				this.ProgressBar.fillAmount = this.ProgressBarProgress;
			}
		}

		protected void LoaderCompleteCallBack(BaseLoader Loader) {
			this.CompletedWeight += Loader.Weight;
			this.CompletedLoaders += 1;
			// When the last loader finishes, nothing more is started here; the game scene load
			// itself happens inside GameSceneLoader.
			if (this.Loaders != null && this.Loaders.Count > 0 && this.CompletedLoaders < this.Loaders.Count) {
				StartLoader();
			}
		}

		/// <summary>
		/// Show Force Update Message
		/// </summary>
		/// <param name="minVersion"></param>
		public void ShowForceUpdatePopup(string minVersion) {
			if (this.UpdateMessage != null) {
				// The localized message holds a {minVersion} placeholder, which is replaced with
				// the given minimum version.
				var text = LocalizationManager.Resolve("[#Popups.UpdateGame.Message]");
				text = text.Replace("{minVersion}", minVersion);
				this.UpdateMessage.SetLocalText(text);
			}
			this.ForceUpdatePopupContainer.gameObject.SetActive(true);
		}

		public void ShowInternetConnectionRequired(System.Action CallBack) {
			InternetPopupCloseCallBack = CallBack;
			InternetConnectionPopup.Show();
		}

		public void GotoUpdateURL() {
			// Opens whatever URL the game settings defaults hold as RateGameAndroidUrl.
			var url = GameSettingsManager.Setting.Defaults.RateGameAndroidUrl;
			GameSettingsManager.OpenURL(url);
		}

		public void Update() {
			var CurrentProgress = ProgressBar.fillAmount;
			var TargetProgress = ProgressBarProgress;
			// Each frame the fill moves 10% of the remaining distance: 0.2 toward 0.6 becomes
			// 0.24, then 0.276, closing in without overshooting.
			this.ProgressBar.fillAmount = Mathf.Lerp(CurrentProgress, TargetProgress, 0.1f);
		}

		#region Remote Validation
		public void CheckForUpdated() {
		}
		#endregion
	}
}
