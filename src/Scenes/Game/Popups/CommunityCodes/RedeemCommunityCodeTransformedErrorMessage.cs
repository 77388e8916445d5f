/*
 * Pairs a community-code redemption error code with its message: setting ErrorCode also sets
 * ErrorMessage to a localization key built from the code's enum name,
 * "[#Popups.Redeem.Errors.<name>]".
 */
using MelleVel.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Popups.CommunityCodes
{
    public class RedeemCommunityCodeTransformedErrorMessage
    {
        protected RedeemCommunityCodeErrorCode mErrorCode;

        public LocalizedTextParameters ErrorMessage { get; private set; }

        public RedeemCommunityCodeErrorCode ErrorCode
        {
            get
            {
                return mErrorCode;
            }
            set
            {
                mErrorCode = value;

                ErrorMessage = string.Format("[#Popups.Redeem.Errors.{0}]", value.ToString());
            }
        }
    }
}
