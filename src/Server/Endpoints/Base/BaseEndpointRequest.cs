/*
 * Generic base for server requests. Its constraints make TRequest the concrete request type and
 * TResponse the matching response type. It holds the endpoint's Url and a key/value Data map, and
 * turns that map into a serialized payload.
 */
using System.Collections.Generic;
using MelleVel.Utils;

namespace MelleVel.Server.Endpoints.Base
{
    public abstract class BaseEndpointRequest<TRequest, TResponse> where TRequest : BaseEndpointRequest<TRequest, TResponse> where TResponse : BaseEndpointResponse<TRequest, TResponse>
    {
        public abstract string Url { get; }
        public virtual Dictionary<string, object> Data { get; protected set; }

        public abstract string GetSugar();
        public abstract string GetRequestUrl();

        /// <summary>
        /// The base returns true for every response; overrides can return false.
        /// </summary>
        public virtual bool OnBeforeSuccessCallBack(TResponse response)
        {
            return true;
        }

        public virtual bool OnBeforeFailCallBack(ServerError error)
        {
            return true;
        }

        protected virtual void BeforeSerialization(Dictionary<string, object> Input)
        {
        }
        /// <summary>
        /// Entries added by BeforeSerialization go into the output first. A Data key equal to one
        /// of them makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public string SerializeData()
        {
            if (Data == null)
            {
                Data = new Dictionary<string, object>();
            }

            var tReturn = new Dictionary<string, object>();

            BeforeSerialization(tReturn);

            foreach (var keyValuePair in Data)
            { 
                // Null values are sent as empty strings: a null "msg" entry is serialized with
                // "msg" set to "".
                if (keyValuePair.Value == null)
                {
                    tReturn.Add(keyValuePair.Key, string.Empty);
                }
                else if (keyValuePair.Value.GetType() == typeof(string) ||
                         keyValuePair.Value.GetType().IsPrimitive)
                {
                    tReturn.Add(keyValuePair.Key, keyValuePair.Value);
                }
                else
                {
                    tReturn.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return ObjectUtil.Serialize(tReturn);
        }
    }
}
