/*
 * Each LateUpdate counts the children that are active, have a RectTransform and are not excluded
 * by a LayoutElement with ignoreLayout, then anchors each one at the center and sets it on the
 * circle, stepping clockwise from startAngle. placeInCenter sets that exclusion flag and centers
 * the child once, so the loop leaves it alone. Layout is redone every frame, so size and
 * activation changes follow at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Controls {
    // Places the active children evenly on a circle around the center of this rect. Children
    // marked with placeInCenter stay in the middle.
    public class RadialLayoutGroup : MonoBehaviour {
        // Radius in pixels; a negative value takes the largest circle that fits the rect.
        public float radius = -1;
        /// <summary>
        /// In degrees, counter-clockwise from the right; 90 puts the first child at the top.
        /// </summary>
        public float startAngle = 90;

        public static void placeInCenter(GameObject child) {
            // ignoreLayout is also what makes isOnCircle skip this child.
            child.aEx_GetOrAddComponent<LayoutElement>().ignoreLayout = true;
            var rt = child.aEx_GetOrAddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
        }

        void LateUpdate() {
            var rect = ((RectTransform) transform).rect;
            int count = 0;
            foreach (Transform c in transform) {
                if (isOnCircle(c)) count++;
            }
            // With no children on the circle there is nothing to place.
            if (count == 0) return;
            float r = radius;
            if (r < 0) {
                float childSize = 0;
                foreach (Transform c in transform) {
                    // Only the widest child's width counts; heights are not considered.
                    if (isOnCircle(c)) childSize = Mathf.Max(childSize, ((RectTransform) c).rect.width);
                }
                // Keeps the widest child inside the rect: a 400×300 rect with a 60 wide child
                // gives 150 - 30 = 120; a child wider than the rect gives 0.
                r = Mathf.Max(0, Mathf.Min(rect.width, rect.height) / 2 - childSize / 2);
            }
            int i = 0;
            foreach (Transform c in transform) {
                if (!isOnCircle(c)) continue;
                // Children are spread in sibling order: with 4 and startAngle 90 the angles are
                // 90, 0, -90 and -180, which is top, right, bottom, left.
                float a = (startAngle - 360f * i++ / count) * Mathf.Deg2Rad;
                var rt = (RectTransform) c;
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
                // With pivot and anchors at the center, the position is the child's center
                // relative to the rect's center.
                rt.anchoredPosition = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
        }

        private static bool isOnCircle(Transform c) {
            // activeSelf, not activeInHierarchy, decides; children without a RectTransform are
            // skipped.
            if (!c.gameObject.activeSelf || !(c is RectTransform)) return false;
            var le = c.GetComponent<LayoutElement>();
            return le == null || !le.ignoreLayout;
        }
    }
}
