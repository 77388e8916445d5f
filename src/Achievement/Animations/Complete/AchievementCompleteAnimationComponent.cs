/*
 * Plays a one-off celebration for a completed achievement. Show instantiates a prefab, fills in
 * the localized title and reward count, clones a non-interactive reward preview into it and hides
 * the achievements popup. The animation then calls OnAnimationTrigger and OnAnimationComplete
 * through AchievementCompleteAnimationTrigger. Completion restores the popup, destroys the
 * instance and runs the caller's callback.
 */
using System;
using MelleVel.Assets;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Achievement.Animations.Complete
{
    public class AchievementCompleteAnimationComponent : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI RewardCountText;

        public Transform RewardContainer;

        public Action Completed;
        public Action Triggered;

        public static void Show(string AchievementText, string RewardCount, GameObject RewardPreset, Action OnComplete, Action OnTrigger)
        {
            var animationPrefabComponent = AssetResources.Instance.GetPrefab<AchievementCompleteAnimationComponent>();
            var animationPrefab = animationPrefabComponent != null ? animationPrefabComponent.gameObject : null;

            // With no prefab, both callbacks run at once, in the order the animation would use, so
            // callers still get their trigger and completion handling. The popup is never hidden
            // on this path.
            if (animationPrefab == null)
            {
                OnTrigger?.Invoke();
                OnComplete?.Invoke();
                return;
            }
            GameScene.Instance.ControllerSettings.PopupManager.AchievementsPopup.gameObject.SetActive(false);
            var animationGameObject = Instantiate(animationPrefab);
            animationGameObject.transform.position = new Vector3(0, 0, -12);
            
            var animationComponent = animationGameObject.GetComponent<AchievementCompleteAnimationComponent>();
            
            animationComponent.Triggered = OnTrigger;
            animationComponent.Completed = OnComplete;
            
            animationComponent.TitleText.SetLocalText(AchievementText);
            animationComponent.RewardCountText.SetLocalText(RewardCount);
            
            // Cloned with worldPositionStays set to false and then zeroed, so the preview sits at
            // the container's origin. Its buttons are disabled below so the preview cannot be
            // clicked.
            var reward = Instantiate(RewardPreset, animationComponent.RewardContainer, false);
            reward.transform.localPosition = new Vector3(0, 0, 0);
            
            var components = reward.GetComponentsInChildren<Button>();

            foreach (var button in components)
            {
                button.enabled = false;
            }
            
            var crateIcon = reward.GetComponentInChildren<SkinnedCrateIcon>();
            
            if (crateIcon != null)
            {
                // Deactivates only the icon's last child, which requires the icon to have at least
                // one child; on an empty transform GetChild would throw.
                crateIcon.transform.GetChild(crateIcon.transform.childCount - 1).gameObject.SetActive(false);
            }
            animationGameObject.gameObject.SetActive(true);
        }

        public void OnAnimationTrigger()
        {
            Triggered?.Invoke();
        }

        public void OnAnimationComplete()
        {
            // The popup is re-shown and the instance destroyed before Completed runs. Unity defers
            // Destroy until the end of the frame, so the callback still runs.
            GameScene.Instance.ControllerSettings.PopupManager.AchievementsPopup.gameObject.SetActive(true);
            Destroy(gameObject);
            Completed?.Invoke();
        }
    }
}
