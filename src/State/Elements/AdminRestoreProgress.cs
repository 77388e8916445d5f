/*
 * Carries a title, a message and a serialized player state received as JSON, and turns that state
 * string into a PlayerState on demand through the injected DependencyManager.
 */
using MelleVel.Dependency;
using MelleVel.State;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Zenject;

namespace MelleVel.State.Elements
{
    public class AdminRestoreProgress
    {
        [JsonProperty("title")]
        public string Title;

        [JsonProperty("message")]
        public string Message;

        [JsonProperty("gameData")]
        public string GameDataStr;

        [JsonIgnore]
        public PlayerState mGameData;

        [NonSerialized][Inject][JsonIgnore] protected DependencyManager DependencyManager;

        [JsonIgnore]
        public PlayerState GameData
        {
            // Deserializes again on every read while GameDataStr is non-empty; if deserialization
            // throws, the exception is dropped and the previously held mGameData, possibly null,
            // is returned.
            get
            {
                if (!string.IsNullOrEmpty(GameDataStr))
                {
                    try
                    {
                        this.mGameData = DependencyManager.Deserialize<PlayerState>(GameDataStr);
                    }
                    catch (Exception)
                    {

                    }
                }

                return this.mGameData;
            }
        }

        /// <summary>
        /// Calling this triggers a deserialization through GameData.
        /// </summary>
        public bool IsValid()
        {
            if (GameData != null)
            {
                return true;
            }

            return false;
        }
    }
}
