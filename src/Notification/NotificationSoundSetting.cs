/*
 * Unity ScriptableObject asset that stores a list of sound name strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelleVel.Notification
{
    public class NotificationSoundSetting : ScriptableObject
    {
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<string> SoundNameList = new List<string>();
    }
}
