// Reports one-finger swipes that start at a screen edge, with the start and end position of the finger.
using UnityEngine;

namespace ObteTia {
    public class SingleFingerTouchGestures : MonoBehaviour {
        [Tooltip("Share of the screen size that counts as the edge")]
        public float edgeSize = 0.1f;
        public UnityEventVec2Vec2 OnWipeFromBottom = new UnityEventVec2Vec2();
        public UnityEventVec2Vec2 OnWipeFromTop = new UnityEventVec2Vec2();
        public UnityEventVec2Vec2 OnWipeFromRight = new UnityEventVec2Vec2();
        public UnityEventVec2Vec2 OnWipeFromLeft = new UnityEventVec2Vec2();
        /// <summary>
        /// Where the current touch began, in screen pixels with y counted from the bottom.
        /// </summary>
        private Vector2 start;

        void Update() {
            // Exactly one finger; with two or more the gesture is ignored.
            if (Input.touchCount != 1) return;
            var t = Input.GetTouch(0);
            if (t.phase == TouchPhase.Began) start = t.position;
            if (t.phase != TouchPhase.Ended) return;
            // The edge band in pixels: on a 1080×1920 screen with 0.1, ex = 108 and ey = 192.
            float ex = Screen.width * edgeSize, ey = Screen.height * edgeSize;
            var end = t.position;
            // A swipe must start inside a band and move more than the band width: on a 1920 high
            // screen, start y 100 and end y 400 is a bottom swipe (100 < 192, 400 > 292). Checks
            // run bottom, top, right, left, and the first match wins, so a swipe from a corner
            // reports the vertical edge.
            if (start.y < ey && end.y > start.y + ey) OnWipeFromBottom.Invoke(start, end);
            else if (start.y > Screen.height - ey && end.y < start.y - ey) OnWipeFromTop.Invoke(start, end);
            else if (start.x > Screen.width - ex && end.x < start.x - ex) OnWipeFromRight.Invoke(start, end);
            else if (start.x < ex && end.x > start.x + ex) OnWipeFromLeft.Invoke(start, end);
        }
    }
}
