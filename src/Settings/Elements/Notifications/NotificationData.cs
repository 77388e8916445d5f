/*
 * A notification's title, message and sound. If no sound name is set, SoundName picks one at
 * random from a NotificationSoundSetting asset loaded from Resources, and keeps it so later reads
 * return the same sound. ScheduleLocalNotificationCollection nests lists of these in two levels of
 * dictionaries.
 */
using MelleVel.Notification;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.Notifications
{
	public class NotificationData
	{
		[JsonProperty("t")]
		public string Title { get; set; }

		[JsonProperty("m")]
		public string Message { get; set; }

		[JsonProperty("soundName")]
		public string mSoundName { get; set; }
		[JsonIgnore]
		protected NotificationSoundSetting mNotificationSoundSetting { get; set; }
		[JsonIgnore]
		public string SoundName
		{
			get
			{
				if (string.IsNullOrEmpty(mSoundName))
				{
					if (mNotificationSoundSetting == null)
					{
						// Loads the asset once per instance and keeps it for later reads.
						mNotificationSoundSetting = UnityEngine.Resources.Load("NotificationSoundSetting") as NotificationSoundSetting;
					}

					if (mNotificationSoundSetting != null)
					{
						// Unity's integer Random.Range excludes the upper bound, so every list
						// index from 0 to Count-1 can be picked.
						mSoundName = mNotificationSoundSetting.SoundNameList[UnityEngine.Random.Range(0, mNotificationSoundSetting.SoundNameList.Count)];
					}
				}

				// If no asset is found, the name becomes "" instead of null.
				if (mSoundName == null)
				{
					mSoundName = string.Empty;
				}

				return mSoundName;
			}
			set
			{
				mSoundName = value;
			}
		}
	}

	/// <summary>
	/// Keyed by string, then by int, down to lists of notifications.
	/// </summary>
	public class ScheduleLocalNotificationCollection : System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<NotificationData>>>
	{

	}
}
