/*
 * A popup whose confirm handler closes the application through Unity's Application.Quit.
 */
using MelleVel.Base;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.State;
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.QuitGame
{
    public class QuitGamePopup : MelleVel.Base.BasePopup
    {
        public void OnConfirmClicked()
        {
            Application.Quit();
        }
    }
}
