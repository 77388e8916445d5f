/*
 * Response base for wildcard requests with no members of its own; it only ties responses to
 * wildcard request types.
 */
using MelleVel.Server.Endpoints.Base.Client;

namespace MelleVel.Server.Endpoints.Base.Wildcard
{
    public abstract class
        BaseWildcardEndpointResponse<TRequest, TResponse> : BaseClientEndpointResponse<TRequest,TResponse> where TRequest : BaseWildcardEndpointRequest<TRequest,TResponse> where TResponse : BaseWildcardEndpointResponse<TRequest,TResponse>
    {
    }
}
