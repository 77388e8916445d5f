// Stand-in for UnityEngine.Events (engine runtime): listener lists that UI components raise.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> mCalls = new List<Delegate>();

        public void RemoveAllListeners() { mCalls.Clear(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { mCalls.Add(call); }

        public void RemoveListener(UnityAction call) { mCalls.Remove(call); }

        // Runs a copy of the list, so listeners may add or remove listeners while it runs.
        public void Invoke()
        {
            foreach (UnityAction call in mCalls.ToArray())
                call();
        }
    }
}
