/*
 * Holds the game's settings and localization config and loads it in layers. It tries the last
 * downloaded JSON kept in PlayerPrefs, then the JSON bundled in Resources, then a fresh download
 * that replaces both and is written back to the cache. Reading Setting loads the fallback on first
 * access. Each later load clears the per-location defaults, raises the settings-loaded event and
 * pushes the new settings into SettingsReactive. Location defaults are built by applying string
 * overrides, through reflection, to a copy of the global defaults. The class also composes a
 * support mailto link.
 */
namespace MelleVel.Settings
{
	using MelleVel.Build;
	using MelleVel.Dependency;
	using MelleVel.Extensions;
	using MelleVel.ItemDecoration;
	using MelleVel.Localization;
	using MelleVel.Persisting;
	using MelleVel.Persisting.Base;
	using MelleVel.RemoteAssets;
	using MelleVel.Scenes;
	using MelleVel.Server;
	using MelleVel.Settings.Elements;
	using MelleVel.State;
	using MelleVel.Utils;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UniRx;
	using UnityEngine;
	using Zenject;

	public class GameSettingsManager : BasePersistingSubManager
	{
		public const string DefaultLocationID = "Default";

		public override int EventExecutionOrder => 1;

		protected Version mVersion;
		public Version CurrentVersion
		{
			get
			{
				// Parsed from Application.version on the first read and kept; later reads reuse
				// the same object.
				if (mVersion == null)
				{
					mVersion = Application.version.TryParseVersion();
				}
				return mVersion;
			}
		}

		public static GameSettingsManager Instance { get; private set; }
		public void Awake()
		{
			// Each Awake overwrites Instance, so with several instances the last one to wake is
			// the one returned.
			Instance = this;
		}

		#region Settings
		protected ReactiveProperty<GameSettings> mSettingsReactive;
		public ReactiveProperty<GameSettings> SettingsReactive
		{
			get
			{
				if (mSettingsReactive == null)
				{
					mSettingsReactive = new ReactiveProperty<GameSettings>(Setting);
				}

				return mSettingsReactive;
			}
		}


		public GameSettings Setting
		{
			get
			{
				return Config.Settings;
			}
		}

		public ServerCombinedData Config
		{
			get
			{
				if (mConfig == null)
				{
					// First access falls back to the cached or bundled config, with its languages,
					// and raises the loaded event, so reading Setting early can trigger
					// GameSettingsLoaded.
					mConfig = DefaultConfig;
					LocalizationManager.LoadLanguages(mConfig.Languages);
					OnConfigLoaded();
				}
				return mConfig;
			}
		}
		protected string DefaultConfigJson { get; set; }
		public ServerCombinedData DefaultConfig
		{
			get
			{
				// The cached download is tried first; ForceLoadLocal makes CacheConfigJson null,
				// which skips this branch.
				if (mDefaultConfig == null && !string.IsNullOrEmpty(CacheConfigJson))
				{
					try
					{
						mDefaultConfig = DependencyManager.Deserialize<ServerCombinedData>(CacheConfigJson);
						// DefaultConfigJson records which text built the defaults, so
						// DownloadConfig can offer that same text as its fallback.
						DefaultConfigJson = CacheConfigJson;
					}
					catch
					{
						// Unparseable cache is dropped along with its last-modified stamp, so the
						// next DownloadConfig doesn't send a stamp for JSON that no longer exists.
						ClearCachedConfigJson();
					}
				}
				//If the Cached config Fails to Load, we will load the local config.
				if (mDefaultConfig == null)
				{
					mDefaultConfig = DependencyManager.Deserialize<ServerCombinedData>(BuildConfigJson);
					DefaultConfigJson = BuildConfigJson;
				}
				return mDefaultConfig;
			}
		}
		/// <summary>
		/// True once DefaultConfig has been built or LoadConfig has run. Any read of Setting or
		/// Config builds it, so this turns true even when only the bundled config is in use.
		/// </summary>
		public bool IsConfigLoaded => mDefaultConfig != null;

