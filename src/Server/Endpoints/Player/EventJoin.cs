/*
 * Request to join a destination event. Creation adds the player ID, the nickname and, when one is
 * set, the Facebook ID; SetEventSetting adds the event ID. Its own Construct receives the event
 * and Facebook managers. OnCreated dereferences FacebookManager, so it must be injected before
 * creation.
 */
using MelleVel.DestinationEvent;
using MelleVel.Facebook;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings.Elements.DestinationEvent;
using Zenject;

namespace MelleVel.Server.Endpoints.Player
{
    public class EventJoin : BaseWildcardEndpointRequest<EventJoin, EventJoinResponse>
    {
        protected DestinationEventSetting EventSetting;
        protected DestinationEventManager DestinationEventManager;
        protected FacebookManager FacebookManager;
        
        public override string Endpoint
        {
            get { return "players/event/join"; }
        }
        
        /// <summary>
        /// Uses Data.Add, so a second call on the same request throws ArgumentException for the
        /// duplicate "eventID" key.
        /// </summary>
        public EventJoin SetEventSetting(DestinationEventSetting pEventSetting)
        {
            EventSetting = pEventSetting;
            Data.Add("eventID", EventSetting.EventID);
            return this;
        }

        public override void OnCreated()
        {
            base.OnCreated();
            Data.Add("playerID", PlayerStateManager.GetPlayerID());
            Data.Add("nickname", PlayerStateManager.State.Nickname);
            // A player without a Facebook ID sends no "facebookID" key at all, rather than an
            // empty value.
            if (!string.IsNullOrEmpty(FacebookManager.FacebookID))
            {
                Data.Add("facebookID", FacebookManager.FacebookID);
            }
        }

        [Inject]
        public void Construct(DestinationEventManager destinationEventManager,
            FacebookManager facebookManager)
        {
            DestinationEventManager = destinationEventManager;
            FacebookManager = facebookManager;
        }
    }
}
