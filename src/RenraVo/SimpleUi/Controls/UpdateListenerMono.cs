using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    // Calls onUpdate once per frame while enabled.
    public class UpdateListenerMono : MonoBehaviour {
        public Action onUpdate;

        void Update() {
            if (onUpdate != null) {
                onUpdate();
            }
        }
    }
}
