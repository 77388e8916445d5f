// Stand-in for UniRx (legacy flavour): frame-driven factories, the operators the game uses,
// MainThreadDispatcher, ObservableWWW and ObserveEveryValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Triggers;

namespace UniRx
{
    // Runs per-frame steps after each frame's Update (EngineHost.OnFrame); a step returning false is dropped.
    // A step added during a frame first runs on the next frame.
    internal static class FrameLoop
    {
        class Item { public int frame; public Func<bool> step; }
        static readonly List<Item> items = new List<Item>();
        // Work posted from other threads, with the session it was posted for (EngineHost.Session).
        static readonly Queue<(Action<object> Action, object State, object Session)> posts = new Queue<(Action<object>, object, object)>();

        static void Hook()
        {
            // Re-hooked on each use, so EngineHost.Reset cannot drop it; under the lock, as Post comes from
            // worker threads and two interleaved re-hooks would hook Tick twice (timers at double speed).
            lock (posts) { EngineHost.OnFrame -= Tick; EngineHost.OnFrame += Tick; }
        }

        // The frame count going back means EngineHost.Reset ran: steps from before it are dropped.
        static int lastFrame;
        static void DropStale()
        {
            if (Time.frameCount < lastFrame) items.Clear();
            lastFrame = Time.frameCount;
        }

        internal static void Add(Func<bool> step)
        {
            DropStale();
            items.Add(new Item { frame = Time.frameCount, step = step });
            Hook();
        }

        internal static void Post(Action<object> action, object state)
        {
            var session = EngineHost.Session;
            if (!EngineHost.IsCurrentSession(session)) { Drop(action); return; }
            lock (posts) posts.Enqueue((action, state, session));
            Hook();
        }

        // What an ended session posts ends with it. A device's threads end with its process; here a thread that
        // waits for its post (on a wait handle the work would have set) is let go instead, without the work.
        static void Drop(Action<object> action)
        {
            if (action.Target == null) return;
            foreach (var f in action.Target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (f.GetValue(action.Target) is System.Threading.EventWaitHandle wait) wait.Set();
        }

        static void Tick()
        {
            DropStale();
            while (true)
            {
                (Action<object> Action, object State, object Session) p;
                lock (posts) { if (posts.Count == 0) break; p = posts.Dequeue(); }
                if (!EngineHost.IsCurrentSession(p.Session)) { Drop(p.Action); continue; }
                try { p.Action(p.State); }
                catch (Exception e) { Debug.LogException(e); }
            }
            int frame = Time.frameCount;
            foreach (var item in items.ToArray())
            {
                if (item.frame == frame) continue;
                bool keep;
                try { keep = item.step(); }
                catch (Exception e) { keep = false; Debug.LogException(e); }
                if (!keep) items.Remove(item);
            }
        }
    }

    public static class Observable
    {
        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);
        static IObserver<T> Observer<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) => new AnonymousObserver<T>(onNext, onError, onCompleted);

