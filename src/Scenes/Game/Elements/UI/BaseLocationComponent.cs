/*
 * Base for UI bound to one location's state. ShowForLocation picks the location and replaces the
 * subclass's subscription from GetSubscriber. A subscription is made only while the object is
 * active in the hierarchy and is tied to the component's lifetime by AddTo.
 */
using System;
using UniRx;
using Zenject;
using MelleVel.Common.Base;
using MelleVel.State;
using MelleVel.State.Elements;

namespace MelleVel.Scenes.Game.Elements.UI
{
    public abstract class BaseLocationComponent : BaseComponent
    {
        protected IDisposable Subscriber
        {
            get;
            set;
        }

        protected GrowLocationState CurrentLocationState
        {
            get;
            set;
        }

        protected abstract IDisposable GetSubscriber(GrowLocationState LocationState);

        public void ShowForLocation(GrowLocationState LocationState = null)
        {
            // An explicit location always wins. Passing null keeps the previously chosen one, and
            // the player's current location is used only when none was chosen yet.
            if (LocationState == null && CurrentLocationState == null)
            {
                LocationState = PlayerStateManager.CurrentLocationState;
            }

            if (LocationState != null) {
                CurrentLocationState = LocationState;    
            }

            if (gameObject.activeInHierarchy)
            {
                if(Subscriber != null)
                {
                    Subscriber.Dispose();
                }

                Subscriber = GetSubscriber(CurrentLocationState).AddTo(this);
            }
        }

        protected PlayerStateManager PlayerStateManager { get; private set; }
        [Inject]
        public void Construct(PlayerStateManager playerStateManager)
        {
            PlayerStateManager = playerStateManager;
        }
    }
}
