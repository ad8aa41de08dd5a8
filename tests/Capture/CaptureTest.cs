using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Capture;

// The capture app from its start, driven by labels on the screen, with the server stand-in as the 360 camera.
public abstract class CaptureTest : AppTest
{
    protected string Srv => Path.Combine(dataPath, "server");

    protected CaptureTest() { ServerHost.Use(Srv); }

    protected static string Screen() => string.Join("\n", UiTree.List().Select(UiTree.Describe));
    protected static UiNode Node(string label) => UiTree.List().LastOrDefault(n => UiTree.Describe(n) == label) ?? UiTree.List().LastOrDefault(n => UiTree.Describe(n).Contains(label));
    protected static void Click(string label)
    {
        Assert.True(RunUntil(() => Node(label) != null, 10), "no '" + label + "' on\n" + Screen());
        Pointer.Click(Node(label).GameObject);
        Frames(60);
    }
    protected static void WaitFor(string text, float s = 20) => Assert.True(RunUntil(() => Screen().Contains(text), s), "no '" + text + "' on\n" + Screen());

    protected void StartOnProjectList()
    {
        new GameObject("JobWalkStart").AddComponent<GalroLia.JobWalkStart>();
        Click("START");
        WaitFor("New Project");
    }

    protected string Png(string name, int w, int h)
    {
        var t = new Texture2D(w, h);
        var px = t.GetPixels();
        for (int i = 0; i < px.Length; i++) px[i] = i % w < w / 2 ? Color.white : Color.blue;
        t.SetPixels(px);
        var path = Path.Combine(dataPath, name);
        File.WriteAllBytes(path, t.EncodeToPNG());
        return path;
    }
}
