// Stand-in for UnityEngine (engine runtime): Component, Behaviour and MonoBehaviour (coroutines, Invoke).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }

        public Transform transform { get { return mGameObject?.transform; } }

        public override string name
        {
            get { return mGameObject != null ? mGameObject.name : base.name; }
            set { if (mGameObject != null) mGameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

        public T[] GetComponentsInParent<T>() { return mGameObject.GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive) { return mGameObject.GetComponentsInParent<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                EngineHost.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken, mStarted, mEnableSent;
        internal Action mFixedUpdate, mUpdate, mLateUpdate;

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutineNamed(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = FindMethod(methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return StartCoroutineNamed(routine, methodName);
        }

        Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mDestroyed || mGameObject == null || !mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.mRoutine == routine); }

        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.mMethodName == methodName); }

        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        public void Invoke(string methodName, float time)
        {
            var m = FindMethod(methodName);
            // A method that is not found makes the call do nothing when the timer fires, while
            // Unity logs an error there.
            EngineHost.AddTimer(this, time, 0f, () => m?.Invoke(this, null), methodName);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var m = FindMethod(methodName);
            EngineHost.AddTimer(this, time, Math.Max(repeatRate, 0.0001f), () => m?.Invoke(this, null), methodName);
        }

        public void CancelInvoke() { EngineHost.CancelTimers(this, null); }

        public void CancelInvoke(string methodName) { EngineHost.CancelTimers(this, methodName); }

        public bool IsInvoking() { return EngineHost.HasTimer(this, null); }

        public bool IsInvoking(string methodName) { return EngineHost.HasTimer(this, methodName); }

        MethodInfo FindMethod(string methodName)
        {
            for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) return m;
                }
            }
            return null;
        }
    }
}
