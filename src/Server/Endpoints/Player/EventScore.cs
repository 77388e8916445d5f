/*
 * Request that posts a player's score to a destination event. Creation adds the player ID, the
 * nickname and an optional Facebook ID. SetEventSetting adds the event ID, and SetScore adds the
 * score. The posted Currency value stays readable through ScorePosted. The event and Facebook
 * managers come from this class's Construct, which must run before OnCreated uses FacebookManager.
 */
using MelleVel.DataTypes;
using MelleVel.DestinationEvent;
using MelleVel.Facebook;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings.Elements.DestinationEvent;
using Zenject;

namespace MelleVel.Server.Endpoints.Player
{
    public class EventScore : BaseWildcardEndpointRequest<EventScore, EventScoreResponse>
    {
        protected DestinationEventSetting EventSetting;
        protected DestinationEventManager DestinationEventManager;
        protected FacebookManager FacebookManager;
        
        public override string Endpoint
        {
            get { return "players/event/score"; }
        }

        public Currency ScorePosted { get; private set; }

        /// <summary>
        /// Uses Data.Add, so calling it twice throws ArgumentException for the duplicate "eventID"
        /// key.
        /// </summary>
        public EventScore SetEventSetting(DestinationEventSetting pEventSetting)
        {
            EventSetting = pEventSetting;
            Data.Add("eventID", EventSetting.EventID);
            return this;
        }
        
        /// <summary>
        /// Writes through the indexer, so a later call replaces the earlier score instead of
        /// throwing. The score is sent as the Currency's string form.
        /// </summary>
        public EventScore SetScore(Currency pScore)
        {
            ScorePosted = pScore;
            Data[ "score"] = pScore.ToString();
            return this;
        }

        public override void OnCreated()
        {
            base.OnCreated();
            Data.Add("playerID", PlayerStateManager.GetPlayerID());
            Data.Add("nickname", PlayerStateManager.State.Nickname);
            // The "facebookID" key is sent only when the ID is non-empty.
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
