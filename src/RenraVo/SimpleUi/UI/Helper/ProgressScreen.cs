using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Util
{
    // Progress overlay for running tasks. Each task reports its percent under its own key; at 100
    // it is done. The overlay shows while any task runs, with their mean progress and the latest
    // text, and blocks input while a task asks for it.
    public class ProgressScreen : UiScreen
    {
        private class TaskState
        {
            public int percent;
            public bool blocking;
            public string text;
        }

        private static readonly Dictionary<string, TaskState> tasks = new Dictionary<string, TaskState>();
        private static string lastText;
        private Slider bar;
        private Text label;
        private CanvasGroup canvasGroup;
        private Image backdrop;

        public static void showProgress(string taskKey, int percent = 0, bool blockUserInput = false, string text = null)
        {
            // Kept in the order reported, whichever thread reports; only the screen waits for the main thread.
            lock (tasks)
            {
                if (percent >= 100)
                {
                    tasks.Remove(taskKey);
                }
                else
                {
                    tasks[taskKey] = new TaskState { percent = Mathf.Max(0, percent), blocking = blockUserInput, text = text };
                    if (text != null)
                    {
                        lastText = text;
                    }
                }
            }
            MainThread.Invoke(refresh);
        }

        private static void refresh()
        {
            lock (tasks) refreshTasks();
        }

        private static void refreshTasks()
        {
            var ui = SimpleUiScreen.getOrAddScreen("ProgressScreen");
            var screen = ui.getCurrentUiModifier<ProgressScreen>();
            if (tasks.Count == 0)
            {
                lastText = null;
                if (screen != null)
                {
                    ui.clearHistory();
                }
                // With no screen left, its back key handling stops too.
                ui.enabled = false;
                return;
            }
            if (screen == null || screen.bar == null)
            {
                ui.clearHistory();
                screen = new ProgressScreen();
                ui.show(screen);
            }
            screen.bar.value = (float) tasks.Values.Average(t => t.percent);
            screen.label.text = lastText ?? "Please wait...";
            bool blocking = tasks.Values.Any(t => t.blocking);
            screen.canvasGroup.blocksRaycasts = blocking;
            screen.backdrop.color = new Color(0, 0, 0, blocking ? 0.3f : 0);
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.GetComponent<Canvas>().sortingOrder = 300;
            canvasGroup = target.GetComponent<CanvasGroup>();
            // Covers the whole screen, so a blocking task catches every click.
            backdrop = target.aEx_GetOrAddComponent<Image>();
            // Progress ends by itself; the back key does not close it.
            target.AddComponent<OnCancelListener>().onCancel = () => false;
            var box = target.aEx_addChild(new GameObject("ProgressBox"));
            f.initTransformStretchBottom(box).SetHeight(f.defaultElementHeight * 2);
            box.AddComponent<Image>().color = f.colorTransparent;
            var panel = box.aEx_addChild(f.newVerticalPanel(f.defaultSpacing, f.defaultPadding));
            f.initTransformStretchStretch(panel);
            label = panel.aEx_addChild(f.newText("Please wait...")).GetComponent<Text>();
            label.color = Color.white;
            bar = panel.aEx_addChild(f.newProgressBar(0, f.colorAccent)).GetComponent<Slider>();
        }
    }
}
