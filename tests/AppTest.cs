using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using UnityStub;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Base of the tests: a fresh engine and data folder for each test, and frames in virtual time.
public abstract class AppTest : IDisposable
{
    protected readonly string dataPath;

    protected AppTest()
    {
        Environment.SetEnvironmentVariable("STUB_REPO_ROOT", Path.GetDirectoryName(Path.GetDirectoryName(SourceFile())));
        dataPath = Path.Combine(Path.GetTempPath(), "apptest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("STUB_DATA_PATH", dataPath);
        // No request leaves this machine: a closed local port until a test starts the server stand-in.
        Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:9");
        // The device as the player starts it by default: a desktop, no camera image, no scene field values; a test sets what it needs.
        foreach (var v in new[] { "STUB_PLATFORM", "STUB_WEBCAM_IMAGE", "STUB_SCENE_FIELDS" }) Environment.SetEnvironmentVariable(v, null);
        Engine.Reset();
        ResetDeviceList();
        // The progress overlay keeps its tasks in static fields too: one left running by the last test would show on this one's screen.
        ((System.Collections.IDictionary)Static(typeof(RenraVo.SimpleUi.Util.ProgressScreen), "tasks").GetValue(null)).Clear();
        Static(typeof(RenraVo.SimpleUi.Util.ProgressScreen), "lastText").SetValue(null, null);
    }

    static System.Reflection.FieldInfo Static(Type t, string name) => t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

    // The app keeps the device's project list in a static field, loaded once per process.
    protected static void ResetDeviceList() => Static(typeof(ZentaFen.ProjectStatusManager), "projectsList").SetValue(null, null);

    static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = null) => path;

    // What the screen shows, one line a UI element.
    protected static string Screen() => string.Join("\n", UiTree.List().Select(UiTree.Line));

    // The browser's part: asks the server stand-in for the page the app opened (posting the form, if one is given); the address it redirects to, or null.
    protected static string Browser(string page, string userId = null, string password = null)
    {
        var u = new Uri(page);
        var req = new HttpRequestMessage(userId == null ? HttpMethod.Get : HttpMethod.Post, Environment.GetEnvironmentVariable("STUB_SERVER") + u.PathAndQuery);
        if (userId != null) req.Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["userId"] = userId, ["password"] = password });
        req.Headers.Host = u.Host;
        using (var c = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            return c.Send(req).Headers.Location?.OriginalString;
    }

    // A session for the demo user through the code's own email/password login (once the server stand-in is up).
    protected static void LogIn()
    {
        CaldaDor.HoloRestHelper.loginWithEmailPw("demo@example.com", "demo", (ok, u) => { if (ok) CaldaDor.UserManager.Instance.setLoggedInUser(u); });
        Xunit.Assert.True(RunUntil(() => CaldaDor.UserManager.Instance.loggedInUser != null));
    }

    // On a project list: Online Projects, the project's box, Download, full or layout only; waits until the device has it synced.
    protected static void Download(string name, bool full = true)
    {
        foreach (var label in new[] { "Online Projects", name, "Download", full ? "Download full project" : "Download project layout" })
        {
            UiNode n = null;
            Xunit.Assert.True(RunUntil(() => (n = UiTree.List().LastOrDefault(x => UiTree.Describe(x) == label)) != null), "no '" + label + "' on\n" + Screen());
            Pointer.Click(label == name ? n.GameObject.GetComponentInChildren<UnityEngine.UI.Toggle>().gameObject : n.GameObject);
            Frames(10);
        }
        Xunit.Assert.True(RunUntil(() => ZentaFen.ProjectStatusManager.getTours().Any(p => p.first.name == name && p.first.isStatusSynced()), 30));
    }

    // The OS handing the app an intent (a redirect back to the app, a file).
    protected static void Intent(string data) => GameObject.Find("IntentFilter").SendMessage("OnIntentFilter", data);

    public virtual void Dispose()
    {
        ResetDeviceList();
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }

    protected static void Frames(int count = 1, float dt = 1f / 30f)
    {
        for (int i = 0; i < count; i++) Engine.Step(dt);
    }

    // Runs frames (letting background threads work between them) until the condition holds.
    protected static bool RunUntil(Func<bool> done, float seconds = 20f)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.UtcNow > end) return false;
            Engine.Step(1f / 30f);
            Thread.Sleep(5);
        }
        return true;
    }

    protected static void PressKey(KeyCode key)
    {
        InputFeed.Key(key, true);
        Frames();
        InputFeed.Key(key, false);
        Frames();
    }
}
