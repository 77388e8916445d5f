/*
 * Configures the shared boost activation popup for the app onboard boost: its ad placement, the
 * seconds granted per view, and a cap equal to those seconds times the daily view limit. Ad
 * availability and playback go only through the onboard adapter, and with no adapter the ad counts
 * as unavailable. On enable it shows how many views remain today.
 */
using System;
using UnityEngine;
using Zenject;
using TMPro;

using MelleVel.Base;
using MelleVel.Common;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Monetization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Popups.Base;
using MelleVel.Scenes.Game.Controllers;

using MelleVel.State;
using MelleVel.State.Elements;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Popups.AppOnboardMultiplier
{
    public class AppOnboardMultiplierPopup : BaseBoostActivationPopup
    {
		public TextMeshProUGUI LimitText;

        public override AdPlacement AdPlacement
        {
            get
            {
                return AdPlacement.IAP;
            }
        }

        public override float BoostMaxTimeLimit
        {
            get
            {
                // Cap on stacked boost time, for example 600 seconds per view with a daily limit
                // of 3 gives 1800.
                return CurrentLocationSetting.Defaults.AppOnboardBoostTime * CurrentLocationSetting.Defaults.AppOnboardPerPlayerDailyLimit;
            }
        }

        public override BoostTypes BoostType
        {
            get
            {
                return BoostTypes.AppOnboard;
            }
        }

        public override float RewardSeconds
        {
            get
            {
                return CurrentLocationSetting.Defaults.AppOnboardBoostTime;
            }
        }


        protected override bool CheckAdAvailable()
        {
            if (AdsManager.ApponBoardAdapter != null)
            {
                return AdsManager.ApponBoardAdapter.AdAvailable(AdPlacement);
            }
            return false;
        }

        protected override void ShowRewardedVideo()
        {
            // With no onboard adapter the call is skipped and neither callback runs.
            if(AdsManager.ApponBoardAdapter != null)
            {
                AdsManager.ApponBoardAdapter.ShowRewardedVideo(AdPlacement, 
                    new Action(RewardedVideoCallBack), new Action(RewardedVideoFail));
            }
        }


		public override void OnEnable()
		{
            base.OnEnable();
			// Views left today are the daily limit minus the used count, clamped at zero: limit 3
			// and 5 used gives -2, shown as 0.
			int RefereshCount = CurrentLocationSetting.Defaults.AppOnboardPerPlayerDailyLimit - PlayerStateManager.State.AppOnBoardDailyLimit.Value;
			if(RefereshCount < 0)
			{
				RefereshCount = 0;
			}

			// The localized template is resolved first, then its {limit} placeholder is replaced
			// with the remaining count.
			string sKey = LocalizationManager.Resolve("[#Popups.AppOnboard.LimitMessage]");
			sKey = sKey.Replace("{limit}",RefereshCount.ToString());

			LimitText.SetLocalText(sKey);
		}
    }
}
