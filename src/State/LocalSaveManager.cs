/*
 * Persists the serialized player state and recovers it on startup, writing only to PlayerPrefs on
 * save. Load tries sources in order: PlayerPrefs, a plain save file, an XOR-encrypted save file,
 * then encrypted backups newest first, stopping at the first that deserializes. A plain file that
 * loads is renamed aside and rewritten encrypted, and any state found outside PlayerPrefs is
 * copied back into PlayerPrefs. Each step records its path or error in one analytics dictionary,
 * which is sent only when every source fails on an existing install. Construct must run before
 * Load or the lazy EncryptionManager, since both use the injected services.
 */
using System;
using System.IO;
using System.Linq;
using MelleVel.Dependency;
using MelleVel.Encryption;
using MelleVel.Persisting;
using UnityEngine;
using Zenject;

namespace MelleVel.State
{
	public struct LocalSaveResult
	{
		public string FilePath { get; set; }
		public string Error { get; set; }
	}

	public class LocalSaveManager : MonoBehaviour
	{
		/// <summary>
		/// Created on first use as a component on this GameObject through the injected container,
		/// so it needs Construct to have run.
		/// </summary>
		public EncryptionManager EncryptionManager
		{
			get
			{
				if(mEncryptionManager == null)
				{
					mEncryptionManager = DiContainer.InstantiateComponent<EncryptionManager>(gameObject);
				}
				return mEncryptionManager;
			}
		}
		private EncryptionManager mEncryptionManager;

		public const string DefaultSaveFilename = "save00.dat";
		public const string DefaultEncSaveFilename = "save00.enc";
		public const string BackupEncSaveFolder = "savebackupsenc";

		/// <summary>
		/// Each path is the name appended to Application.persistentDataPath by GetPath.
		/// </summary>
		public string DefaultSaveFilePath		{ get { return GetPath(DefaultSaveFilename); } }
		public string DefaultEncSaveFilePath	{ get { return GetPath(DefaultEncSaveFilename); } }
		public string BackupEncSaveFolderPath	{ get { return GetPath(BackupEncSaveFolder); } }

		public static readonly string PlayerDataPrefsKey = "playerSaveData";

		/* Injected Vars */
		protected PlayerStateManager PlayerStateManager;
		private AnalyticsManager AnalyticsManager;
		private DiContainer DiContainer;
		protected DependencyManager DependencyManager;

		[Inject]
		public void Construct(PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, DiContainer diContainer, DependencyManager dependencyManager)
		{
			this.PlayerStateManager = playerStateManager;

			AnalyticsManager = analyticsManager;
			DiContainer = diContainer;

			DependencyManager = dependencyManager;
		}

		/// <summary>
		/// Writes only to PlayerPrefs; a failure is swallowed here and reported as a SaveFailed
		/// event carrying both the attempt flag and the exception message.
		/// </summary>
		public void Save(string SerializedPlayerState)
		{
			var analyticsEventParameters = new System.Collections.Generic.Dictionary<String, System.Object>();
			
			try
			{
				analyticsEventParameters.Add("1-SavePlayerPrefs", true);
				SetPlayerPrefData(SerializedPlayerState);
			}
			catch(Exception exception)
			{
				analyticsEventParameters.Add("1-SavePlayerPrefsError", exception.Message);
				AnalyticsManager.SendEvent("SaveFailed", analyticsEventParameters);
			}
		}

		/// <summary>
		/// Never lets a write exception escape: success yields Error "None", failure yields the
		/// exception message, and the path is returned either way.
		/// </summary>
		protected LocalSaveResult SaveInternal(string data, string filePath)
		{
			try
			{
				WriteFile(filePath, data);
				return new LocalSaveResult
				{
					Error = "None",
					FilePath = filePath
				};
			}
			catch(Exception exception)
			{
				return new LocalSaveResult
				{
					Error = exception.Message,
					FilePath = filePath
				};
			}
		}