		public void LoadConfig(ServerCombinedData pConfig)
		{
			// A null config is ignored and the current one stays. Setting both fields stops the
			// Config getter from falling back again.
			if (pConfig != null)
			{
				mDefaultConfig = pConfig;
				mConfig = pConfig;
				OnConfigLoaded();
			}
		}
		protected void OnConfigLoaded()
		{
			// Cached per-location defaults were built from the previous settings and must be
			// dropped before listeners read them, or overrides would keep the old values.
			mLocationDefaults.Clear();
			GameEventManager.Trigger_GameSettingsLoaded();
			SettingsReactive.Value = Setting;
		}
		#endregion Settings
		#region LocationSetting
		public DefaultSettings DefaultLocationDefaults
		{
			get
			{
				return Setting.Defaults;
			}
		}
		/// <summary>
		/// Throws KeyNotFoundException when the settings have no entry under DefaultLocationID.
		/// </summary>
		public LocationGameSettings DefaultLocationSettings
		{
			get
			{
				//We're suppose to always have a Default Location
				return Setting.LocationSettings[DefaultLocationID];
			}
		}
		public LocationGameSettings CurrentLocationSettings
		{
			get
			{
				string CurrentLocationID = PlayerStateManager.CurrentLocationID;
				// An unknown location ID falls back to the Default location's settings instead of
				// throwing.
				return Setting.LocationSettings.ContainsKey(CurrentLocationID) ? Setting.LocationSettings[CurrentLocationID] : DefaultLocationSettings;
			}
		}

		public DefaultSettings CurrentLocationDefaults
		{
			get
			{
				string CurrentLocationID = PlayerStateManager.CurrentLocationID;
				return GetLocationDefaults(CurrentLocationID);
			}
		}

		/// <summary>
		/// Holds per-location defaults with overrides applied, keyed by location ID. Only built
		/// copies are stored, and OnConfigLoaded empties it.
		/// </summary>
		protected Dictionary<string, DefaultSettings> mLocationDefaults = new Dictionary<string, DefaultSettings>();
		/// <summary>
		/// Resolves defaults for a location. It returns the cached result if there is one. It
		/// returns the shared Setting.Defaults when the location is unknown or has no overrides.
		/// Otherwise it builds a copy with each override written to the public property named by
		/// its Key. The shared instance is returned as is, so changing it changes the global
		/// defaults. Example: an override whose Key names an int property and whose Value is "5"
		/// sets that property to 5 on the copy only.
		/// </summary>
		public DefaultSettings GetLocationDefaults(string LocationID)
		{
			if (mLocationDefaults == null)
			{
				mLocationDefaults = new Dictionary<string, DefaultSettings>();
			}


			if (mLocationDefaults.ContainsKey(LocationID))
			{
				return mLocationDefaults[LocationID];

			}


			if (!Setting.LocationSettings.ContainsKey(LocationID))
			{
				return Setting.Defaults;
			}

			//If there are no overrides, just return defaults.
			if (!Setting.LocationSettings[LocationID].DefaultsOverrides.Any())
			{
				return Setting.Defaults;
			}


			List<LocationDefaultOverride> DefaultOverrideList = Setting.LocationSettings[LocationID].DefaultsOverrides;
			// Overrides go onto a copy so that Setting.Defaults and other locations keep the
			// global values.
			DefaultSettings OverwrittenDefaultSettings = Setting.Defaults.Copy();
			Type defaultSettingsType = typeof(DefaultSettings);
			foreach (LocationDefaultOverride DefaultOverride in DefaultOverrideList)
			{
				var prop = defaultSettingsType.GetProperty(DefaultOverride.Key,
					System.Reflection.BindingFlags.Public
					| System.Reflection.BindingFlags.Instance
					| System.Reflection.BindingFlags.Static);

				if (prop != null)
				{
					Type propertyType = prop.PropertyType;
					// A value that can't be converted is logged and skipped; the remaining
					// overrides are still applied.
					try
					{
						prop.SetValue(OverwrittenDefaultSettings, DefaultOverride.GetValue(propertyType));
					}
					catch (Exception e)
					{
						string message = DefaultOverride.Key + " " + e.Message;
						Debug.LogWarning(message);
					}
				}
				else
				{
					// Keys are matched by exact public property name; a key with no matching
					// property is only logged.
					string message = DefaultOverride.Key + " Doesn't Exists in DefaultSetting";
					Debug.LogWarning(message);
				}
			}

			// The result is cached even if some overrides failed, so their warnings appear once
			// per location until the next config load.
			mLocationDefaults[LocationID] = OverwrittenDefaultSettings;
			return OverwrittenDefaultSettings;

		}

		public LocationGameSettings GetLocationSetting(string LocationID)
		{
			// Unlike CurrentLocationSettings, an unknown ID throws KeyNotFoundException here.
			return Setting.LocationSettings[LocationID];
		}

		#endregion
		#region Config
		public override void OnGameResuming()
		{
			// Resuming after an ad pause doesn't refetch; other resumes go through ReloadConfig,
			// which still honours the download cooldown.
			if (PlayerStateManager.LastPausedReason != PlayerStatePauseReason.Ad)
			{
				ReloadConfig();
			}
		}

