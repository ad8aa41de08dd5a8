/*
 * Both transitions start a coroutine on their own component that runs the shared fade: it gets or
 * adds a CanvasGroup on the screen's object, moves its alpha linearly frame by frame, sets the end
 * value and then calls the callback. Because the coroutine belongs to the transition component,
 * disabling or destroying it before the end means the callback never runs.
 */
using System;
using System.Collections;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Transitions
{
    // Fades the new screen in over its CanvasGroup alpha, then hides the old one.
    public class DefaultFadeInTransition : MonoBehaviour, IFadeInTransition
    {
        public float durationInS = 0.2f;

        public void setupFadeInTransition(GameObject animWrapper, Pair<UiScreen, GameObject> newUi, Pair<UiScreen, GameObject> oldUi, Action invokeAfterAnimation)
        {
            // Only the new screen's object is faded, from 0 to 1.
            StartCoroutine(DefaultFadeOutTransition.fade(newUi.second, 0, 1, durationInS, invokeAfterAnimation));
        }
    }

    // Fades the closed screen out over its CanvasGroup alpha, then lets the screen destroy it.
    public class DefaultFadeOutTransition : MonoBehaviour, IFadeOutTransition
    {
        public float durationInS = 0.2f;

        public void setupFadeOutTransition(Pair<UiScreen, GameObject> ui, Action invokeAfterAnimation)
        {
            StartCoroutine(fade(ui.second, 1, 0, durationInS, invokeAfterAnimation));
        }

        /// <summary>
        /// Shared by both transitions, hence internal and static.
        /// </summary>
        internal static IEnumerator fade(GameObject ui, float from, float to, float durationInS, Action onDone)
        {
            // Without an object there is no fade, but onDone still runs at once.
            var cg = ui == null ? null : ui.aEx_GetOrAddComponent<CanvasGroup>();
            // With 0.2 s and 0.05 s frames the alpha steps through 0, 0.25, 0.5 and 0.75; a
            // duration of 0 skips the loop.
            for (float t = 0; cg != null && t < durationInS; t += Time.deltaTime)
            {
                cg.alpha = Mathf.Lerp(from, to, t / durationInS);
                yield return null;
            }
            if (cg != null)
            {
                // The loop stops before t reaches the duration, so the end value is set here.
                cg.alpha = to;
            }
            if (onDone != null)
            {
                onDone();
            }
        }
    }
}