		public PlayerState Load()
		{
			var analyticsEventParameters = new System.Collections.Generic.Dictionary<String, System.Object>();

			// Set only when every source fails, to gate the LoadFailed event below.
			Boolean analyticslog = false;

			string data = null;
			PlayerState playerState = null;
			// Tracks whether PlayerPrefs supplied the state, so a state found elsewhere is copied
			// back into PlayerPrefs at the end.
			Boolean foundPlayerPrefs = false;

			try
			{
				analyticsEventParameters.Add("1-LoadPlayerPrefs", true);

				data = GetPlayerPrefData();
				playerState = DependencyManager.Deserialize<PlayerState>(data);

				foundPlayerPrefs = true;

			}
			catch(Exception exception)
			{
				analyticsEventParameters.Add("1-LoadPlayerPrefsError", exception.Message);
			}

			if (playerState == null)
			{
				Boolean foundUnencryptedData = false;

				try
				{
					analyticsEventParameters.Add("2-Load", DefaultSaveFilePath);
					data = LoadFile(DefaultSaveFilePath);
					playerState = DependencyManager.Deserialize<PlayerState>(data);
					foundUnencryptedData = true;
				}
				catch (Exception exception)
				{
					analyticsEventParameters.Add("2-LoadError", exception.Message);
				}

				analyticsEventParameters.Add("LoadedUnencryptedData", foundUnencryptedData);

				// A readable plain file is renamed to .unc so it is not loaded from that path
				// again, and its contents are written XOR-encrypted to the encrypted save path; a
				// failed rename does not stop the encrypted write.
				if (foundUnencryptedData)
				{
					try
					{
						string movePath = DefaultSaveFilePath + ".unc";
						analyticsEventParameters.Add("MoveUnencryptedData", movePath);
						System.IO.File.Move(DefaultSaveFilePath, movePath);
					}
					catch (Exception exception)
					{
						analyticsEventParameters.Add("MoveUnencryptedDataError", exception.Message);
					}

					analyticsEventParameters.Add("RestoreEncryptedFile", DefaultEncSaveFilePath);
					var encryptedData = EncryptionManager.XorEncrypt(data);
					var localsaveresult = SaveInternal(encryptedData, DefaultEncSaveFilePath);
					analyticsEventParameters.Add("RestoreEncryptedFileError", localsaveresult.Error);
				}
			}

			if (playerState == null)
			{
				try
				{
					analyticsEventParameters.Add("3-Load", DefaultEncSaveFilePath);
					data = LoadFile(DefaultEncSaveFilePath);
					data = EncryptionManager.XorDecrypt(data);
					playerState = DependencyManager.Deserialize<PlayerState>(data);
				}
				catch (Exception exception)
				{
					analyticsEventParameters.Add("3-LoadError", exception.Message);
				}
			}

			if (playerState == null)
			{
				// Creates the backup folder if missing, so GetFiles returns an empty array instead
				// of throwing.
				var backupFilesDirectory = GetDirectoryInfo(BackupEncSaveFolderPath);
				var backupFileInfos = backupFilesDirectory.GetFiles();

				if (backupFileInfos.Length > 0)
				{
					// Newest first by write time, so the most recent backup that deserializes
					// wins; keys are prefixed with the index to keep dictionary entries unique.
					backupFileInfos = backupFileInfos.OrderByDescending(file => file.LastWriteTimeUtc).ToArray();

					for (var i = 0; i < backupFileInfos.Length; ++i)
					{
						var fileName = backupFileInfos[i].FullName;

						try
						{
							analyticsEventParameters.Add(i + "-Backup-Load", backupFileInfos[i].FullName);
							data = LoadFile(backupFileInfos[i].FullName);
							data = EncryptionManager.XorDecrypt(data);
							playerState = DependencyManager.Deserialize<PlayerState>(data);
						}
						catch (Exception exception)
						{
							analyticsEventParameters.Add(i + "-Backup-LoadError", exception.Message);
						}

						if (playerState != null)
						{
							break;
						}
					}
				}
			}

			if(playerState == null)
			{
				analyticsEventParameters.Add("LoadSuccess", false);
				analyticsEventParameters.Add("LoadError", true);
				analyticslog = true;
				
				// DataLoss is flagged true only when StateMeta holds a cached player ID.
				if (String.IsNullOrEmpty(PlayerStateManager.StateMeta.CachedPlayerID))
				{
					analyticsEventParameters.Add("DataLoss", false);
				}
				else
				{
					analyticsEventParameters.Add("DataLoss", true);
				}
			}
			else
			{
				if (!foundPlayerPrefs)
				{
					try
					{
						// Copies the recovered text into PlayerPrefs so the next load can find it
						// at the first step; a failure here is ignored.
						SetPlayerPrefData(data);
					}
					catch
					{

					}
				}

				analyticsEventParameters.Add("LoadSuccess", true);
				analyticsEventParameters.Add("LoadError", false);
			}

			// Nothing is sent for a new install or when any source succeeded.
			if (analyticslog && !PlayerStateManager.IsNewInstall)
			{
				AnalyticsManager.SendEvent("LoadFailed", analyticsEventParameters);
			}

			return playerState;
		}

		/// <summary>
		/// With fewer than three backups, returns a new name numbered by the count, e.g. two files
		/// give savebackupsenc/save2; with three or more, returns the full name of the file with
		/// the oldest write time.
		/// </summary>
		private string GetOldestBackupFileName()
		{
			var backupFilesDirectory = GetDirectoryInfo(BackupEncSaveFolderPath);
			var backupFileInfos = backupFilesDirectory.GetFiles();

			var backupFileName = GetPath("savebackupsenc/save" + backupFileInfos.Length);
			if (backupFileInfos.Length >= 3)
			{
				var backupFileInfo = backupFileInfos.OrderBy(file => file.LastWriteTimeUtc).FirstOrDefault();
				backupFileName = backupFileInfo.FullName;
			}

			return backupFileName;
		}

		private DirectoryInfo GetDirectoryInfo(string backupPath)
		{
			if (!Directory.Exists(backupPath))
			{
				var directoryInfo = Directory.CreateDirectory(backupPath);

				return directoryInfo;
			}
			return new DirectoryInfo(backupPath);
		}

		/* File Loading and Saving */
		private void WriteFile(string path, string data)
		{
			System.IO.File.WriteAllText(path, data);
		}

		private string LoadFile(string path)
		{
			var data = System.IO.File.ReadAllText(path);

			return data;
		}

		private string GetPath(string path)
		{
			string finalPath = Application.persistentDataPath + "/" + path;

			return finalPath;
		}

		/// <summary>
		/// With the default of null, a missing key yields null, which is then passed to
		/// Deserialize.
		/// </summary>
		protected string GetPlayerPrefData()
		{
			return PlayerPrefs.GetString(PlayerDataPrefsKey, null);
		}

		protected void SetPlayerPrefData(string Data)
		{
			PlayerPrefs.SetString(PlayerDataPrefsKey, Data);
		}
	}
}
