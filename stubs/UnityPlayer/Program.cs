// Stand-in for the Unity player (the host program): starts a start class of the app, runs frames in real time,
// prints the active UI as a numbered tree and turns typed commands into input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    const float FrameSeconds = 1f / 30f;
    static readonly BlockingCollection<string> commands = new BlockingCollection<string>();
    static List<GameObject> numbered = new List<GameObject>();

    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: UnityPlayer START [args]   (START: a MonoBehaviour class, classes joined by +, or Namespace.Class.Method)");
            return 2;
        }
        // Unlike the Unity player, which opens the first scene of the build, this host takes its
        // start from the first argument and looks it up among the app's classes in the assembly
        // that holds IntentFilter.
        var app = typeof(IntentFilter).Assembly;
        var start = args[0];
        // Classes joined by '+' go on one object, as a scene object holds several scripts; they wake up together.
        var types = start.Split('+').Select(n => app.GetType(n)).ToArray();
        if (types.All(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t)))
        {
            var go = new GameObject(types[0].Name);
            go.SetActive(false);
            foreach (var t in types) go.AddComponent(t);
            go.SetActive(true);
        }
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
        // Each frame gets the real time since the previous frame as its delta, then the loop
        // sleeps to hold about 30 frames a second; the Unity player paces frames by vsync or
        // Application.targetFrameRate instead.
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
            case "wait": waitUntil = now + F(parts[1]); break;
            case "click":
                var go = Target(parts[1]);
                var cover = UnityStub.Pointer.CoveredBy(go);
                if (cover != null) Console.WriteLine("element " + parts[1] + " is covered (by " + cover.name + ")");
                else if (go.transform is RectTransform) UnityStub.Pointer.Click(go); else UnityStub.Pointer.TapAt(OnScreen(go));
                break;
            case "tap": case "press": case "move":
                var p = new Vector2(F(parts[1]), F(parts[2]));
                if (parts[0] == "tap") UnityStub.Pointer.TapAt(p); else if (parts[0] == "press") UnityStub.Pointer.PressAt(p); else UnityStub.Pointer.MoveTo(p);
                break;
            case "release": UnityStub.Pointer.ReleaseAt(Input.mousePosition); break;
            case "type": UnityStub.Pointer.Type(Target(parts[1]), parts.Length > 2 ? parts[2] : ""); break;
            case "choose": UnityStub.Pointer.Choose(Target(parts[1]), int.Parse(parts[2])); break;
            case "drag":
                var d = parts[2].Split(' ');
                var from = UnityStub.Pointer.CenterOf(Target(parts[1]));
                UnityStub.Pointer.Drag(Target(parts[1]), from, from + new Vector2(F(d[0]), F(d[1])), 5);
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
            case "scroll": UnityStub.InputFeed.Scroll(F(parts[1])); break;
            case "gyro":
                var e = command.Substring(5).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(F).ToArray();
                SystemInfo.supportsGyroscope = true;
                UnityStub.InputFeed.SetGyro(Quaternion.Euler(e[0], e[1], e[2]));
                break;
            default: Console.WriteLine("commands: print, click N, type N TEXT, choose N K, drag N DX DY, tap X Y, press X Y, move X Y, release, scroll D, gyro X Y Z, key NAME, intent DATA, clipboard TEXT, wait SECONDS, quit"); break;
        }
        return true;
    }

    static float F(string v) => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);

    static GameObject Target(string n) => numbered[int.Parse(n)];

    // The active UI: every canvas, top sort order last, as a numbered, indented tree.
    static void Print()
    {
        var nodes = UnityStub.UiTree.List();
        numbered = nodes.Select(n => n.GameObject).ToList();
        for (int i = 0; i < nodes.Count; i++)
            Console.WriteLine(new string(' ', nodes[i].Depth * 2) + i + ": " + Kind(nodes[i].Kind) + UnityStub.UiTree.Line(nodes[i]).Replace("\n", " / "));
        if (nodes.Count == 0) Console.WriteLine("(no UI)");
        // Objects in the scene that take pointer events, where the main camera shows them (screen pixels).
        var cam = Camera.main;
        foreach (var c in cam == null ? new Collider[0] : UnityEngine.Object.FindObjectsOfType<Collider>())
        {
            if (!c.enabled || !c.gameObject.activeInHierarchy || c.GetComponent<UnityEngine.EventSystems.IEventSystemHandler>() == null) continue;
            var s = cam.WorldToScreenPoint(c.bounds.center);
            if (s.z <= 0 || s.x < 0 || s.y < 0 || s.x > Screen.width || s.y > Screen.height) continue;
            numbered.Add(c.gameObject);
            var size = cam.WorldToScreenPoint(c.bounds.max) - cam.WorldToScreenPoint(c.bounds.min);
            Console.WriteLine((numbered.Count - 1) + ": [world] " + c.gameObject.name + " at " + (int)s.x + " " + (int)s.y + " size " + (int)Math.Abs(size.x) + " " + (int)Math.Abs(size.y));
        }
    }
    static Vector2 OnScreen(GameObject go) { var s = Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center); return new Vector2(s.x, s.y); }

    static string Kind(UnityStub.UiKind k) => k == UnityStub.UiKind.Text ? "" : k == UnityStub.UiKind.PointerTarget ? "[touch] " : "[" + k.ToString().ToLowerInvariant() + "] ";
}
