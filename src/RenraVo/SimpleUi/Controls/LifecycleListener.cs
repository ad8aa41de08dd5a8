using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    // Calls back when its object starts, is enabled (resumed), disabled (paused) and destroyed.
    public class LifecycleListener : MonoBehaviour {
        private Action onResume, onPause, onDestroy, onStart;
        private bool started;
        public Action taskOnEnable;

        // onResume first runs at Start (after the screen that set it up is built and the old one is hidden),
        // then on each enable; on an already started listener onResume and onStart also run at once.
        public void setup(Action onResume = null, Action onPause = null, Action onDestroy = null, Action onStart = null) {
            this.onResume = onResume;
            this.onPause = onPause;
            this.onDestroy = onDestroy;
            this.onStart = onStart;
            if (started && isActiveAndEnabled && onResume != null) onResume();
            if (started && onStart != null) onStart();
        }

        private void Start() {
            started = true;
            if (onResume != null) onResume();
            if (onStart != null) onStart();
        }

        private void OnEnable() {
            if (started && onResume != null) onResume();
            if (taskOnEnable != null) taskOnEnable();
        }

        private void OnDisable() {
            if (onPause != null) onPause();
        }

        private void OnDestroy() {
            if (onDestroy != null) onDestroy();
        }
    }
}
