/*
 * Abstract response paired with its request type. It holds the raw response text and processes
 * itself against the request that produced it.
 */
using Zenject;

namespace MelleVel.Server.Endpoints.Base
{ 
    public abstract class BaseEndpointResponse<TRequest,TResponse> where TRequest : BaseEndpointRequest<TRequest,TResponse> where TResponse : BaseEndpointResponse<TRequest,TResponse>
    {
        public string ResponseContent { get; set; }
        
        public abstract void Process(TRequest Request);
    }
}
