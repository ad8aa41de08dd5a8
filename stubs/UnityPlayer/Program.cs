// Stand-in for the Unity player (the host program): starts a start class of the app, runs frames in real time,
// prints the active UI as a numbered tree and turns typed commands into input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    const float FrameSeconds = 1f / 30f;
    static readonly BlockingCollection<string> commands = new BlockingCollection<string>();
    static List<GameObject> numbered = new List<GameObject>();

    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: UnityPlayer START [args]   (START: a MonoBehaviour class or Namespace.Class.Method)");
            return 2;
        }
        var app = typeof(IntentFilter).Assembly;
        var start = args[0];
        var type = app.GetType(start);
        if (type != null && typeof(MonoBehaviour).IsAssignableFrom(type))
            new GameObject(type.Name).AddComponent(type);
        else
        {
            int dot = start.LastIndexOf('.');
            var owner = dot > 0 ? app.GetType(start.Substring(0, dot)) : null;
            var method = owner?.GetMethod(start.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Console.Error.WriteLine("no start class or static method named " + start);
                return 2;
            }
            UnityStub.Engine.RunOnMainThread(() => method.Invoke(null, null));
        }
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = System.Diagnostics.Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!UnityStub.Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            UnityStub.Engine.Step((float)(now - last));
            last = now;
            if (now >= waitUntil && commands.TryTake(out var command))
            {
                Console.WriteLine("> " + command);
                try { if (!Run(command.Trim(), now, ref waitUntil)) break; }
                catch (Exception e) { Console.WriteLine("command failed: " + e.Message); }
            }
            double sleep = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        return 0;
    }

    static bool Run(string command, double now, ref double waitUntil)
    {
        var parts = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        switch (parts[0])
        {
            case "quit": return false;
            case "print": case "screen": Print(); break;
            case "wait": waitUntil = now + double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture); break;
            case "click": UnityStub.Pointer.Click(Target(parts[1])); break;
            case "type":
                var input = Target(parts[1]).GetComponent<InputField>();
                input.text = parts.Length > 2 ? parts[2] : "";
                input.onEndEdit.Invoke(input.text);
                break;
            case "choose":
                Target(parts[1]).GetComponent<Dropdown>().value = int.Parse(parts[2]);
                break;
            case "drag":
                var d = parts[2].Split(' ');
                var from = ScreenPoint(Target(parts[1]));
                UnityStub.Pointer.Drag(Target(parts[1]), from, from + new Vector2(float.Parse(d[0]), float.Parse(d[1])), 5);
                break;
            case "key":
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true);
                UnityStub.InputFeed.Key(key, true);
                UnityStub.Engine.Step(FrameSeconds);
                UnityStub.InputFeed.Key(key, false);
                break;
            case "intent":
                var filter = GameObject.Find("IntentFilter");
                if (filter == null) Console.WriteLine("no IntentFilter object");
                else filter.SendMessage("OnIntentFilter", command.Substring(7).Trim());
                break;
            case "clipboard": GUIUtility.systemCopyBuffer = command.Substring(10); break;
            default: Console.WriteLine("commands: print, click N, type N TEXT, choose N K, drag N DX DY, key NAME, intent DATA, clipboard TEXT, wait SECONDS, quit"); break;
        }
        return true;
    }

    static GameObject Target(string n) => numbered[int.Parse(n)];

    static Vector2 ScreenPoint(GameObject go)
    {
        var rt = go.GetComponent<RectTransform>();
        if (rt == null) return new Vector2(Screen.width / 2f, Screen.height / 2f);
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return (corners[0] + corners[2]) / 2f;
    }

    // The active UI: every canvas, top sort order last, as an indented tree of what a user sees and can touch.
    static void Print()
    {
        numbered = new List<GameObject>();
        var canvases = UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.gameObject.activeInHierarchy && (c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null))
            .OrderBy(c => c.sortingOrder).ToList();
        foreach (var canvas in canvases) Print(canvas.transform, 0);
        if (canvases.Count == 0) Console.WriteLine("(no UI)");
    }

    static void Print(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var go = t.gameObject;
        string line = null;
        var group = go.GetComponentInParent<CanvasGroup>();
        bool faded = group != null && group.alpha <= 0f;
        if (faded) return;
        if (go.GetComponent<InputField>() is InputField input) line = "[input] \"" + input.text + "\"" + (input.text == "" && input.placeholder is Text ph ? " (" + ph.text + ")" : "");
        else if (go.GetComponent<Dropdown>() is Dropdown dd) line = "[dropdown] " + string.Join(" | ", dd.options.Select((o, i) => (i == dd.value ? "*" : "") + i + ":" + o.text));
        else if (go.GetComponent<Toggle>() is Toggle toggle) line = "[" + (toggle.isOn ? "x" : " ") + "] " + Texts(go);
        else if (go.GetComponent<Button>() is Button button) line = "[button" + (button.interactable ? "" : ", off") + "] " + Texts(go);
        else if (go.GetComponents<Component>().Any(c => c is IPointerClickHandler || c is IPointerDownHandler || c is IDragHandler) && !HasControls(t)) line = "[touch] " + Texts(go);
        bool leaf = line != null;
        if (line == null && go.GetComponent<Text>() is Text text && text.enabled && !string.IsNullOrWhiteSpace(text.text)) line = "\"" + text.text.Replace("\n", " / ") + "\"";
        else if (line == null && go.GetComponent<Image>() is Image image && image.enabled && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) line = "<" + image.sprite.name + ">";
        if (line != null)
        {
            string number = leaf ? numbered.Count + ": " : "";
            if (leaf) numbered.Add(go);
            Console.WriteLine(new string(' ', depth * 2) + number + line);
        }
        if (leaf && !(go.GetComponent<ScrollRect>() != null)) { foreach (Transform child in t) if (HasControls(child)) Print(child, depth + 1); return; }
        foreach (Transform child in t) Print(child, depth + (line != null ? 1 : 0));
    }

    static bool HasControls(Transform t) => t.GetComponentsInChildren<Selectable>().Length > 0;

    static string Texts(GameObject go) => string.Join(" ", go.GetComponentsInChildren<Text>().Where(x => x.enabled && !string.IsNullOrWhiteSpace(x.text)).Select(x => x.text.Replace("\n", " / ")).Take(3))
        + (go.GetComponentsInChildren<Image>().Select(i => i.sprite).FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.name)) is Sprite s2 ? " <" + s2.name + ">" : "");
}
