// Stand-in for UniRx (legacy flavour): its own IObservable/IObserver, Unit, disposables and Subscribe.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace UniRx
{
    public interface IObservable<T> { IDisposable Subscribe(IObserver<T> observer); }

    public interface IObserver<T>
    {
        void OnNext(T value);
        void OnError(Exception error);
        void OnCompleted();
    }

    /// <summary>
    /// Has no == or != operators, unlike UniRx's Unit, so comparisons go through Equals.
    /// </summary>
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default => default;
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer) ?? Disposable.Empty;
    }

    // Stops passing anything on after the first OnError/OnCompleted.
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;
        bool stopped;
        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted) { this.onNext = onNext; this.onError = onError; this.onCompleted = onCompleted; }
        public void OnNext(T value) { if (!stopped) onNext(value); }
        public void OnError(Exception error) { if (stopped) return; stopped = true; onError(error); }
        public void OnCompleted() { if (stopped) return; stopped = true; onCompleted(); }
        internal static readonly Action<Exception> Throw = e => ExceptionDispatchInfo.Capture(e).Throw();
        internal static readonly Action Nop = () => { };
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new ActionDisposable(null);
        public static IDisposable Create(Action disposeAction) => new ActionDisposable(disposeAction);
    }

    internal sealed class ActionDisposable : IDisposable
    {
        Action action;
        public ActionDisposable(Action action) { this.action = action; }
        public void Dispose() { var a = action; action = null; a?.Invoke(); }
    }

    // Holds one subscription at a time; a replaced or late-set one is disposed.
    internal sealed class SerialDisposable : IDisposable
    {
        /// <summary>
        /// No lock guards current here, unlike UniRx's SerialDisposable, so Set and Dispose must be
        /// called from one thread.
        /// </summary>
        IDisposable current;
        public bool IsDisposed { get; private set; }
        public void Set(IDisposable d)
        {
            if (IsDisposed) { d?.Dispose(); return; }
            var old = current;
            current = d;
            old?.Dispose();
        }
        public void Dispose() { if (IsDisposed) return; IsDisposed = true; var c = current; current = null; c?.Dispose(); }
    }

    public sealed class CompositeDisposable : IDisposable
    {
        /// <summary>
        /// A plain List with no lock, whereas UniRx's CompositeDisposable synchronises its
        /// operations and also implements ICollection&lt;IDisposable&gt;, which this class does
        /// not.
        /// </summary>
        readonly List<IDisposable> items = new List<IDisposable>();
        public bool IsDisposed { get; private set; }
        public int Count => items.Count;

        public void Add(IDisposable item)
        {
            if (item == null) return;
            if (IsDisposed) item.Dispose();
            else items.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            if (!items.Remove(item)) return false;
            item.Dispose();
            return true;
        }

        public void Clear()
        {
            var old = items.ToArray();
            items.Clear();
            foreach (var d in old) d.Dispose();
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Clear();
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) =>
            source.Subscribe(new AnonymousObserver<T>(_ => { }, AnonymousObserver<T>.Throw, AnonymousObserver<T>.Nop));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new AnonymousObserver<T>(onNext, AnonymousObserver<T>.Throw, AnonymousObserver<T>.Nop));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            source.Subscribe(new AnonymousObserver<T>(onNext, onError, AnonymousObserver<T>.Nop));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) =>
            source.Subscribe(new AnonymousObserver<T>(onNext, AnonymousObserver<T>.Throw, onCompleted));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext) =>
            source.Subscribe(x => onNext(x, state));
        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext, Action<Exception, TState> onError) =>
            source.Subscribe(x => onNext(x, state), e => onError(e, state));
        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext, Action<Exception, TState> onError, Action<TState> onCompleted) =>
            source.Subscribe(x => onNext(x, state), e => onError(e, state), () => onCompleted(state));
    }
}
