using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    // Reports the new parent whenever this object is moved under another parent.
    public class OnParentChangeListener : MonoBehaviour {
        public Action<GameObject> onParentChange;
        private Transform lastParent;

        void OnTransformParentChanged() {
            checkParent();
        }

        // Polled too, so a change is seen even where no parent-changed message is sent.
        void Update() {
            checkParent();
        }

        private void checkParent() {
            var parent = transform.parent;
            if (parent == lastParent) {
                return;
            }
            lastParent = parent;
            if (parent != null && onParentChange != null) {
                onParentChange(parent.gameObject);
            }
        }
    }
}
