/*
 * Base for elements inside an event popup. The setting comes from an explicit override if one was
 * given. Otherwise it comes from the nearest BaseDestinationEventPopup among the element's
 * parents, inactive ones included, which is found once and cached. BaseDestinationEventLocalPopup
 * supplies the override; the element needs one of these two sources to resolve a setting.
 */
using MelleVel.DestinationEvent.Popups;
using MelleVel.Settings.Elements.DestinationEvent;
using UnityEngine;
using System.Linq;

namespace MelleVel.DestinationEvent.Elements
{
    public class BaseDestinationEventPopupElement : MonoBehaviour
    {
        private BaseDestinationEventPopup mParentEventPopup;

        private DestinationEventSetting mEventSetting;

        private BaseDestinationEventPopup ParentEventPopup
        {
            get
            {
                if (mParentEventPopup == null)
                {
                    mParentEventPopup = this.GetComponentsInParent<BaseDestinationEventPopup>(true).FirstOrDefault();
                }

                return mParentEventPopup;
            }
        }

        protected DestinationEventSetting EventSetting
        {
            get
            {
                if (mEventSetting != null)
                {
                    return mEventSetting;
                }
                
                return ParentEventPopup.EventSetting;
            }
        }

        public void OverrideEventSetting(DestinationEventSetting EventSetting)
        {
            this.mEventSetting = EventSetting;
        }
    }
}
