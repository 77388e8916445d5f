/*
 * A popup bound to one event setting that it receives through Setup. Setup stores the setting and
 * pushes it as an override into every BaseDestinationEventPopupElement beneath the popup,
 * including inactive ones, collected once and cached. Show logs an error and does not open until
 * Setup has supplied a setting.
 */
using MelleVel.Base;
using MelleVel.DestinationEvent.Elements;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Utils;
using ModestTree;

namespace MelleVel.DestinationEvent.Popups
{ 
    public class BaseDestinationEventLocalPopup : BasePopup
    {
        private BaseDestinationEventPopupElement[] mEventBasedElements;
        
        protected BaseDestinationEventPopupElement[] EventBasedElements
        {
            get
            {
                if (mEventBasedElements == null)
                {
                    mEventBasedElements = this.GetComponentsInChildren<BaseDestinationEventPopupElement>(true);
                }

                return mEventBasedElements;
            }
        }
        
        public DestinationEventSetting EventSetting
        {
            get;
            protected set;
        }
        
        public BasePopup Setup(DestinationEventSetting EventSetting)
        {
            // Null is ignored, and the object cast makes this a pure reference comparison, so
            // passing the already held setting again skips the element update.
            if (EventSetting != null && (object) this.EventSetting != (object) EventSetting)
            {
                this.EventSetting = EventSetting;
                this.EventBasedElements.ForEach(e => e.OverrideEventSetting(EventSetting));
            }
            return this;
        }

        public override void Show(bool ForceShow = false, bool? OverrideHidePreviousPopup = null)
        {
            if (EventSetting == null)
            {
                Diagnostics.LogError2(nameof(BaseDestinationEventLocalPopup), "Setup is not Called, Event Setting is Not Assigned");
                return;
            }
            
            base.Show(ForceShow, OverrideHidePreviousPopup);
        }
    }
}
