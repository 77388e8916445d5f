/*
 * Base for event UI elements. It resolves the event setting, and that setting's state, from the
 * injected LocationManager's visiting event on every access, so both follow whichever event is
 * currently visited.
 */
using MelleVel.Location;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.DestinationEvent.Elements
{
    public abstract class BaseDestinationEventElement : MonoBehaviour
    {
        [Inject]
        protected LocationManager LocationManager;

        protected DestinationEventSetting EventSetting
        {
            get
            {
                return LocationManager.VisitingEventSetting;
            }
        }

        protected DestinationEventState EventState
        {
            get
            {
                return EventSetting.EventState;
            }
        }
    }
}
