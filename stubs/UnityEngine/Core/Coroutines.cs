// Stand-in for UnityEngine (engine runtime): coroutines, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal string mMethodName;
        internal bool mDone;
        internal object mWait;         // what the routine last yielded
        internal int mYieldFrame;
        internal double mResumeTime;
        internal Coroutine mChild;     // started for a yielded IEnumerator
        internal Coroutine mWaiter;    // the coroutine waiting for this one to end

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> mPredicate;
        public WaitUntil(Func<bool> predicate) { mPredicate = predicate; }
        public override bool keepWaiting { get { return !mPredicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> mPredicate;
        public WaitWhile(Func<bool> predicate) { mPredicate = predicate; }
        public override bool keepWaiting { get { return mPredicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        protected bool mIsDone;
        protected float mProgress;

        public virtual bool isDone { get { return mIsDone; } }
        public virtual float progress { get { return mProgress; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A plain event here, so a handler added after Finish is never called, while Unity calls a
        /// handler added after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        /// <summary>Marks the operation finished and fires completed.</summary>
        protected internal void Finish()
        {
            if (mIsDone) return;
            mIsDone = true;
            mProgress = 1f;
            try { completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }

        internal void SetProgress(float p) { mProgress = p; }
    }

    /// <summary>The running coroutines; advanced by EngineHost each frame.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> sRunning = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { mOwner = owner, mRoutine = routine, mMethodName = methodName };
            sRunning.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in sRunning.ToArray())
            {
                if (c.mOwner == (object)owner && !c.mDone && match(c)) Finish(c);
            }
        }

        internal static void Clear() { sRunning.Clear(); }

        static void Finish(Coroutine c)
        {
            c.mDone = true;
            sRunning.Remove(c);
            if (c.mChild != null && !c.mChild.mDone) Finish(c.mChild);
        }

        // Runs the routine until it yields something that has to be waited for.
        static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try { more = c.mRoutine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.mDone) return;
                if (!more)
                {
                    Finish(c);
                    // The engine resumes a waiting coroutine in the frame its inner one ends.
                    var waiter = c.mWaiter;
                    if (waiter != null && !waiter.mDone && (waiter.mChild == c || waiter.mWait == c)) Advance(waiter);
                    return;
                }
                var w = c.mRoutine.Current;
                c.mWait = w;
                c.mYieldFrame = EngineHost.sFrame;
                c.mChild = null;
                if (w is WaitForSeconds ws) c.mResumeTime = EngineHost.sTime + ws.mSeconds;
                else if (w is Coroutine inner)
                {
                    if (inner.mDone) continue;
                    inner.mWaiter = c;
                }
                else if (w is IEnumerator e && !(w is CustomYieldInstruction))
                {
                    var child = new Coroutine { mOwner = c.mOwner, mRoutine = e, mWaiter = c };
                    sRunning.Add(child);
                    Advance(child);
                    if (child.mDone) continue;
                    c.mChild = child;
                }
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            int frame = EngineHost.sFrame;
            switch (c.mWait)
            {
                case WaitForSeconds _: return frame > c.mYieldFrame && EngineHost.sTime >= c.mResumeTime;
                case WaitForEndOfFrame _: return false;
                case Coroutine other: return other.mDone;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return frame > c.mYieldFrame && !cy.keepWaiting;
                case IEnumerator _: return c.mChild == null || c.mChild.mDone;
                default: return frame > c.mYieldFrame;
            }
        }

        internal static void RunFrame()
        {
            foreach (var c in sRunning.ToArray())
            {
                if (c.mDone) continue;
                bool ready;
                try { ready = Ready(c); }
                catch (Exception e) { Debug.LogException(e); Finish(c); continue; }
                if (ready) Advance(c);
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (var c in sRunning.Where(x => x.mWait is WaitForEndOfFrame).ToArray())
            {
                if (!c.mDone) Advance(c);
            }
        }
    }
}
