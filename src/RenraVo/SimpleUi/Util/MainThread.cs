using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // Runs actions on the Unity main thread (a queue that its Update works off) and hosts main-thread helpers.
    public class MainThread : MonoBehaviour {
        private static MainThread instance;
        // The thread that created the instance (Unity's main thread); 0 until then.
        private static int mainThreadId;
        private static readonly Queue<Action> actions = new Queue<Action>();

        public static bool isReady { get { return instance != null; } }
        // Known once the instance exists; before that no thread counts as the main thread.
        public static bool isMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; } }

        // Must first be called on the main thread.
        public static MainThread getInstance() {
            if (instance == null) {
                instance = Singleton.instance<MainThread>(true);
            }
            return instance;
        }

        // Queued for the next Update of the instance, also when called on the main thread.
        public static void InvokeAsync(Action action) {
            if (action == null) return;
            lock (actions) actions.Enqueue(action);
        }

        // Runs now when on the main thread, else queued for the next frame.
        public static void Invoke(Action action) {
            if (action == null) return;
            if (isMainThread) action(); else InvokeAsync(action);
        }

        public void execAfterXSec(float seconds, Action action) {
            this.execOnNextUpdate(action, 1, 1, seconds);
        }

        // A MainThread object placed in the scene is the instance.
        private void Awake() {
            if (instance == null) instance = this;
            if (instance == this) mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        // What was queued before this Update runs now; what it queues runs in the next frame.
        private void Update() {
            int n;
            lock (actions) n = actions.Count;
            for (; n > 0; n--) {
                Action a;
                lock (actions) a = actions.Dequeue();
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // The app ends with it: what is still queued is dropped.
        private void OnDestroy() {
            if (instance == this) {
                instance = null;
                mainThreadId = 0;
                lock (actions) actions.Clear();
            }
        }
    }
}
