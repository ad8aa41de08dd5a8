using System;
using System.IO;
using System.Linq;
using CaldaDor.DataModel;
using GalroLia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStub;
using Xunit;

namespace Capture;

// The capture app from its start, driven by the labels on its screens, with the server stand-in as the 360 camera.
public abstract class CaptureTest : AppTest
{
    protected string Srv => Path.Combine(dataPath, "server");

    protected CaptureTest() { ServerHost.Use(Srv); Camera(""); }

    protected void Camera(string json) => File.WriteAllText(Path.Combine(Srv, "camera.json"), "{" + json + "}");
    protected static UiNode Node(string label) => UiTree.List().LastOrDefault(n => UiTree.Describe(n) == label) ?? UiTree.List().LastOrDefault(n => UiTree.Describe(n).Contains(label));
    protected static void Click(string label)
    {
        Assert.True(RunUntil(() => Node(label) != null, 10), "no '" + label + "' on\n" + Screen());
        Pointer.Click(Node(label).GameObject);
        Frames(30);
    }
    protected static void WaitFor(string text, float s = 20) => Assert.True(RunUntil(() => Screen().Contains(text), s), "no '" + text + "' on\n" + Screen());

    protected void StartOnProjectList()
    {
        StartApp();
        Click("START");
        WaitFor("New Project");
    }
    // Logs in from the list's banner as the user would: the login page the app opened, then the redirect as an OS intent.
    protected void LogIn(string user, string role)
    {
        File.WriteAllText(Path.Combine(Srv, "users.json"), "[{\"userId\":\"" + user + "\",\"email\":\"" + user + "\",\"password\":\"pw\",\"name\":\"U\",\"roles\":[\"" + role + "\"]}]");
        Click("LOGIN");
        Assert.True(RunUntil(() => Application.OpenedUrls.Count > 0));
        Intent(Browser(Application.OpenedUrls.Last(), user, "pw"));
        Assert.True(RunUntil(() => CaldaDor.UserManager.Instance.loggedInUser != null));
    }
    protected static void StartApp() => new GameObject("JobWalkStart").AddComponent<JobWalkStart>();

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

    // A one-page PDF of 200 x 100 points.
    protected static void Pdf(string path)
    {
        var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
        var objs = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] >>" };
        var offs = objs.Select((o, i) => { int at = pdf.Length; pdf.Append(i + 1 + " 0 obj\n" + o + "\nendobj\n"); return at; }).ToList();
        int xref = pdf.Length;
        pdf.Append("xref\n0 4\n0000000000 65535 f \n" + string.Concat(offs.Select(o => o.ToString("D10") + " 00000 n \n")) + "trailer\n<< /Size 4 /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        File.WriteAllText(path, pdf.ToString());
    }

    // New project from a picked file, through the preview, up to the camera's HDR question.
    protected void NewProjectFromFile(string nextScreen = "Please choose your HDR setting")
    {
        Png("plan1.png", 80, 40);
        StartOnProjectList();
        Click("New Project");
        Click("Pick a file");
        Click("plan1");
        Click("[25179]");
        WaitFor(nextScreen);
    }

    // ... then on to the sheet screen, the sheet loaded.
    protected void NewProjectOnSheetScreen()
    {
        NewProjectFromFile();
        Click("OK");
        Click("OK");
        Assert.True(RunUntil(() => Sheet() != null), Screen());
    }

    protected static FloorplanManager Fpm => FloorplanManager.instance(false);
    protected static Slide Plan => Fpm.getCurrentFloorplan();
    protected static GameObject Sheet() => Fpm == null ? null : Fpm.getFloorplanImageGo();
    protected static Vector2 OnScreen(GameObject go, Vector3 offset = default(Vector3))
    {
        var p = UnityEngine.Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center + offset);
        return new Vector2(p.x, p.y);
    }
    // A tap on the sheet, a tenth of its width right of its centre per step, plus a world offset; the app waits 5 s between new waypoints.
    protected Slide TapSheet(int step, Vector3 offset = default(Vector3))
    {
        int n = Plan.slideNodes.Count;
        Pointer.TapAt(OnScreen(Sheet(), Sheet().transform.right * 0.1f * step + offset));
        Assert.True(RunUntil(() => Plan.slideNodes.Count > n), Screen());
        var wp = Plan.slideNodes.Last();
        Assert.True(RunUntil(() => wp.hasOneOrMoreLocalPhotos()), Screen());
        return wp;
    }
    protected static void WaitSeconds(float s) { var end = Time.time + s; while (Time.time < end) Frames(); }
}
