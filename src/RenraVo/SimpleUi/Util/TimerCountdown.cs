using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public static class TimerCountdown {
        // The remaining share of durationSec from now on (game time): 1 at the start, exactly 0 once over.
        public static Func<float> newTimeCounter2(float durationSec) {
            var start = Time.time;
            return () => {
                if (durationSec <= 0) return 0f;
                return Mathf.Clamp01(1f - (Time.time - start) / durationSec);
            };
        }
    }
}
