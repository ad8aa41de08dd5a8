/*
 * Fires onClick only for a press that passes every filter: a single touch, the pointer still over
 * this object, a duration between minClickDurInSec and maxClickDurInSec, and movement within
 * maxClickPosDelta dp.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.Commands {
    public class OnClickCommand : MonoBehaviour, IPointerDownHandler, IPointerClickHandler {

        public float maxClickDurInSec = 0.2f;
        public float maxClickPosDelta = 3f;
        public UnityAction<PointerEventData> onClick;
        public bool triggerInStereoMode = true;
        public bool forceBiggerHitbox;
        public float minClickDurInSec;

        private float clickDownTime = -1;
        private Vector2 pointerDownPos;

        public void OnEnable() {
            this.setupForInputSystemIfNeeded(forceBiggerHitbox);
        }

        public void OnPointerDown( PointerEventData eventData ) {
            // A clickDownTime of -1 means no press is pending. Only the first down after a reset
            // sets the time.
            if (clickDownTime < 0) {
                clickDownTime = Time.time;
            }

            pointerDownPos = eventData.position;
        }

        public void OnPointerClick( PointerEventData eventData ) {
            var clickDur = Time.time - clickDownTime;
            // The time is cleared before the filters run, so a rejected click never carries its
            // start into the next one.
            clickDownTime = -1;

            if (onClick != null) {
                if (Input.touchCount > 1) {
                    return;
                }
                if (eventData.pointerEnter != gameObject) {
                    return;
                }
                // With the defaults (min 0, max 0.2 s), a 0.3 s press is rejected.
                if (clickDur < minClickDurInSec || clickDur > maxClickDurInSec) {
                    return;
                }
                var moveDelta = Vector2.Distance(pointerDownPos, eventData.position);
                // Pixels are converted to dp so the limit does not depend on screen density.
                moveDelta = moveDelta.PixelToDp();
                if (moveDelta > maxClickPosDelta) {
                    return;
                }

                onClick(eventData);
            } 
        }

    }
}
