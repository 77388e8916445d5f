/*
 * Describes a request to show a popup, with its priority and display flags. QueuedHide is the only
 * member consumers can set.
 */
using MelleVel.Base;

namespace MelleVel.Base
{
    public interface IPopupTrigger
    {
        BasePopup Popup { get; }
        int Priority { get; }
        bool Force { get; }
        bool HidePreviousPopupOnShow { get; }

        bool QueuedHide { get; set; }
        bool DelayedExecution { get; }
        bool? OverrideAutoHideAllowed { get; }
    }
}
