// Stand-in for UniRx (legacy flavour): the destroy/disable trigger components and AddTo.
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Triggers;

namespace UniRx.Triggers
{
    // Disposes what was added to it when its GameObject (or the trigger itself) is destroyed.
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        bool calledDestroy;
        readonly CompositeDisposable disposablesOnDestroy = new CompositeDisposable();

        public bool IsCalledOnDestroy => calledDestroy;

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy) disposable.Dispose();
            else disposablesOnDestroy.Add(disposable);
        }

        void OnDestroy()
        {
            if (calledDestroy) return;
            calledDestroy = true;
            disposablesOnDestroy.Dispose();
        }
    }

    // Tells its subscribers each time its GameObject is disabled.
    public class ObservableEnableTrigger : MonoBehaviour
    {
        readonly List<IObserver<Unit>> onDisable = new List<IObserver<Unit>>();

        void OnDisable()
        {
            foreach (var o in onDisable.ToArray()) o.OnNext(Unit.Default);
        }

        /// <summary>
        /// Unity's trigger also offers OnEnableAsObservable and completes both streams when it is
        /// destroyed; this stub only keeps disable observers and never sends them OnCompleted.
        /// </summary>
        public IObservable<Unit> OnDisableAsObservable() => Observable.Create<Unit>(o =>
        {
            onDisable.Add(o);
            return Disposable.Create(() => onDisable.Remove(o));
        });

        // A destroyed or missing target counts as disabled at once.
        internal static IObservable<Unit> OnDisableOf(GameObject go)
        {
            if (go == null)
                return Observable.Create<Unit>(o => { o.OnNext(Unit.Default); o.OnCompleted(); return Disposable.Empty; });
            var trigger = go.GetComponent<ObservableEnableTrigger>();
            if (trigger == null) trigger = go.AddComponent<ObservableEnableTrigger>();
            return trigger.OnDisableAsObservable();
        }
    }
}

namespace UniRx
{
    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null) { disposable.Dispose(); return disposable; }
            return disposable.AddTo(gameObjectComponent.gameObject);
        }

        // Disposed when the GameObject is destroyed.
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }
    }
}
