/*
 * Popup telling the player they lack gems, with an accept action alongside the base hide
 * callbacks. Accepting suppresses the hide callbacks, so a caller's accept path and hide path
 * never both run.
 */
using MelleVel.Base;
using MelleVel.State;
using MelleVel.DataTypes;
using System;
using UnityEngine;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;

namespace MelleVel.Scenes.Game.Popups.NeedMoreGems
{
	public class NeedMoreGemsPopup : BasePopup
    {
        public Action<BasePopup> AcceptCallBack;

        protected bool AcceptClicked;

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.All;
            }
        }

        public override bool HidePreviousPopupOnShow
        {
            get
            {
                return false;
            }
        }

        public override bool SwitchInterface
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Also clears the accept callback and the accepted flag, so a reused popup carries nothing
        /// from earlier callers.
        /// </summary>
        public override T ReleaseCallBack<T>()
        {
            var Response = base.ReleaseCallBack<T>();

            AcceptCallBack = null;
            AcceptClicked = false;

            return Response;
        }

        public T SetAcceptCallBack<T>(Action<BasePopup> callBack) where T : NeedMoreGemsPopup
        {
            AcceptCallBack = callBack;

            return (T)this;
        }

        /// <summary>
        /// AcceptClicked is set before ManualHide so the override below skips the hide callbacks;
        /// the accept callback runs after hiding.
        /// </summary>
        public void TakeMeThere_Clicked()
        {
            AcceptClicked = true;

            ManualHide();

            if (AcceptCallBack != null)
            {
                AcceptCallBack(this);
            }
        }

        /// <summary>
        /// Hides, then invokes the manual-hide and general-hide callbacks only when the popup was
        /// not accepted.
        /// </summary>
        public override void ManualHide()
        {
            DOHide();

            if (!AcceptClicked)
            {
                // ManualHideCallBack Invoked
                if (ManualHideCallBack != null)
                {
                    ManualHideCallBack(this);
                }

                // GeneralHideCallBack Invoked
                if (GeneralHideCallBack != null)
                {
                    GeneralHideCallBack(this);
                }
            }
        }
    }
}