		protected string CacheConfigJson
		{
			get
			{
				// When ForceLoadLocal is true the cache is neither read nor written.
				if (ForceLoadLocal) return null;
				// PlayerPrefs.GetString returns an empty string for a missing key, which
				// DefaultConfig treats as no cache.
				return PlayerPrefs.GetString(ConfigCacheKey);
			}
			set
			{
				if (!ForceLoadLocal)
				{
					PlayerPrefs.SetString(ConfigCacheKey, value);
				}
			}
		}
		protected void ClearCachedConfigJson()
		{
			PlayerPrefs.DeleteKey(ConfigCacheKey);
			PlayerStateMeta.RemoveCacheLastModified(ConfigCacheKey);
		}

		protected string mBuildSettingsJson;
		protected string BuildSettingsJson
		{
			get
			{
				if (string.IsNullOrEmpty(mBuildSettingsJson))
				{
					mBuildSettingsJson = Resources.Load<TextAsset>("Settings/Setting").text;
				}
				return mBuildSettingsJson;
			}
		}
		protected string mBuildLanguagesJson;
		public string BuildLanguagesJson
		{
			get
			{
				if (mBuildLanguagesJson == null)
				{
					mBuildLanguagesJson = Resources.Load<TextAsset>("Languages").text;
				}
				return mBuildLanguagesJson;
			}
		}
		protected string mBuildConfigJson;
		protected string BuildConfigJson
		{
			get
			{
				if (mBuildConfigJson == null)
				{
					// Wraps the bundled settings and languages texts into one object with Settings
					// and Languages fields, the shape DefaultConfig deserializes as
					// ServerCombinedData.
					mBuildConfigJson = "{\"Settings\": " + BuildSettingsJson + ", \"Languages\": " + BuildLanguagesJson + "}";
				}
				return mBuildConfigJson;
			}
		}



		protected const string ConfigCacheKey = "ConfigData";
		protected ServerCombinedData mConfig;
		protected ServerCombinedData mDefaultConfig;

		public bool ForceLoadLocal
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Game time of the last DownloadConfig call; it starts at 0 and is what ReloadConfig
		/// measures its cooldown from.
		/// </summary>
		protected long TimeLastConfigRequest;

		protected GameEventManager GameEventManager;
		protected LocalizationManager LocalizationManager;
		protected PlayerStateManager PlayerStateManager;
		protected RemoteAssetsManager RemoteAssetsManager;
		protected ItemDecorationManager ItemDecorationManager;
		protected DependencyManager DependencyManager;
		protected ServerManager ServerManager;
		protected StageManager StageManager;

		protected DiContainer DiContainer;
		[Inject]
		public void Construct(LocalizationManager localizationManager,
			PlayerStateManager playerStateManager, RemoteAssetsManager remoteAssetsManager,
			ItemDecorationManager itemDecorationManager,
			GameEventManager gameEventManager, DependencyManager dependencyManager,
			ServerManager serverManager, StageManager stageManager,
			DiContainer diContainer)
		{
			LocalizationManager = localizationManager;
			PlayerStateManager = playerStateManager;
            RemoteAssetsManager = remoteAssetsManager;
			ItemDecorationManager = itemDecorationManager;
			GameEventManager = gameEventManager;
			DependencyManager = dependencyManager;
			ServerManager = serverManager;
			StageManager = stageManager;
			DiContainer = diContainer;
		}

		public void ReloadConfig()
		{
			if (ForceLoadLocal)
			{
				return;
			}
			// Example: with a cooldown of 300, a request at 1000 and now 1200, the gap of 200 is
			// under 300, so the call returns without downloading.
			long TimeSinceLastConfigRequest = MelleVel.GameTime.TimeManager.Time - TimeLastConfigRequest;
			// Reading Setting here may itself load the fallback config if nothing has been read
			// yet.
			if (Setting != null && TimeSinceLastConfigRequest < Setting.Defaults.SettingsDownloadCooldown)
			{
				return;
			}
			DownloadConfig(nameof(GameSettingsManager));
		}
		public void DownloadConfig(string Tag, Action<ServerCombinedData> CompleteCallBack = null, Action FailCallBack = null, Action<float> ProgressCallBack = null)
		{
			// The stored last-modified time of the cached config is sent along with the request.
			DateTime SavedModifiedTime = PlayerStateMeta.GetCachedLastModified(ConfigCacheKey);
			DeserializeThreadedParameters<ServerCombinedData> Param = new DeserializeThreadedParameters<ServerCombinedData>()
			{
				Tag = Tag + "-Threaded",
				Url = MelleVel.Server.ServerManager.CreateNonCacheURL(BuildConfigurationManager.BuildConfiguration.ConfigURL),
				SavedModifiedTime = SavedModifiedTime,
				FailCallBack = FailCallBack,
				ProgressCallBack = ProgressCallBack,
				CompleteCallBack = (WebResponse, LoadedFromCache) =>
				{
					// Applies the response before the caller's callback runs, so the callback
					// already sees the updated settings.
					DownloadConfigComplete(WebResponse, LoadedFromCache);
					CompleteCallBack?.Invoke(WebResponse.ContentObject);
				}
			};
			if (!IsConfigLoaded)
			{
				//While the Config is not loaded first time, we'd like to always revert to local configuration if the
				//remote Configuration failed
				if (!string.IsNullOrEmpty(DefaultConfigJson))
				{
					// Prefers the text DefaultConfig was built from, which may be an earlier
					// cached download rather than the bundled file.
					Param.CacheProviderCallBack = () => DefaultConfigJson;
				}
				else
				{
					Param.CacheProviderCallBack = () => BuildConfigJson;
				}
			}
			// Stamped when the request starts rather than when it finishes, so the cooldown counts
			// from the request.
			TimeLastConfigRequest = MelleVel.GameTime.TimeManager.Time;
			Param.Create(DiContainer);
		}
		public void DownloadConfigComplete(ServerWebObjectResponse<ServerCombinedData> WebResponse, bool LoadedFromCache)
		{
			// Responses missing Settings or Languages are dropped and the current config stays.
			if (WebResponse != null && WebResponse.ContentObject != null && WebResponse.ContentObject.Settings != null && WebResponse.ContentObject.Languages != null)
			{
				LoadAndCacheConfig(WebResponse, LoadedFromCache);
			}
		}