        // Emits 0 once dueTime of game time has passed, then completes (or goes on every period).
        public static IObservable<long> Timer(TimeSpan dueTime) => TimerCore(dueTime.TotalSeconds, null, () => Time.deltaTime);
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => TimerCore(dueTime.TotalSeconds, period.TotalSeconds, () => Time.deltaTime);
        public static IObservable<long> TimerFrame(int dueTimeFrameCount) => TimerCore(dueTimeFrameCount, null, () => 1);
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, int periodFrameCount) => TimerCore(dueTimeFrameCount, periodFrameCount, () => 1);

        static IObservable<long> TimerCore(double due, double? period, Func<double> step) => Create<long>(o =>
        {
            bool stop = false;
            double waited = 0, wait = due;
            long n = 0;
            FrameLoop.Add(() =>
            {
                if (stop) return false;
                waited += step();
                if (waited < wait) return true;
                o.OnNext(n++);
                if (period == null) { stop = true; o.OnCompleted(); return false; }
                waited = 0;
                wait = period.Value;
                return !stop;
            });
            return Disposable.Create(() => stop = true);
        });

        public static IObservable<Unit> NextFrame() => Create<Unit>(o =>
        {
            bool stop = false;
            FrameLoop.Add(() =>
            {
                if (!stop) { o.OnNext(Unit.Default); o.OnCompleted(); }
                return false;
            });
            return Disposable.Create(() => stop = true);
        });

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Create<T>(o => source.Subscribe(Observer<T>(x => { if (predicate(x)) o.OnNext(x); }, o.OnError, o.OnCompleted)));

        public static IObservable<T> First<T>(this IObservable<T> source) => FirstCore(source, false);
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source) => FirstCore(source, true);
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => FirstCore(source.Where(predicate), false);
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate) => FirstCore(source.Where(predicate), true);

        static IObservable<T> FirstCore<T>(IObservable<T> source, bool orDefault) => Create<T>(o =>
        {
            var sub = new SerialDisposable();
            bool done = false;
            sub.Set(source.Subscribe(Observer<T>(
                x => { if (done) return; done = true; o.OnNext(x); o.OnCompleted(); sub.Dispose(); },
                e => { done = true; o.OnError(e); },
                () =>
                {
                    if (done) return;
                    done = true;
                    if (!orDefault) { o.OnError(new InvalidOperationException("sequence is empty")); return; }
                    o.OnNext(default(T));
                    o.OnCompleted();
                })));
            return sub;
        });

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Create<T>(o =>
        {
            var all = new CompositeDisposable();
            int left = sources.Length;
            if (left == 0) o.OnCompleted();
            foreach (var s in sources)
                all.Add(s.Subscribe(Observer<T>(o.OnNext, e => { o.OnError(e); all.Dispose(); }, () => { if (--left == 0) o.OnCompleted(); })));
            return all;
        });

        // Emits the latest new value once per interval of game time.
        public static IObservable<T> Sample<T>(this IObservable<T> source, TimeSpan interval) => Create<T>(o =>
        {
            T latest = default(T);
            bool has = false, done = false, stop = false;
            double waited = 0;
            var sub = source.Subscribe(Observer<T>(x => { latest = x; has = true; }, e => { stop = true; o.OnError(e); }, () => done = true));
            FrameLoop.Add(() =>
            {
                if (stop) return false;
                waited += Time.deltaTime;
                if (waited < interval.TotalSeconds) return true;
                waited = 0;
                if (has) { has = false; o.OnNext(latest); }
                if (done) { stop = true; o.OnCompleted(); }
                return !stop;
            });
            return Disposable.Create(() => { stop = true; sub.Dispose(); });
        });

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Create<T>(o =>
        {
            var all = new CompositeDisposable();
            bool done = false;
            all.Add(other.Subscribe(Observer<TOther>(_ => { if (done) return; done = true; o.OnCompleted(); all.Dispose(); }, e => { done = true; o.OnError(e); all.Dispose(); }, () => { })));
            if (!done)
                all.Add(source.Subscribe(Observer<T>(x => { if (!done) o.OnNext(x); },
                    e => { done = true; o.OnError(e); all.Dispose(); },
                    () => { done = true; o.OnCompleted(); all.Dispose(); })));
            return all;
        });

        // Completes when the target is next disabled (at once if it is already destroyed).
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component target) => source.TakeUntil(ObservableEnableTrigger.OnDisableOf(target == null ? null : target.gameObject));
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, GameObject target) => source.TakeUntil(ObservableEnableTrigger.OnDisableOf(target));

        public static IObservable<T> Repeat<T>(this IObservable<T> source) => RepeatCore(source, false, null);
        // Like Repeat, but stops when the source completes without having sent a value.
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source) => RepeatCore(source, true, null);
        public static IObservable<T> RepeatUntilDisable<T>(this IObservable<T> source, Component target) => RepeatCore(source, false, target == null ? null : target.gameObject, true);
        public static IObservable<T> RepeatUntilDisable<T>(this IObservable<T> source, GameObject target) => RepeatCore(source, false, target, true);

        // Resubscribes whenever the source completes. A source that completes while being subscribed
        // is resubscribed on the next frame rather than in a tight loop.
        static IObservable<T> RepeatCore<T>(IObservable<T> source, bool safe, GameObject until, bool hasUntil = false) => Create<T>(o =>
        {
            bool stop = false, gotNext = false, running = false, again = false;
            var current = new SerialDisposable();
            IDisposable stopper = null;
            if (hasUntil)
                stopper = ObservableEnableTrigger.OnDisableOf(until).Subscribe(_ => { if (stop) return; stop = true; current.Dispose(); o.OnCompleted(); });
            Action run = null;
            run = () =>
            {
                if (running) { again = true; return; }
                if (stop) return;
                if (hasUntil && until == null) { stop = true; o.OnCompleted(); return; }
                running = true;
                gotNext = false;
                current.Set(source.Subscribe(Observer<T>(
                    x => { gotNext = true; o.OnNext(x); },
                    e => { stop = true; o.OnError(e); },
                    () =>
                    {
                        if (stop) return;
                        if (safe && !gotNext) { stop = true; o.OnCompleted(); return; }
                        run();
                    })));
                running = false;
                if (again && !stop) { again = false; FrameLoop.Add(() => { run(); return false; }); }
            };
            run();
            return Disposable.Create(() => { stop = true; current.Dispose(); stopper?.Dispose(); });
        });
    }

    public static class ObserveExtensions
    {
        // Sends the current value, then each change seen once per frame; completes when the source is destroyed.
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector) where TSource : class =>
            Observable.Create<TProperty>(o =>
            {
                Func<bool> gone = () => source is UnityEngine.Object u ? u == null : source == null;
                if (gone()) { o.OnCompleted(); return Disposable.Empty; }
                var comparer = EqualityComparer<TProperty>.Default;
                bool stop = false;
                var last = propertySelector(source);
                o.OnNext(last);
                FrameLoop.Add(() =>
                {
                    if (stop) return false;
                    if (gone()) { o.OnCompleted(); return false; }
                    var v = propertySelector(source);
                    if (!comparer.Equals(v, last)) { last = v; o.OnNext(v); }
                    return !stop;
                });
                return Disposable.Create(() => stop = true);
            });
    }

    // Runs posted work (from any thread) on the main thread at the next frame.
    public static class MainThreadDispatcher
    {
        public static bool isQuitting => EngineHost.HasQuit;
        public static void Post(Action<object> action, object state) => FrameLoop.Post(action, state);
    }

    public class WWWErrorException : Exception
    {
        public WWW WWW { get; }
        public string RawErrorMessage { get; }
        public WWWErrorException(WWW www) : base(www.error) { WWW = www; RawErrorMessage = www.error; }
    }

    public static class ObservableWWW
    {
        // Sends the response text once the request is done, or a WWWErrorException.
        public static IObservable<string> Get(string url) => Observable.Create<string>(o =>
        {
            var www = new WWW(url);
            bool stop = false;
            FrameLoop.Add(() =>
            {
                if (stop) return false;
                if (!www.isDone) return true;
                stop = true;
                if (!string.IsNullOrEmpty(www.error)) o.OnError(new WWWErrorException(www));
                else { o.OnNext(www.text); o.OnCompleted(); }
                return false;
            });
            // Disposing only stops the per-frame check, and the WWW is left to run on. UniRx's
            // ObservableWWW.Get is different: it wraps the request in a using block, so the WWW is
            // disposed when the subscription is cancelled.
            return Disposable.Create(() => stop = true);
        });
    }
}
