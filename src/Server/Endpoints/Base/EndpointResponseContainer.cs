/*
 * Result snapshot yielded by the coroutine form of Call. IsCompleted is false while waiting, then
 * true with either Response or Error set.
 */
using MelleVel.Server.Endpoints.Base.Client;

namespace MelleVel.Server.Endpoints.Base
{
    public struct EndpointResponseContainer<TRequest, TResponse>
        where TRequest : BaseClientEndpointRequest<TRequest, TResponse>
        where TResponse : BaseClientEndpointResponse<TRequest, TResponse>
    {
        public bool IsCompleted { get; set; }
        public TResponse Response { get; set; }
        public ServerError Error { get; set; }
    }
}
