/*
 * Two-step notification permission popup. Each enable shows step one. Allow registers for
 * notifications if not yet registered and closes. No thanks switches to step two and leaves the
 * popup open.
 */
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Notification;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.NotificationPermission
{
    public class NotificationPermissionPopup : BasePopup
    {
        public GameObject ContainerStep1;
        public GameObject ContainerStep2;
        protected NotificationManager NotificationManager;

        public void OnEnable()
        {
            ContainerStep1.SetActiveOptimized(true);
            ContainerStep2.SetActiveOptimized(false);
        }
        
        public void OnAllowClicked()
        {
            // Registration is skipped when already registered, so repeated allows do not register
            // again.
            if (!NotificationManager.RegisteredForNotifications)
            {
                NotificationManager.RegisterForNotifications();
            }

            ManualHide();
        }
        
        public void OnNoThanksClicked()
        {
            // Declining does not close the popup. It only swaps to the second step.
            ContainerStep1.SetActiveOptimized(false);
            ContainerStep2.SetActiveOptimized(true);
        }

        [Inject]
        protected void Construct(NotificationManager notificationManager)
        {
            NotificationManager = notificationManager;
        }
    }
}
