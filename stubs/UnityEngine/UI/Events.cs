// Stand-in for the Unity engine: UnityEvent and UnityAction (UnityEngine.Events).
using System;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);
    public delegate void UnityAction<T0, T1, T2>(T0 a, T1 b, T2 c);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected void Remove(Delegate d) { int i = calls.LastIndexOf(d); if (i >= 0) calls.RemoveAt(i); }
        public void RemoveAllListeners() { calls.Clear(); }
        /// <summary>
        /// Always 0, since listeners here exist only from AddListener; Unity counts the listeners
        /// set up in the Inspector.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
        internal int ListenerCount { get { return calls.Count; } }
    }
    [Serializable] public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) { Add(a); }
        public void RemoveListener(UnityAction a) { Remove(a); }
        public void Invoke() { foreach (var d in calls.ToArray()) ((UnityAction)d)(); }
    }
    [Serializable] public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) { Add(a); }
        public void RemoveListener(UnityAction<T0> a) { Remove(a); }
        public void Invoke(T0 a) { foreach (var d in calls.ToArray()) ((UnityAction<T0>)d)(a); }
    }
    [Serializable] public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> a) { Add(a); }
        public void RemoveListener(UnityAction<T0, T1> a) { Remove(a); }
        public void Invoke(T0 a, T1 b) { foreach (var d in calls.ToArray()) ((UnityAction<T0, T1>)d)(a, b); }
    }
    [Serializable] public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> a) { Add(a); }
        public void RemoveListener(UnityAction<T0, T1, T2> a) { Remove(a); }
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var d in calls.ToArray()) ((UnityAction<T0, T1, T2>)d)(a, b, c); }
    }
    [Serializable] public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> a) { Add(a); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> a) { Remove(a); }
        public void Invoke(T0 a, T1 b, T2 c, T3 d) { foreach (var x in calls.ToArray()) ((UnityAction<T0, T1, T2, T3>)x)(a, b, c, d); }
    }
}
