/*
 * Plays the reward pop-up after a decoration purchase. Show instantiates the prefab, sets the
 * localised title and places a copy of the reward object inside it. It then fades the reward in
 * over 1.2 seconds, holds it for 1 second and fades it out over 0.3 seconds. After that it hides
 * the reward and calls the callback. Show never destroys the instance; OnAnimationComplete does,
 * reached through DecorationPurchasedAnimationTrigger.
 */
using DG.Tweening;
using MelleVel.Assets;
using MelleVel.Common;
using System;
using System.Linq;
using MelleVel.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.ItemDecoration.Animations.Purchase
{
    public class DecorationPurchasedAnimationComponent : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public Transform RewardContainer;
        public OpacityContainer RewardOpacityContainer;

        public static void Show(string RewardText, GameObject RewardPreset, Action OnAnimationComplete)
        {
            var Preset = AssetResources.Instance.GetPrefab<DecorationPurchasedAnimationComponent>().gameObject;
            var PresetInstance = GameObject.Instantiate(Preset);
            PresetInstance.transform.position = new Vector3(0f, 0f, -12f);

            var DecorationPurchased = PresetInstance.GetComponent<DecorationPurchasedAnimationComponent>();
            DecorationPurchased.TitleText.SetLocalText(RewardText);

            var RewardObject = GameObject.Instantiate(RewardPreset, DecorationPurchased.RewardContainer, false);
            RewardObject.transform.localPosition = new Vector3(0f, 0f, 0f);

            // Initialize runs before opacity is set, so the container starts fully transparent
            // when activated.
            DecorationPurchased.RewardOpacityContainer.Initialize();
            DecorationPurchased.RewardOpacityContainer.SetOpacity = 0f;
            DecorationPurchased.RewardOpacityContainer.gameObject.SetActive(true);

            DOTween.Sequence()
               .Append(DecorationPurchased.RewardOpacityContainer.DOOpacity(1f, 1.2f))
               .AppendInterval(1f)
               .Append(DecorationPurchased.RewardOpacityContainer.DOOpacity(0f, 0.3f))
               .AppendCallback(() =>
               {

                   // Guards the case where the instance was destroyed before the 2.5-second
                   // sequence ended.
                   if (DecorationPurchased.RewardOpacityContainer != null)
                   {
                       DecorationPurchased.RewardOpacityContainer.gameObject.SetActive(false);
                   }

                   if (OnAnimationComplete != null)
                   {
                       OnAnimationComplete();
                   }
               }).Play();

            PresetInstance.gameObject.SetActive(true);
        }

        public void OnAnimationTrigger()
        {

        }

        public void OnAnimationComplete()
        {
            // Destroys the whole instance, including the reward copy placed under RewardContainer.
            GameObject.Destroy(this.gameObject);

        }
    }
}
