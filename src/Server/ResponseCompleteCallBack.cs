using MelleVel.Server.Endpoints.Base;

namespace MelleVel.Server
{
    /// <summary>
    ///     Whenever a response is complete, this callback is executed with the request modal as parameter.
    /// </summary>
    public delegate void ResponseCompleteCallBack<TRequest, TResponse>(TRequest Request, TResponse Response)where TRequest : BaseEndpointRequest<TRequest,TResponse> where TResponse : BaseEndpointResponse <TRequest,TResponse >;
}
