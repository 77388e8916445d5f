/*
 * Prompt shown when the friends list is empty. On enable it shows either the Facebook-connected or
 * the not-connected container group, and its buttons start a Facebook login or invite. It reports
 * back through the IFriendsPromptContainer given in Setup. Every call to that host is
 * null-conditional, so without Setup the buttons still act but nothing reacts.
 */
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.Persisting;
using MelleVel.State;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.UI.FriendsPrompts
{
    public class EmptyFriendsPrompt : MonoBehaviour
    {
        public GameObject[] ContainerFacebookConnected;
        public GameObject[] ContainerFacebookNotConnected;

        public IFriendsPromptContainer Container
        {
            get;
            protected set;
        }

        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected FacebookManager FacebookManager;

        public void Setup(IFriendsPromptContainer Container)
        {
            this.Container = Container;  
        }

        public void OnEnable()
        {
            // Read once per enable, so a login while enabled does not switch the groups until the
            // next enable.
            var loggedIn = this.FacebookManager.IsConnected;

            ContainerFacebookConnected.SetActiveOptimized(loggedIn);
            ContainerFacebookNotConnected.SetActiveOptimized(!loggedIn);
        }

        public void ConnectButtonClicked()
        {
            // When offline the host is hidden and the player prompted, and no login is attempted.
            if (!PlayerStateManager.IsConnectedToInternet)
            {
                this.ContainerHide();
                this.PlayerStateManager.PromptIfOffline();
                return; 
            }
            
            // Success hides the host and failure restores controls. The Wait with 2 also restores
            // them, so a login that reports neither outcome cannot leave the controls disabled.
            ContainerDisableControls();

            this.FacebookManager.AddLoginSuccess(() => {
                this.ContainerHide();
            }, true);

            this.FacebookManager.AddLoginFailed(() => {
                ContainerRestoreControls();
            });

            this.FacebookManager.Login();
            this.Wait(this.ContainerRestoreControls, 2);

        }

        public void InviteWithFacebook()
        {
            // When the invite finishes the host is asked to refresh; the returned friend IDs are
            // not used here.
            this.FacebookManager.Invite(null, FriendsIDs => {
                this.ContainerRefresh();
            });
        }

        protected void ContainerRefresh()
        {
            Container?.ContainerRefresh();
        }

        protected void ContainerHide()
        {
            Container?.ContainerHide();
        }

        protected void ContainerDisableControls()
        {
            Container?.ContainerDisableControls();
        }

        protected void ContainerRestoreControls()
        {
            Container?.ContainerRestoreControls();
        }

        [Inject]
        public void Construct(PlayerStateManager PlayerStateManager, AnalyticsManager AnalyticsManager, FacebookManager FacebookManager)
        {
            this.PlayerStateManager = PlayerStateManager;
            this.AnalyticsManager = AnalyticsManager;
            this.FacebookManager = FacebookManager;
        }
    }
}
