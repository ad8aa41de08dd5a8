// Stand-in for the Unity engine: the frame loop (virtual time) that the player and the tests drive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace UnityStub
{
    public static class Engine
    {
        public static event Action FrameStarted, FrameEnded;
        public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
        static readonly ConcurrentQueue<Action> s_queue = new ConcurrentQueue<Action>();
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_assets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<UnityEngine.Object, float>> s_destroys = new List<KeyValuePair<UnityEngine.Object, float>>();
        static float s_fixedAcc;
        static string s_root;

        internal sealed class Invocation { public MonoBehaviour target; public string name; public float at, rate; public bool done; }

        public static string RepoRoot
        {
            get
            {
                if (s_root != null) return s_root;
                var env = Environment.GetEnvironmentVariable("STUB_REPO_ROOT");
                if (!string.IsNullOrEmpty(env)) return s_root = Path.GetFullPath(env);
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj"))) return s_root = d.FullName;
                return s_root = Directory.GetCurrentDirectory();
            }
        }

        public static bool QuitRequested => Application.QuitRequested;
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == MainThreadId;

        public static void RunOnMainThread(Action a) { if (a != null) s_queue.Enqueue(a); }

        /// <summary>
        /// Unlike Unity, which measures each frame on the wall clock, a frame here lasts exactly
        /// the dt passed in, and a negative dt counts as zero, so callers decide how much time
        /// passes.
        /// </summary>
        public static void Step(float dt)
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Safe(FrameStarted);
            for (int n = s_queue.Count; n > 0 && s_queue.TryDequeue(out var a); n--) Safe(a);
            Time.Advance(dt);
            RunStarts();
            if (Callbacks.AnyFixed)
            {
                s_fixedAcc += Time.deltaTime;
                int k = 0;
                while (s_fixedAcc >= Time.fixedDeltaTime && k++ < 10)
                {
                    s_fixedAcc -= Time.fixedDeltaTime;
                    ForEach(b => b.cb.FixedUpdate, true);
                    RunCoroutines(Coroutine.Phase.Fixed);
                }
            }
            ForEach(b => b.cb.Update, true);
            RunInvokes();
            RunCoroutines(Coroutine.Phase.Update);
            RunStarts();
            ForEach(b => b.cb.LateUpdate, true);
            RunCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys(false);
            Safe(FrameEnded);
        }

        public static void Reset()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            while (s_queue.TryDequeue(out _)) { }
            // OnDisable/OnDestroy may create objects again (a singleton asked for while tearing down): repeat until none are left.
            for (int pass = 0; pass < 5 && s_objects.Count > 0; pass++)
            {
                foreach (var go in s_objects.ToArray()) if (go.transform == null || go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
                s_objects.RemoveAll(g => g.m_destroyed);
            }
            foreach (var a in s_assets.ToArray()) UnityEngine.Object.DestroyImmediate(a);
            s_objects.Clear(); s_behaviours.Clear(); s_assets.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear();
            s_fixedAcc = 0;
            Time.ResetClock();
            Application.ResetState();
            InputFeed.Reset();
        }

        // The OS pausing/resuming or focusing the app: OnApplicationPause / OnApplicationFocus on every script.
        public static void SendApplicationPause(bool paused) { foreach (var b in s_behaviours.ToArray()) if (b.m_awoken) b.AppMessage(b.cb.OnApplicationPause, paused); }
        public static void SendApplicationFocus(bool focused) { foreach (var b in s_behaviours.ToArray()) if (b.m_awoken) b.AppMessage(b.cb.OnApplicationFocus, focused); }

        internal static void Safe(Action a)
        {
            if (a == null) return;
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void RunStarts()
        {
            for (int i = 0; i < s_behaviours.Count; i++)
            {
                var b = s_behaviours[i];
                if (b.m_started || !b.m_live || b.m_destroyed) continue;
                b.m_started = true;
                var r = b.Call(b.cb.Start);
                if (r is System.Collections.IEnumerator e && !b.m_destroyed) b.StartCoroutine(e);
            }
        }

        static void ForEach(Func<MonoBehaviour, System.Reflection.MethodInfo> pick, bool needStarted)
        {
            int n = s_behaviours.Count;
            for (int i = 0; i < n && i < s_behaviours.Count; i++)
            {
                var b = s_behaviours[i];
                var m = pick(b);
                if (m == null || !b.m_live || b.m_destroyed || (needStarted && !b.m_started)) continue;
                b.Call(m);
            }
        }

        static void RunInvokes()
        {
            int n = s_invokes.Count;
            for (int i = 0; i < n && i < s_invokes.Count; i++)
            {
                var v = s_invokes[i];
                if (v.done || v.at > Time.time) continue;
                if (v.rate > 0) v.at += v.rate; else v.done = true;
                InvokeNow(v.target, v.name);
            }
            s_invokes.RemoveAll(v => v.done || v.target.m_destroyed);
        }

        static void InvokeNow(MonoBehaviour b, string name)
        {
            if (b == null || b.m_destroyed) return;
            var m = Callbacks.Find(b.GetType(), name, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return; }
            b.Call(m);
        }

        internal static void RunCoroutines(Coroutine.Phase phase)
        {
            int n = s_coroutines.Count;
            for (int i = 0; i < n && i < s_coroutines.Count; i++)
            {
                var c = s_coroutines[i];
                if (!c.done && c.Ready(phase)) c.Advance();
            }
            s_coroutines.RemoveAll(c => c.done);
        }

        internal static void RunDestroys(bool all)
        {
            float now = Time.time;
            var due = new List<UnityEngine.Object>();
            for (int i = s_destroys.Count - 1; i >= 0; i--)
                if (all || s_destroys[i].Value <= now) { due.Add(s_destroys[i].Key); s_destroys.RemoveAt(i); }
            due.Reverse();
            foreach (var o in due) UnityEngine.Object.DestroyImmediate(o);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_objects.RemoveAll(g => g.m_destroyed);
        }
    }
}
