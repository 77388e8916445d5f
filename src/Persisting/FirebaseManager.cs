using System;
using MelleVel.Persisting.Base;
using MelleVel.State;
using Zenject;

namespace MelleVel.Persisting
{
    /// <summary>
    /// Invite links. There is no Firebase SDK in this build, so the manager hands out the invite
    /// URL kept in the player's state and counts as initialised only while one is known; sharing
    /// goes through the system share sheet.
    /// </summary>
    public class FirebaseManager : BasePersistingSubManager
    {
        protected PlayerStateManager PlayerStateManager;

        public bool FirebaseInitialized
        {
            get { return !string.IsNullOrEmpty(InviteURL); }
        }

        /// <summary>
        /// Null until the state is loaded or when the player has no invite link.
        /// </summary>
        public string InviteURL
        {
            get
            {
                if (PlayerStateManager == null || !PlayerStateManager.IsStateLoaded)
                    return null;
                return PlayerStateManager.State.InviteURL;
            }
        }

        /// <summary>
        /// Shares the invite URL and always calls back, with the text that was shared, an empty
        /// string when there was nothing to share, or the error when sharing failed.
        /// </summary>
        public void ShareInviteURL(Action<string> CallBack)
        {
            var Message = string.Empty;
            var URL = InviteURL;

            if (!string.IsNullOrEmpty(URL))
            {
                try
                {
                    new NativeShare().SetText(URL).Share();
                    Message = URL;
                }
                catch (Exception Error)
                {
                    Message = Error.Message;
                }
            }

            if (CallBack != null)
                CallBack(Message);
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager)
        {
            this.PlayerStateManager = playerStateManager;
        }
    }
}
