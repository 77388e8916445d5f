/*
 * Popup that adds nothing to the shared BasePopup behaviour.
 */
using MelleVel.Base;

namespace MelleVel.Scenes.Game.Popups.MustBeOnline
{
	public class MustBeOnlinePopup : BasePopup
    {
    }
}
