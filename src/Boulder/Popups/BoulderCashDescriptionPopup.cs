using MelleVel.Boulder.Setting;

namespace MelleVel.Boulder.Popups
{
    /// <summary>
    ///     Popup displaying information about the cash earned from a boulder.
    /// </summary>
    public class BoulderCashDescriptionPopup : BaseBoulderPopup
    {

    }
}
