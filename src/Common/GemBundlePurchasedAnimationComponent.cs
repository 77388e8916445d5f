/*
 * Shows a reward popup. Show instantiates the prefab, sets the title through SetLocalText, puts a
 * copy of the reward preset in RewardContainer and fades it through RewardOpacityContainer. The
 * reward fades in over 1.2 s, holds for 1 s and fades out over 0.3 s, so the callback fires about
 * 2.5 s after Show. The popup object is removed only when OnAnimationComplete runs, and the
 * trigger component forwards that call.
 */
using DG.Tweening;
using MelleVel.Assets;
using MelleVel.Localization;
using System;
using TMPro;
using UnityEngine;

namespace MelleVel.Common {

    public class GemBundlePurchasedAnimationComponent : MonoBehaviour {

        public TextMeshProUGUI TitleText;

        public Transform RewardContainer;

        public OpacityContainer RewardOpacityContainer;

        public static void Show(string RewardText, GameObject RewardPreset, System.Action OnAnimationComplete) {
            GameObject prefab = AssetResources.Instance.GetPrefab<GemBundlePurchasedAnimationComponent>().gameObject;
            GameObject Animation = GameObject.Instantiate(prefab);
            Animation.transform.position = new Vector3(0f, 0f, -12f);
            GemBundlePurchasedAnimationComponent BundlePurchased = Animation.GetComponent<GemBundlePurchasedAnimationComponent>();
            BundlePurchased.TitleText.SetLocalText(RewardText);
            // Passing worldPositionStays false keeps the preset's local layout under the
            // container, and the next line zeroes localPosition to centre it there.
            GameObject RewardObject = GameObject.Instantiate(RewardPreset, BundlePurchased.RewardContainer, false);
            RewardObject.transform.localPosition = new Vector3(0f, 0f, 0f);
            // Initialize returns at once if it already ran. Setting opacity 0 afterwards hides the
            // reward before the tween starts.
            BundlePurchased.RewardOpacityContainer.Initialize();
            BundlePurchased.RewardOpacityContainer.SetOpacity = 0f;
            BundlePurchased.RewardOpacityContainer.gameObject.SetActive(true);
            DOTween.Sequence().Append(BundlePurchased.RewardOpacityContainer.DOOpacity(1f, 1.2f))
                .AppendInterval(1f).Append(BundlePurchased.RewardOpacityContainer.DOOpacity(0f, 0.3f))
                .AppendCallback(() => {
                    // Unity's null check, because the container may be destroyed before the
                    // sequence ends.
                    if(BundlePurchased.RewardOpacityContainer != null)
                        BundlePurchased.RewardOpacityContainer.gameObject.SetActive(false);
                    if(OnAnimationComplete != null) OnAnimationComplete();
                }).Play();
            Animation.gameObject.SetActive(true);
        }

        public void OnAnimationTrigger() {

        }

        public void OnAnimationComplete() {
            GameObject.Destroy(gameObject);
        }

    }

}
