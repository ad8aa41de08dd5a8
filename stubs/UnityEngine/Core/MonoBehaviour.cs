// Stand-in for the Unity engine: MonoBehaviour (lifecycle by reflection, coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStub;

namespace UnityEngine
{
    // The lifecycle methods a script type declares (any visibility, inherited ones included).
    internal sealed class Callbacks
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Callbacks> s_cache = new Dictionary<Type, Callbacks>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static bool AnyFixed;
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus, OnApplicationQuit;

        public static Callbacks Of(Type t)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue(t, out var c)) return c;
                c = new Callbacks
                {
                    Awake = Find(t, "Awake", 0), OnEnable = Find(t, "OnEnable", 0), Start = Find(t, "Start", 0), Update = Find(t, "Update", 0),
                    LateUpdate = Find(t, "LateUpdate", 0), FixedUpdate = Find(t, "FixedUpdate", 0), OnDisable = Find(t, "OnDisable", 0),
                    OnDestroy = Find(t, "OnDestroy", 0), OnApplicationPause = Find(t, "OnApplicationPause", 1),
                    OnApplicationFocus = Find(t, "OnApplicationFocus", 1), OnApplicationQuit = Find(t, "OnApplicationQuit", 0),
                };
                if (c.FixedUpdate != null) AnyFixed = true;
                return s_cache[t] = c;
            }
        }
        public static MethodInfo Find(Type t, string name, int args)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((t, name, args), out var m)) return m;
                for (var ty = t; m == null && ty != null && ty != typeof(MonoBehaviour); ty = ty.BaseType)
                    foreach (var mi in ty.GetMethods(All))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && (args < 0 ? mi.GetParameters().Length <= 1 : mi.GetParameters().Length == args)) { m = mi; break; }
                return s_methods[(t, name, args)] = m;
            }
        }
        public static MethodInfo FindMessage(Type t, string name) => Find(t, name, -1);
        // Sends a no-argument engine message to every script on the given objects.
        public static void Notify(IEnumerable<GameObject> gos, string name)
        {
            foreach (var g in new List<GameObject>(gos))
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed) mb.Call(Find(mb.GetType(), name, 0));
        }
    }

    public partial class MonoBehaviour
    {
        internal Callbacks m_cb;
        internal Callbacks cb => m_cb ?? (m_cb = Callbacks.Of(GetType()));
        internal bool m_awoken, m_started, m_live;
        public bool useGUILayout { get; set; } = true;

        internal object Call(MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
            catch (Exception e) { Debug.LogException(e, this); }
            return null;
        }

        internal void Sync()
        {
            if (m_destroyed || m_go == null) return;
            bool goActive = m_go.activeInHierarchy;
            if (goActive && !m_awoken)
            {
                m_awoken = true; Call(cb.Awake);
                AppMessage(cb.OnApplicationPause, false);
                if (m_destroyed) return;
                goActive = m_go.activeInHierarchy;
            }
            bool should = goActive && m_enabled;
            if (should != m_live)
            {
                m_live = should;
                Call(should ? cb.OnEnable : cb.OnDisable);
            }
            if (!goActive) StopAllCoroutines();
        }

        internal void Teardown(bool destroy)
        {
            if (m_destroyed) return;
            if (!destroy) { if (m_live) { m_live = false; Call(cb.OnDisable); } return; }
            StopAllCoroutines(); CancelInvoke();
            if (m_awoken) Call(cb.OnDestroy);
            m_destroyed = true;
        }

        internal void AppMessage(MethodInfo m, object arg) { if (m != null && !m_destroyed) Call(m, m.GetParameters().Length == 1 ? new[] { arg } : null); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_go == null || !m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.s_coroutines.Add(c);
            c.Advance();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Callbacks.FindMessage(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
            if (r == null) return null;
            var c = StartCoroutine(r);
            if (c != null) c.method = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.s_coroutines) if (c.owner == this && c.root == routine) c.done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Engine.s_coroutines) if (c.owner == this && c.method == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.s_coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddInvoke(methodName, time, repeatRate);
        void AddInvoke(string name, float time, float rate)
        {
            if (m_destroyed) return;
            Engine.s_invokes.Add(new Engine.Invocation { target = this, name = name, at = Time.time + Math.Max(0, time), rate = rate });
        }
        public void CancelInvoke() { foreach (var v in Engine.s_invokes) if (v.target == this) v.done = true; }
        public void CancelInvoke(string methodName) { foreach (var v in Engine.s_invokes) if (v.target == this && v.name == methodName) v.done = true; }
        public bool IsInvoking() => Engine.s_invokes.Exists(v => v.target == this && !v.done);
        public bool IsInvoking(string methodName) => Engine.s_invokes.Exists(v => v.target == this && !v.done && v.name == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public partial class ScriptableObject
    {
        public ScriptableObject() { }
        internal bool m_awoken;
        internal void Created()
        {
            var cb = Callbacks.Of(GetType());
            m_awoken = true;
            Call(cb.Awake); Call(cb.OnEnable);
        }
        void Call(MethodInfo m)
        {
            if (m == null) return;
            try { m.Invoke(this, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException, this); }
        }
        internal override void OnStubDestroy()
        {
            var cb = Callbacks.Of(GetType());
            if (m_awoken) { Call(cb.OnDisable); Call(cb.OnDestroy); }
            m_destroyed = true;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.s_assets.Add(so);
            so.Created();
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1; return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_p;
        public WaitUntil(Func<bool> predicate) { m_p = predicate; }
        public override bool keepWaiting => !m_p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_p;
        public WaitWhile(Func<bool> predicate) { m_p = predicate; }
        public override bool keepWaiting => m_p();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_done;
        Action<AsyncOperation> m_completed;
        public virtual bool isDone => m_done;
        public float progress => m_done ? 1f : Progress();
        public int priority { get; set; }
        /// <summary>
        /// allowSceneActivation and priority are stored values that nothing reads. In Unity,
        /// setting allowSceneActivation to false holds a scene load at progress 0.9 with isDone
        /// false until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        internal virtual float Progress() => 0f;
        // Marks the operation done and raises completed (call on the main thread).
        internal void Complete()
        {
            if (m_done) return;
            m_done = true;
            var c = m_completed; m_completed = null;
            if (c != null) try { c(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string method;
        internal bool done;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        float m_until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; m_stack.Push(routine); }

        internal bool Ready(Phase phase)
        {
            if (owner.m_destroyed) { done = true; return false; }
            switch (m_wait)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                // Until some script type with a FixedUpdate method has been seen,
                // WaitForFixedUpdate resumes in the ordinary Update phase. Unity resumes it after
                // each fixed step, whether or not any script defines FixedUpdate.
                case WaitForFixedUpdate _: return phase == Phase.Fixed || (phase == Phase.Update && !Callbacks.AnyFixed);
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= m_until;
                case Coroutine c: return phase == Phase.Update && c.done;
                case AsyncOperation a: return phase == Phase.Update && a.isDone;
                default: return phase == Phase.Update;
            }
        }

        internal void Advance()
        {
            m_wait = null;
            while (!done)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, owner); done = true; return; }
                if (done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator e2) { m_stack.Push(e2); continue; }
                m_wait = y;
                if (y is WaitForSeconds w) m_until = Time.time + w.m_Seconds;
                return;
            }
        }
    }
}
