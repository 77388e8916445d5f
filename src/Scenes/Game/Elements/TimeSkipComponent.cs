/*
 * Plays a one-off time-skip effect. The static Show instantiates the prefab, resets particle tint
 * to opaque, and writes a localized days, hours or minutes message. Hide fades the opacity
 * container and the tint to transparent over 0.3 seconds, then destroys the object. The Hidden
 * flag stops repeated Hide calls from starting a second fade.
 */
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.State;
using MelleVel.State.Elements;
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements
{
    public class TimeSkipComponent : MonoBehaviour
    {
        public const string HoursDescriptionContent = "[#Animation.TimeSkip.Descriptions.Hours]";
        public const string DaysDescriptionContent = "[#Animation.TimeSkip.Descriptions.Days]";
        public const string MinuteDescriptionContent = "[#Animation.TimeSkip.Descriptions.Minute]";
        public TMPro.TextMeshProUGUI DescriptionText;
        public OpacityContainer OpacityContainer;
        public Material[] ParticlesMaterials;

        protected bool Hidden = false;

        public static void Show(double Seconds)
        {
            GameObject TimeSkipObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Elements/[Preset] TimeSkip Animation"));
            TimeSkipObject.transform.position = new Vector3(0f, 0f, -12f);
            
            TimeSkipComponent Script = TimeSkipObject.GetComponent<TimeSkipComponent>();
            if (Script.DescriptionText != null)
            {
                // Units come from rounded values. For example, 172800 s gives 48 hours and 2 days,
                // so "2" days. 5400 s gives 1.5 hours, which Math.Round's to-even rule makes 2,
                // shown as hours. 3600 s gives exactly 1 hour, not above 1, so it falls back to 60
                // minutes.
                double Hours = Math.Round(Seconds / (3600d), 0);
                double Days = Math.Round(Hours / 24d, 0);
                double Minutes = Math.Round(Seconds / 60, 0);

                string Description;
                double TimeValue = Hours;
                if (Days > 1)
                {
                    Description = DaysDescriptionContent;
                    TimeValue = Days;
                }
                else if (Hours > 1)
                {
                    Description = HoursDescriptionContent;
                }
                else
                {
                    TimeValue = Minutes;
                    Description = MinuteDescriptionContent;
                }

                // Alpha is set back to 1 here because Hide tweens the same materials' tint down to
                // 0.
                Script.ParticleColor = new Color(1, 1, 1, 1);

                // The template's {duration} placeholder gets the number in the current culture's
                // default double format.
                Script.DescriptionText.SetLocalText(LocalizationManager.Instance.Resolve(Description).Replace("{duration}", TimeValue.ToString()));
                Script.Hidden = false;
            }

            TimeSkipObject.gameObject.SetActive(true);            
        }
        public void Hide()
        {
            if(!Hidden)
            {
                Hidden = true;
                DOTween.Sequence().Append(OpacityContainer.DOOpacity(0, 0.3f))
                                .Join(DOTween.To(() => ParticleColor, x => ParticleColor = x, new Color(1, 1, 1, 0), 0.3f))
                                .AppendCallback(OnAnimationComplete)
                                .Play();
            }
        }

        public Color ParticleColor {
            get {
                // Only the first material's _TintColor is read, so the tween interpolates from
                // that one value while the setter writes the result to every material.
                return ParticlesMaterials.FirstOrDefault<Material>().GetColor("_TintColor");
            }
            set {
                foreach (Material Item in ParticlesMaterials)
                {
                    Item.SetColor("_TintColor", value);
                }
            }
        }
        public void OnAnimationComplete()
        {
            GameObject.Destroy(this.gameObject);
        }
    }

}
