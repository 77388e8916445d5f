/*
 * Shows unlock notifications one at a time in a single panel. CreateToast queues the data and
 * activates the panel right away when the level-up toast is not visible; otherwise it sets
 * ShowToast as that toast's completion callback. Activating the panel runs OnEnable, which
 * dequeues one entry and fills in the header, label and icon. OnAnimationFinished hides the panel
 * and activates it again while entries remain, so the queue drains in order.
 */
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Controllers;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Toast
{
    public class UnlockToastData
    {
        public Sprite Icon;
        public LocalizedTextParameters Header;
        public LocalizedTextParameters Message;
    }

    public class UnlockToastManager : MonoBehaviour
    {
        public Image ImageDefaultIcon;
        public Image ImageIcon;
        public TextMeshProUGUI TextHeader;
        public TextMeshProUGUI TextLabel;

        protected LocalizationManager LocalizationManager;
        protected Queue<UnlockToastData> ToastToCreate = new Queue<UnlockToastData>();

        public void CreateToast(Sprite Icon, LocalizedTextParameters Header, LocalizedTextParameters Message)
        {
            if (Message != null && string.IsNullOrEmpty(Message.Text))
                return;

            var toast = new UnlockToastData()
            {
                Icon = Icon,
                Header = Header,
                Message = Message
            };

            ToastToCreate.Enqueue(toast);

            // With no level-up toast manager, the entry stays queued until ShowToast is called
            // later, for example when a previous unlock toast finishes.
            if (ExperienceController.Instance.LevelUpToastManager == null)
                return;
            if (!ExperienceController.Instance.LevelUpToastManager.gameObject.activeInHierarchy)
                ShowToast();
            else
                ExperienceController.Instance.LevelUpToastManager.CompleteCallBack = ShowToast;
        }

        public void ShowToast()
        {
            // Only activates the panel; it must have been inactive for OnEnable to fire and load
            // the next entry.
            if (ToastToCreate.Count > 0)
                gameObject.SetActiveOptimized(true);
        }

        public void OnEnable()
        {
            if (ToastToCreate.Count > 0)
            {
                var toast = ToastToCreate.Dequeue();

                TextHeader.SetLocalText(toast.Header);
                TextLabel.SetLocalText(toast.Message);

                // Shows the given icon or, when none is given, the default icon image instead.
                var showIcon = toast.Icon != null;
                if (showIcon) ImageIcon.sprite = toast.Icon;

                ImageIcon.SetActiveOptimized(showIcon);
                ImageDefaultIcon.SetActiveOptimized(!showIcon);
            }
        }

        public void OnAnimationStarted()
        {
        }

        public void OnAnimationFinished()
        {
            // Deactivating before ShowToast is what lets the reactivation fire OnEnable again for
            // the next queued entry.
            gameObject.SetActive(false);
            ShowToast();
        }

        [Inject]
        public void Construct(LocalizationManager localizationManager)
        {
            LocalizationManager = localizationManager;
        }
    }
}
