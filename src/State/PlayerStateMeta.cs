/*
 * Keeps small per-device player settings and caches in Unity PlayerPrefs instead of in the
 * serialized player state. Each property reads or writes its own key on every access, so this
 * class needs no explicit save step. The DependencyManager field is filled by Zenject injection
 * and is used only by CacheGift to convert to and from JSON; its attributes keep it out of
 * serialized output. The static helpers store a per-key last-modified time under a prefixed key
 * and need no instance.
 */
using System;
using MelleVel.Dependency;
using MelleVel.SpecialOffers;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace MelleVel.State
{
    public class PlayerStateMeta
    {
        /// <summary>
        /// Prefix for the last-modified keys; for Key "shop" the stored key becomes "lM_shop".
        /// </summary>
        protected const string LastModifiedPrefix = "lM";

        [NonSerialized][Inject][JsonIgnore] protected DependencyManager DependencyManager;

        public string CachedPlayerID
        {
            // Returns null when no ID has been cached yet, so callers test it with
            // string.IsNullOrEmpty.
            get => PlayerPrefs.GetString("playerID", null);
            set => PlayerPrefs.SetString("playerID", value);
        }

        protected string mSessionID { get; set; }
        /// <summary>
        /// Generated on first read and then kept for the life of this instance; it is never written
        /// to PlayerPrefs, so each new instance gets a new GUID.
        /// </summary>
        public string SessionID
        {
            get {
                if (string.IsNullOrEmpty(mSessionID) == true)
                {
                    mSessionID = Guid.NewGuid().ToString();
                }

                return mSessionID;
            }
        }

        public bool IsObsolete
        {
            // Only the presence of the key matters, not the value stored under it.
            get => PlayerPrefs.HasKey("isObsolete");
            set
            {
                if (value == true)
                {
                    PlayerPrefs.SetString("isObsolete", "on");
                }
                else
                {
                    // Setting false also removes the stored minVersion, so clearing the obsolete
                    // flag resets MinVersion to the empty string.
                    if (PlayerPrefs.HasKey("isObsolete") == true)
                    {
                        PlayerPrefs.DeleteKey("isObsolete");
                    }

                    if (PlayerPrefs.HasKey("minVersion") == true)
                    {
                        PlayerPrefs.DeleteKey("minVersion");
                    }
                }
            }
        }

        public string MinVersion
        {
            get => PlayerPrefs.GetString("minVersion", string.Empty);
            set
            {
                // Null is stored as the empty string, which matches what the getter returns for a
                // missing key.
                if (value == null)
                {
                    value = string.Empty;
                }

                PlayerPrefs.SetString("minVersion", value);
            }
        }

        public bool SoundState
        {
            // A missing key reads as on, and any stored value other than exactly "on" reads as
            // off; MusicState follows the same rule.
            get => String.Equals(PlayerPrefs.GetString("SoundState", "on"), "on");
            set => PlayerPrefs.SetString("SoundState", value == true ? "on" : "off");
        }

        public bool MusicState
        {
            get => String.Equals(PlayerPrefs.GetString("MusicState", "on"), "on");
            set => PlayerPrefs.SetString("MusicState", value == true ? "on" : "off");
        }

        public int CachedPaidGems
        {
            // GetInt returns 0 for a missing key; AfterLoad in the save manager credits these
            // amounts to the state and then resets them to 0.
            get => PlayerPrefs.GetInt("CachedPaidGems");
            set => PlayerPrefs.SetInt("CachedPaidGems", value);
        }

        public int CachedFreeGems
        {
            get => PlayerPrefs.GetInt("CachedFreeGems");
            set => PlayerPrefs.SetInt("CachedFreeGems", value);
        }

        public bool TutorialSkipped
        {
            // Stored as 1 or 0, and any other stored integer reads as false; IsTournamentBlocked
            // uses the same encoding.
            get => PlayerPrefs.GetInt("TutorialSkipped", 0) == 1;
            set => PlayerPrefs.SetInt("TutorialSkipped", value == true ? 1 : 0);
        }

        public bool IsTournamentBlocked
        {
            get => PlayerPrefs.GetInt("IsTournamentBlocked", 0) == 1;
            set => PlayerPrefs.SetInt("IsTournamentBlocked", value == true ? 1 : 0);
        }

        protected string CacheGiftKey = "CachedAdminGift";

        public AdminGiftSetting CacheGift
        {
            get
            {
                // A missing or empty entry returns null without using DependencyManager.
                var Serialized = PlayerPrefs.GetString(CacheGiftKey, null);
                if (string.IsNullOrEmpty(Serialized) == false)
                {
                    // Needs the injected DependencyManager; a deserialization exception is not
                    // caught here.
                    var Result = DependencyManager.Deserialize<AdminGiftSetting>(Serialized);
                    return Result;
                }

                return null;
            }
            set
            {
                // Assigning null deletes the entry, so the getter then returns null.
                if (value == null)
                {
                    if (PlayerPrefs.HasKey(CacheGiftKey) == true)
                    {
                        PlayerPrefs.DeleteKey(CacheGiftKey);
                    }
                }
                else
                {
                    var Serialized = DependencyManager.Serialize((object)value);
                    PlayerPrefs.SetString(CacheGiftKey, Serialized);
                }
            }
        }

        public DateTime LastFriendsSyncAt
        {
            get
            {
                try
                {
                    var Key = "LastFriendsSyncAt";
                    var Default = DateTime.MinValue;
                    // The default is written with DateTime.ToString and parsed back, so a missing
                    // key yields DateTime.MinValue, and any stored text that fails to parse also
                    // falls back to MinValue through the catch.
                    var FoundValue = PlayerPrefs.GetString(Key, Default.ToString());
                    return DateTime.Parse(FoundValue);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                var Key = $"LastFriendsSyncAt";
                // Stored in the same current-culture ToString format that the getter parses.
                var SerializedValue = value.ToString();
                PlayerPrefs.SetString(Key, SerializedValue);
            }
        }

        public static DateTime GetCachedLastModified(string Key)
        {
            var Prefix = $"{LastModifiedPrefix}_{Key}";
            if (PlayerPrefs.HasKey(Prefix) == true)
            {
                // Reads the ToBinary value written by SetCacheLastModified, so both ticks and
                // DateTimeKind come back; a missing key gives MinValue.
                return DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(Prefix)));
            }
            else
            {
                return DateTime.MinValue;
            }
        }
        
        public static void SetCacheLastModified(string Key, DateTime LastModified)
        {
            var Prefix = $"{LastModifiedPrefix}_{Key}";
            // ToBinary packs the ticks and DateTimeKind into one long, which is stored as a
            // decimal string.
            PlayerPrefs.SetString(Prefix, LastModified.ToBinary().ToString());
        }

        public static void RemoveCacheLastModified(string Key)
        {
            var Prefix = $"{LastModifiedPrefix}_{Key}";
            // After this call, GetCachedLastModified returns DateTime.MinValue for this key.
            PlayerPrefs.DeleteKey(Prefix);
        }
    }
}
