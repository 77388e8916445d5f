/*
 * Abstract remote popup that holds the event setting given to Setup. EventState reads through that
 * setting and is null while none is set. Child popup elements without an override take their
 * setting from here.
 */
using MelleVel.Base;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State.Elements;

namespace MelleVel.DestinationEvent.Popups
{
    public abstract class BaseDestinationEventPopup : RemotePopup
    {
        public DestinationEventSetting EventSetting
        {
            get;
            private set;
        }
        
        public DestinationEventState EventState
        {
            get
            {
                return this.EventSetting?.EventState;
            }
        }

        public void Setup(DestinationEventSetting pEventSetting)
        {
            this.EventSetting = pEventSetting;
        }
    }
}
