/*
 * Fires longPressEvents once per press, when a press lasts longer than longPressDuration and stays
 * within maxClickPosDeltaInDp. Fires longPressEndedEvents on every pointer up. A dragStartTime of
 * -1 means idle. A press is checked each Update against Input.mousePosition. OnDrag can check it
 * against the pointer's hovered object. Pointer exit and pointer up return the component to idle.
 */
using System.Linq;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Commands {
    public class OnLongPressCommand : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {
        public float longPressDuration = 0.5f;
        public UnityActionV2 longPressEvents = new UnityActionV2();
        public UnityActionV2 longPressEndedEvents = new UnityActionV2();
        public float maxClickPosDeltaInDp = 20;
        public bool forceBiggerHitbox;

        private float dragStartTime = -1;
        private Vector2 dragStartPos;

        public void OnEnable() {
            this.setupForInputSystemIfNeeded(forceBiggerHitbox);
        }

        public void OnPointerDown( PointerEventData eventData ) {
            // Only the first down after a reset starts the timer.
            if (dragStartTime < 0) {
                dragStartTime = Time.time;
            }

            dragStartPos = eventData.position;
        }

        public void OnDrag( PointerEventData eventData ) {
            if (dragStartTime > 0) {
                checkForLongClick(eventData.position, eventData.pointerEnter);
            }
        }

        private void Update() {
            if (dragStartTime > 0) {
                // With no object given, the off-button test is skipped, so only time and distance
                // decide.
                checkForLongClick(Input.mousePosition, null);
            }
        }

        private void checkForLongClick( Vector2 pos, GameObject objUnderFinger ) {

            //! If user is dragging finger away from button, ignore it (so that user can cancel)
            if (objUnderFinger != null && objUnderFinger != gameObject) {
                resetLongPressTimer();
                return;
            }

            if (Time.time - dragStartTime > longPressDuration) {
                // The timer is cleared before firing, so a press triggers at most once. For
                // example, down at 2.0 s with duration 0.5, an Update at 2.6 s fires if the
                // movement is 20 dp or less.
                resetLongPressTimer();
                // Because the timer is already cleared, a multi-touch cancels the press instead of
                // retrying it.
                if (Input.touchCount > 1) {
                    return;
                }

                var delta = Vector2.Distance(dragStartPos, pos);

                var deltaDp = delta.PixelToDp();
                if (deltaDp > maxClickPosDeltaInDp) {
                    return;
                }
                longPressEvents.InvokeIfNotNull();
            }
        }

        /// <summary>
        /// Leaving the object stops the timer but does not raise longPressEndedEvents.
        /// </summary>
        public void OnPointerExit( PointerEventData eventData ) {
            //! In case user has dragged finger off the button, stop longpress timer check
            resetLongPressTimer();
        }

        private void resetLongPressTimer() {
            dragStartTime = -1;
        }

        public void OnPointerUp( PointerEventData eventData ) {
            resetLongPressTimer();
            // Ended events fire on every release, whether or not a long press fired.
            longPressEndedEvents.InvokeIfNotNull();
        }
    }
}