		protected void LoadAndCacheConfig(ServerWebObjectResponse<ServerCombinedData> WebResponse, bool LoadedFromCache)
		{
			//We know that the Combined data is intact at this point, so we just need to load and cache it.
			if (WebResponse != null)
			{
				if (!string.IsNullOrEmpty(WebResponse.Content))
				{
					if (WebResponse.ContentObject != null)
					{
						if (WebResponse.ContentObject.Settings != null)
						{
							if (WebResponse.ContentObject.Languages != null)
							{
								// LoadConfig raises the settings-loaded event before LoadLanguages
								// receives the new languages, so listeners run ahead of the
								// language update.
								LoadConfig(WebResponse.ContentObject);
								LocalizationManager.LoadLanguages(WebResponse.ContentObject.Languages);
								if (!LoadedFromCache)
								{
									// Only network responses are cached, as the raw response text
									// rather than a re-serialized object. Their LastModified is
									// stored with them for the next request.
									CacheConfigJson = WebResponse.Content;
									PlayerStateMeta.SetCacheLastModified(ConfigCacheKey, WebResponse.LastModified);
								}
							}
						}
					}
				}
			}
		}
		public BusinessSetting GetBusinessSetting(string key)
		{
			// Searches every location in dictionary order and returns the first business whose Key
			// matches, or null when none does.
			var businessSetting = Setting.LocationSettings.SelectMany(LocationSetting =>
			{
				return LocationSetting.Value.Businesses.Where(BusinessSetting => BusinessSetting.Key == key);
			}).FirstOrDefault();
			return businessSetting;
		}
		#endregion
		#region Email
		protected string MyEscapeURL(string url)
		{
			return WWW.EscapeURL(url).Replace("+", "%20");
		}
		public void OpenURL(string URL)
		{
			if (string.IsNullOrEmpty(URL))
			{
				return;
			}
			Application.OpenURL(URL);
		}
		public bool SendEmailSupport(string prependText = "")
		{
			string supportTokenID = PlayerStateManager.GetPlayerID();
			string gameVersion = Application.version;
			// Without a version or a player ID no mail is composed and false is returned.
			if (string.IsNullOrEmpty(gameVersion) || string.IsNullOrEmpty(supportTokenID))
			{
				return false;
			}

			string supportEmail = Setting.Defaults.SupportEmail;
			string supportSubject = MyEscapeURL(LocalizationManager.Resolve("[#Popups.Support.Email.Subject]"));
			// Placeholders are filled before escaping, so the whole body, prependText included, is
			// escaped in one pass.
			string appInfo = MyEscapeURL((prependText + "\r\n--- \r\nSupport Token: {support-token}\r\nVersion: {game-version}\r\nBuild: {build-id}")
				.Replace("{support-token}", supportTokenID)
				.Replace("{game-version}", gameVersion)
				.Replace("{build-id}", BuildConfigurationManager.BuildConfiguration.BuildID));
			string emailSupportURL = "mailto:" + supportEmail + "?subject=" + supportSubject + "&body=" + appInfo;
			// With no SupportEmail configured nothing is opened, yet the method still returns
			// true.
			if (!string.IsNullOrEmpty(supportEmail))
			{
				OpenURL(emailSupportURL);
			}
			return true;
		}
		#endregion
	}
}
