/*
 * Declares a concrete event popup type that adds nothing to BaseDestinationEventPopup.
 */
namespace MelleVel.DestinationEvent.Popups
{
    public class DestinationEventHarvestReadyPopup : BaseDestinationEventPopup
    {
    }
}
