/*
 * On Start, saves the object's scale, sets it to zero, and on the next frame tweens it back with
 * LeanTween, using easeType and an optional delay. When the tween ends, aEx_RemoveFromParent is
 * called on this component.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class FadeInViaScaleAnimation : MonoBehaviour {
        public float duration = 1f;
        public LeanTweenType easeType = LeanTweenType.easeSpring;
        public Func<float> getDelayInSeconds;

        public void Start() {
            Action onComplete = delegate {
                this.aEx_RemoveFromParent( false );

            };

            var targetScale = transform.localScale;

            // A zero scale skips the animation and leaves the component in place.
            if (targetScale.magnitude > 0) {
                this.execOnNextFrame( delegate {
                    // The object may be destroyed before the scheduled frame arrives.
                    if (this == null) {
                        return;
                    }
                    var a = LeanTween.scale( gameObject, targetScale, duration ).setEase( easeType ).setOnComplete( onComplete );
                    if (getDelayInSeconds != null) {
                        a.setDelay( getDelayInSeconds() );
                    }
                } );
                // The zeroing runs before the scheduled tween, because execOnNextFrame waits at
                // least until the end of the frame.
                transform.localScale = new Vector3();
            }
        }
    }
}
