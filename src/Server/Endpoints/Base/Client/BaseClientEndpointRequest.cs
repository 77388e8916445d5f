/*
 * Base for client requests that are created, filled with key/value data and sent through
 * ServerManager. OnCreated gives each request a new GUID, the current game time and a fresh Data
 * map. Derived OnCreated methods call it first and then add their own fields. Construct injects
 * the managers those methods use, so injection must happen before OnCreated. Call runs Prepare for
 * late fields and passes the request to ServerManager.CallAsync with the callbacks. The
 * parameterless Call wraps this as an iterator that a coroutine can step until a result container
 * reports completion.
 */
using System;
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.GameTime;
using MelleVel.Notification;
using MelleVel.Server.Endpoints.Base;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Server.Endpoints.Base.Client
{
    public abstract class BaseClientEndpointRequest<TRequest,TResponse> : BaseEndpointRequest<TRequest,TResponse>
        where TRequest : BaseClientEndpointRequest<TRequest,TResponse> where TResponse : BaseClientEndpointResponse<TRequest,TResponse>
    {
        public long Timestamp { get; set; }
        public string RequestID { get; protected set; }
        
        /// <summary>
        /// Empty by default; subclasses return a label for logging.
        /// </summary>
        public virtual string CustomLog
        {
            get { return string.Empty; }
        }

        public virtual void OnCreated()
        {
            RequestID = Guid.NewGuid().ToString();
            Timestamp = GameTime.TimeManager.Time;
            // Replaces any existing map, so fields added before OnCreated are lost.
            Data = new Dictionary<string, object>();
        }

        protected GoalTournament.GoalTournamentManager GoalTournamentManager;
        protected GameSettingsManager GameSettingsManager;
        protected NotificationManager NotificationManager;
        protected PlayerStateManager PlayerStateManager;
        protected Dependency.DependencyManager DependencyManager;
        protected ServerManager ServerManager;
        
        
        public virtual TRequest Call(ResponseCompleteCallBack<TRequest,TResponse> SuccessCallBack = null,
            ResponseFailedCallBack FailedCallBack = null)
        {
            Prepare();

            // Casts this instance to its concrete request type, so ServerManager receives the
            // typed request.
            var Request = (TRequest)Convert.ChangeType(this, typeof(TRequest));

            ServerManager.CallAsync<TRequest, TResponse>(Request, SuccessCallBack, FailedCallBack);

            return Request;
        }

        /// <summary>
        /// Each step before completion yields an empty container with IsCompleted set to false. The
        /// completed container is yielded once, and then the iterator ends.
        /// </summary>
        public virtual IEnumerator<EndpointResponseContainer<TRequest, TResponse>> Call()
        {
            var Completed = false;
            TResponse ResponseOut = null;
            ServerError ServerErrorOut = null;

            var SuccessCallBack =
                new ResponseCompleteCallBack<TRequest, TResponse>((Request, Response) =>
                {
                    ResponseOut = Response;
                    Completed = true;
                });

            var FailedCallBack = new ResponseFailedCallBack((ServerError) =>
            {
                ServerErrorOut = ServerError;
                Completed = true;
            });

            Call(SuccessCallBack, FailedCallBack);

            // Completed is set only by the two callbacks, so if neither runs, the loop keeps
            // yielding containers that are not completed.
            while (!Completed)
            {
                yield return new EndpointResponseContainer<TRequest, TResponse>
                {
                    Response = null,
                    Error = null,
                    IsCompleted = false
                };
            }
            

            if (ResponseOut != null)
            {
                yield return new EndpointResponseContainer<TRequest, TResponse>
                {
                    Response = ResponseOut,
                    Error = null,
                    IsCompleted = true
                };
            }
            else
            {
                // A finish with neither a response nor an error is reported as a failure with a
                // default ServerError.
                if (ServerErrorOut == null)
                    ServerErrorOut = new ServerError();

                yield return new EndpointResponseContainer<TRequest, TResponse>
                {
                    IsCompleted = true,
                    Error = ServerErrorOut,
                    Response = null
                };
            }
        }

        /// <summary>
        /// Runs inside Call just before sending, for fields whose values are known only at send
        /// time.
        /// </summary>
        protected virtual void Prepare()
        {
        }

        [Inject]
        public virtual void Construct(GoalTournament.GoalTournamentManager goalTournamentManager,
            NotificationManager notificationManager, GameSettingsManager gameSettingsManager,
            PlayerStateManager playerStateManager,
            Dependency.DependencyManager dependencyManager,
            ServerManager serverManager)
        {
            GoalTournamentManager = goalTournamentManager;
            NotificationManager = notificationManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DependencyManager = dependencyManager;
            ServerManager = serverManager;
        }
        
        protected override void BeforeSerialization(Dictionary<string, object> Input)
        {
        }

        public override string GetSugar()
        {
            return ServerManager.ServerConfiguration.Sugar;
        }

        public override string GetRequestUrl()
        {
            // URL is a format string: its {0} placeholder receives this request's Url, for example
            // "api" for wildcard requests.
            return string.Format(ServerManager.ServerConfiguration.URL, Url);
        }

        /// <summary>
        /// Inserts or overwrites: unlike Data.Add, setting an existing key replaces its value
        /// instead of throwing.
        /// </summary>
        protected void AddToRequest(string Key, object Value)
        {
            if (Data.ContainsKey(Key))
            {
                Data[Key] = Value;
            }
            else
            {
                Data.Add(Key, Value);
            }
        }
    }
}
