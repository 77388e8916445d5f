/*
 * Configures the shared boost activation popup for the lights boost. It supplies the ad placement,
 * boost type, LED item decoration and the reward and limit durations, which are read from the
 * current location's defaults. While visiting a location whose skin has LED banner sprites, it
 * uses those. Each activation also bumps a counter and notifies achievements. On every layout
 * refresh it keeps a looping bob animation on the boost-on icon in step with whether the item
 * boost is active.
 */
using DG.Tweening;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Scenes.Game.Popups.Base;
using MelleVel.State.Elements;
using MelleVel.State.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.RainMultiplier
{
    public class RainMultiplierPopup : BaseBoostActivationPopup
    {
        #region Constants

        /// <summary>
        /// A fixed tween id, so IsTweening and Kill match every tween carrying it, including those
        /// of any other instance of this popup.
        /// </summary>
        protected const string BannerAnimationID = "BoostActiveAnimation";

        #endregion

        #region Implementation of BasePopup

        public override AdPlacement AdPlacement => AdPlacement.LightsBoost;

        /// <summary>
        /// Both durations are read from the current location's defaults on each access, so they
        /// follow location changes without caching.
        /// </summary>
        public override float BoostMaxTimeLimit => this.CurrentLocationSetting.Defaults.LightBoostMaxTime;

        public override BoostTypes BoostType => BoostTypes.Lights;

        public override float RewardSeconds => this.CurrentLocationSetting.Defaults.LightBoostTime;

        #endregion Implementation of BasePopup

        #region Overrides of BaseBoostActivationPopup

        protected override bool IsItemBoostSupported => true;

        protected override ItemDecoration.ItemDecorationType ItemDecorationType => ItemDecoration.ItemDecorationType.LED;

        /// <summary>
        /// The visiting skin wins only when it exists and actually defines the sprite; otherwise
        /// the base banner is used. The off banner below follows the same rule.
        /// </summary>
        protected override Sprite CurrentBannerOn
        {
            get
            {
                if (this.LocationManager.VisitingSkin != null && this.LocationManager.VisitingSkin.LEDBannerOn != null)
                {
                    return this.LocationManager.VisitingSkin.LEDBannerOn;
                }

                return base.CurrentBannerOn;
            }
        }

        protected override Sprite CurrentBannerOff
        {
            get
            {
                if (this.LocationManager.VisitingSkin != null && this.LocationManager.VisitingSkin.LEDBannerOff != null)
                {
                    return this.LocationManager.VisitingSkin.LEDBannerOff;
                }

                return base.CurrentBannerOff;
            }
        }

        protected override void PlayCloseSound()
        {
            this.SoundManager.TriggerEvent("OnLightsPopupClose");
        }

        protected override void PlayOpenSound()
        {
            this.SoundManager.TriggerEvent("OnLightsPopupOpen");
        }

        /// <summary>
        /// Runs the base sound first, then increments the location's activation counter and reports
        /// the activation to the achievement processor.
        /// </summary>
        protected override void PlayBoostActivationSound(ActivatedViaBoost ActivatedVia)
        {
            base.PlayBoostActivationSound(ActivatedVia);

            this.CurrentLocationState.TotalTimesLightActivated++;
            this.AchievementManager.Processor.OnLightsActivated();
        }

        protected override void RefreshLayoutInternal()
        {
            base.RefreshLayoutInternal();

            // IsItemBoostActive is nullable; null counts as inactive.
            var mIsBoostActive = this.IsItemBoostActive.HasValue && this.IsItemBoostActive.Value;

            // Acts only when the wanted state differs from whether the tween is running, so
            // repeated refreshes neither restart nor stack sequences.
            if (mIsBoostActive != this.BannerAnimationActive)
            {
                this.RefreshBannerAnimation(mIsBoostActive);
            }
        }

        #endregion Overrides of BaseBoostActivationPopup

        #region Implementation of BoostablePopup Methods

        protected bool BannerAnimationActive => DOTween.IsTweening(BannerAnimationID);

        /// <summary>
        /// True starts the bob only if it is not already running and the boost state is active.
        /// False completes and kills it, then re-centres the icon. Nothing happens without an icon.
        /// </summary>
        protected void RefreshBannerAnimation(bool mVisibility)
        {
            if (this.ImageBoostIconOn == null) { return; }

            if (mVisibility)
            {
                if (!this.BannerAnimationActive && this.BoostState.IsActive)
                {
                    // Reset first because both targets below are computed immediately from this
                    // position: from y = 0 the sequence moves to 1.5, then to -1.5, each over 0.6
                    // seconds.
                    this.ImageBoostIconOn.rectTransform.anchoredPosition = Vector2.zero;

                    var oSequence = DOTween.Sequence();

                    oSequence.SetId(BannerAnimationID);
                    // -1 loops forever; Yoyo plays the sequence forward and then backward on
                    // alternate loops.
                    oSequence.SetLoops(-1, LoopType.Yoyo);

                    oSequence.Append(this.ImageBoostIconOn.rectTransform.DOAnchorPosY(this.ImageBoostIconOn.rectTransform.anchoredPosition.y + 1.5f, 0.6f));
                    oSequence.Append(this.ImageBoostIconOn.rectTransform.DOAnchorPosY(this.ImageBoostIconOn.rectTransform.anchoredPosition.y - 1.5f, 0.6f));

                    oSequence.Play();
                }
            }
            else
            {
                // Passing true completes the tween before killing it. The position is then forced
                // back to zero so the icon never rests at an offset.
                DOTween.Kill(BannerAnimationID, true);

                this.ImageBoostIconOn.rectTransform.anchoredPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Instead of a base hide, the object is deactivated and immediately reactivated, which
        /// runs Unity's OnDisable and OnEnable handlers and leaves it active.
        /// </summary>
        protected override void HidePopup()
        {
            this.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
        }

        #endregion Implementation of BoostablePopup Methods
    }
}
