/*
 * Base for the project-list tests. Each test gets a server folder under dataPath and label-based
 * helpers to click, type and read the rows of the pooled scroll list. Start launches the capture
 * app to its list, while Seed and EditOnServer put projects into the server's JSON files or change
 * them there. Dispose sets reachability back to a local network, because a test may change it.
 */
using System;
using System.IO;
using System.Linq;
using CaldaDor;
using UnityEngine;
using UnityStub;
using Xunit;

namespace CaptureList;

// The capture app's project list from its start, with the server stand-in; projects are seeded on the server as its uploads leave them.
public abstract class ListTest : AppTest
{
    protected string Srv => Path.Combine(dataPath, "server");
    protected string Projects => Path.Combine(dataPath, "Zenterio", "Projects");

    /// <summary>
    /// The server is pointed at Srv in the constructor, before any test can start the app.
    /// </summary>
    protected ListTest() { ServerHost.Use(Srv); }
    public override void Dispose() { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; base.Dispose(); }

    /// <summary>
    /// An exact match of the description wins; otherwise a prefix match is used, and with several
    /// matches the last node in UiTree order is taken.
    /// </summary>
    protected static UiNode Node(string label) => UiTree.List().LastOrDefault(n => UiTree.Describe(n) == label) ?? UiTree.List().LastOrDefault(n => UiTree.Describe(n).StartsWith(label));
    protected static void WaitFor(string text, float s = 20) => Assert.True(RunUntil(() => Screen().Contains(text), s), "no '" + text + "' on\n" + Screen());
    protected static void Click(string label)
    {
        // Click waits up to 10 seconds for the label, then runs 10 frames so the click's effects
        // are on screen before the next step.
        Assert.True(RunUntil(() => Node(label) != null, 10), "no '" + label + "' on\n" + Screen());
        Pointer.Click(Node(label).GameObject);
        Frames(10);
    }
    protected static void ClickIcon(string sprite) => Click("[" + sprite + "]");
    protected static void Type(string text) { Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, text); Frames(10); }
    // A list row as the screen shows it: its texts and status icon.
    protected static string Row(string name)
    {
        // Only buttons whose description equals the name count; null means the row is not shown,
        // which tests use to detect a removed project.
        var n = UiTree.List().FirstOrDefault(x => x.Kind == UiKind.Button && UiTree.Describe(x) == name);
        return n == null ? null : UiTree.Line(n);
    }
    /// <summary>
    /// Rows keeps the buttons below the root (Depth above 0) inside a PooledScrollRectV2, in UiTree
    /// order, which is the order tests compare for newest first.
    /// </summary>
    protected static string[] Rows() => UiTree.List().Where(n => n.Kind == UiKind.Button && n.Depth > 0 && n.GameObject.GetComponentInParent<RenraVo.SimpleUi.UI.ListUi.PooledScrollRectV2>() != null).Select(UiTree.Describe).ToArray();

    protected void Start()
    {
        new GameObject("JobWalkStart").AddComponent<GalroLia.JobWalkStart>();
        // The app opens either on a START screen or straight on the list, so both are accepted.
        Assert.True(RunUntil(() => Node("START") != null || Node("Online Projects") != null));
        if (Node("START") != null) Click("START");
        WaitFor("Online Projects");
    }

    // Seeds a project with a sheet and one 360 scene on the server.
    protected TourSeed Seed(string id, string name, string owner = "demo@example.com")
    {
        var s = new TourSeed(Srv);
        // Every seeded project gets the same single "Hall" scene and fixed values, so seeded
        // projects differ only in id, name and owner.
        s.Scene("Hall", Color.green, 0, 60, 0.5f, 0.5f, new DateTime(2024, 1, 1));
        s.Save(id, name, 1000, owner);
        return s;
    }

    protected void EditOnServer(string id, Action<Newtonsoft.Json.Linq.JObject> edit)
    {
        // The whole project JSON is read, changed by the callback and written back; tests use this
        // to make online changes, such as a later modifiedAt or a deleted flag.
        var f = Path.Combine(Srv, "projects", id + ".json");
        var r = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(f));
        edit(r);
        File.WriteAllText(f, r.ToString());
    }
}
