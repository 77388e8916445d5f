using MelleVel.Base;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.State;
using UnityEngine;

namespace MelleVel.Boulder.Popups
{
    /// <summary>
    ///     A base class for boulder-related popups that manages the display and interaction with a boulder's specific settings.
    /// </summary>
    public class BaseBoulderPopup : RemotePopup
    {
        /// <summary>
        ///     Gets the boulder setting associated with this popup which defines the specific attributes of the boulder.
        /// </summary>
        public BoulderSetting BoulderSetting { get; private set; }

        /// <summary>
        ///     Gets the current state of the boulder, or null when no boulder setting is assigned.
        /// </summary>
        public BoulderState BoulderState
        {
            get
            {
                // Popups can exist before Setup is called, so this returns null rather than
                // throwing when no boulder is set.
                if (BoulderSetting != null)
                    return BoulderSetting.BoulderState;
                return null;
            }
        }

        /// <summary>
        ///     Assigns the boulder setting this popup refers to.
        /// </summary>
        /// <param name="pBoulderSetting">The boulder setting to use for configuring this popup.</param>
        public void Setup(BoulderSetting pBoulderSetting)
        {
            // Only stores the reference; callers show the popup after Setup so its content matches
            // this boulder.
            BoulderSetting = pBoulderSetting;
        }
    }
}
