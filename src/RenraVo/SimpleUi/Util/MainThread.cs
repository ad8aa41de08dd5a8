using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // Runs actions on the Unity main thread (through the engine's main-thread queue) and hosts main-thread helpers.
    public class MainThread : MonoBehaviour {
        private static MainThread instance;

        public static bool isReady { get { return instance != null; } }
        public static bool isMainThread { get { return UnityStub.Engine.IsMainThread; } }

        // Must first be called on the main thread.
        public static MainThread getInstance() {
            if (instance == null) {
                instance = Singleton.instance<MainThread>(true);
            }
            return instance;
        }

        // Queued for the start of the next frame, also when called on the main thread.
        public static void InvokeAsync(Action action) {
            UnityStub.Engine.RunOnMainThread(action);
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
        }

        private void OnDestroy() {
            if (instance == this) instance = null;
        }
    }
}
