/*
 * show queues a message with its font size and duration packed into a Vector2 (x the size, y the
 * seconds), and showNext displays the head of the queue only while no toast is visible. Each toast
 * is a SimpleUiScreen on a new child of the "Toasts" singleton object; a delayed callback destroys
 * it after its duration, clears current and shows the next one, so messages follow each other.
 * Calls from other threads are forwarded to the main thread, where the queue and the Unity objects
 * are handled.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleUi.UI
{
    // Short messages shown one after another at the bottom of the screen, each for its duration.
    // They do not take input.
    public static class Toast
    {
        /// <summary>
        /// Touched only on the main thread, so it has no lock.
        /// </summary>
        private static readonly Queue<KeyValuePair<string, Vector2>> pending = new Queue<KeyValuePair<string, Vector2>>();
        /// <summary>
        /// The toast on screen, or null when none is.
        /// </summary>
        private static SimpleUiScreen current;

        public static void show(string msg, int fontSize = 16, float durationSec = 1.5f)
        {
            if (!MainThread.isMainThread)
            {
                // Runs show again on the main thread with the same arguments.
                MainThread.InvokeAsync(() => show(msg, fontSize, durationSec));
                return;
            }
            pending.Enqueue(new KeyValuePair<string, Vector2>(msg, new Vector2(fontSize, durationSec)));
            showNext();
        }

        private static void showNext()
        {
            // current reads as null once its object is gone, also when it was destroyed elsewhere.
            if (current != null || pending.Count == 0)
            {
                return;
            }
            var toast = pending.Dequeue();
            var go = Singleton.aEx_GetOrAddGOSingleton("Toasts").aEx_addChild(new GameObject("Toast"));
            current = go.AddComponent<SimpleUiScreen>();
            current.show((ui, f, target) =>
            {
                // Sorting order 500 draws the toast above canvases with a lower order.
                target.GetComponent<Canvas>().sortingOrder = 500;
                var bar = target.aEx_addChild(new GameObject("ToastBar"));
                // Bar height is three times the font size: 16 gives 48.
                f.initTransformStretchBottom(bar).SetHeight(toast.Value.x * 3);
                // 70% opaque black behind the text.
                bar.AddComponent<Image>().color = new Color(0, 0, 0, 0.7f);
                var text = bar.aEx_addChild(f.newTextCaption(toast.Key, Color.white, (int) toast.Value.x));
                f.initTransformStretchStretch(text);
            });
            // The last argument is the toast's duration; when it has passed, the callback below
            // removes the toast.
            current.execOnNextFrame(() =>
            {
                // The order matters: current is cleared before showNext, which otherwise would
                // return at once.
                go.aEx_destroy();
                current = null;
                showNext();
            }, 1, 1, toast.Value.y);
        }
    }
}
