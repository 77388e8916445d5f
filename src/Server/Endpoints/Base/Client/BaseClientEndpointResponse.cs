/*
 * Client-side response base with no members of its own. It narrows the generic constraints so that
 * responses pair only with client requests.
 */
using MelleVel.DataTypes;
using MelleVel.Server.Endpoints.Base;
using Zenject;

namespace MelleVel.Server.Endpoints.Base.Client
{
    public abstract class
        BaseClientEndpointResponse<TRequest, TResponse> : BaseEndpointResponse<TRequest,TResponse> where TRequest : BaseClientEndpointRequest<TRequest,TResponse> where TResponse : BaseClientEndpointResponse<TRequest,TResponse>
    {

    }
}
