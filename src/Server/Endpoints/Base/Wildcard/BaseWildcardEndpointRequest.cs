/*
 * Base for requests that all go to the shared "api" URL. Each names its actual operation in an
 * "endpoint" data field, and that name is also its log label.
 */
using MelleVel.DataTypes;
using MelleVel.GameTime;
using MelleVel.Server.Endpoints.Base;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.State;
using MelleVel.Utils;

namespace MelleVel.Server.Endpoints.Base.Wildcard
{
    public abstract class
        BaseWildcardEndpointRequest<TRequest, TResponse> : BaseClientEndpointRequest<TRequest,TResponse>
        where TRequest : BaseWildcardEndpointRequest<TRequest,TResponse> where TResponse : BaseWildcardEndpointResponse<TRequest,TResponse>
    {
        public abstract string Endpoint { get; }

        public override string Url
        {
            get { return "api"; }
        }

        public override string CustomLog
        {
            get { return Endpoint; }
        }

        public override void OnCreated()
        {
            base.OnCreated();
            // Added right after the base creates a fresh map, so every wildcard request carries
            // its Endpoint value.
            Data.Add("endpoint", Endpoint);
        }
    }
}
