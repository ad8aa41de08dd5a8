/*
 * Drives the offline viewer and the player's project list from their start against a server kept
 * as files. Each test seeds users and tours, adds the start component and acts by clicking
 * labelled controls and waiting for screen text. Logging in goes through the login page the app
 * opens, and its redirect comes back as an intent. The tests check the project's archiving state
 * in its server record, the files under the device's projects folder and the logged-in user.
 */
using System;
using System.IO;
using System.Linq;
using CaldaDor;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Offline;

// The offline viewer (UcAfterLife.AfterLifeStart) and the player's project list (CaldaDor.UI.HoloPlayerListStart) against the server stand-in.
public class OfflineTests : AppTest
{
    string Server => Path.Combine(dataPath, "server");

    public OfflineTests()
    {
        // Writes users demo and ann, each with its name as password. LogIn relies on that.
        ServerHost.Use(Server);
        File.WriteAllText(Path.Combine(Server, "users.json"), "[" + string.Join(",", new[] { "demo", "ann" }.Select(u =>
            $"{{\"userId\":\"{u}@example.com\",\"email\":\"{u}@example.com\",\"password\":\"{u}\",\"name\":\"{u}\",\"roles\":[\"user_role_basic\"]}}")) + "]");
    }

    static bool Shows(string text) => RunUntil(() => Screen().Contains(text));
    /// <summary>
    /// Scroll and text nodes are skipped so a caption with the same label is not clicked instead of
    /// its control. This gives null until the control appears.
    /// </summary>
    static UiNode Control(string label) => UiTree.List().FirstOrDefault(n => n.Kind != UiKind.Scroll && n.Kind != UiKind.Text && UiTree.Describe(n) == label);
    /// <summary>
    /// Waits for the control. On a timeout the message lists the whole UI tree, then it asserts
    /// that the click landed.
    /// </summary>
    static void Click(string label) { Assert.True(RunUntil(() => Control(label) != null), label + "\n" + string.Join("\n", UiTree.List())); Assert.True(Pointer.Click(Control(label).GameObject)); }
    static Holobuilder Viewer() => UnityEngine.Object.FindObjectOfType<Holobuilder>();
    /// <summary>
    /// Waits until the viewer holds the project with that id and has an active slide.
    /// </summary>
    static bool ViewerShows(string id) => RunUntil(() => Viewer() != null && Viewer().project?.id == id && Viewer().activeSlide != null);
    static void Back() { PressKey(KeyCode.Escape); Frames(10); }
    // Back leaves full screen first, then closes the viewer.
    static void CloseViewer() { for (int i = 0; i < 3 && Viewer() != null; i++) Back(); Assert.Null(Viewer()); }
    string Record(string id) => File.ReadAllText(Path.Combine(Server, "projects", id + ".json"));

    // A two-scene tour uploaded by owner, in the given archiving state.
    void Tour(string id, string name, string owner = "demo@example.com", string state = null)
    {
        var t = new TourSeed(Server);
        t.Scene("Lobby", Color.blue, 0, 60, 0.3f, 0.4f, new DateTime(2024, 1, 1));
        t.Scene("Hall", Color.green, 1, 60, 0.6f, 0.5f, new DateTime(2024, 1, 2));
        t.Save(id, name, 1000, owner);
        // Save writes the record without a state. The state is patched in afterwards, and null
        // leaves the record as written.
        var r = JObject.Parse(Record(id));
        if (state != null) r["project"]["archivingState"] = state;
        File.WriteAllText(Path.Combine(Server, "projects", id + ".json"), r.ToString());
    }

    // The user logs in on the login page the app opened; the OS hands the redirect back as an intent.
    static void LogIn(string user, int pagesBefore = 0)
    {
        // Waits for a page beyond the pagesBefore already opened, so a second login uses the new
        // page and not the earlier one.
        Assert.True(RunUntil(() => Application.OpenedUrls.Count > pagesBefore));
        // Completes the login with the user's address and password, which is the user name as
        // seeded in users.json.
        Intent(Browser(Application.OpenedUrls.Last(), user + "@example.com", user));
    }

    static void StartOffline() { new GameObject("AfterLife").AddComponent<UcAfterLife.AfterLifeStart>(); Assert.True(Shows("Trying to connect")); }

    [Fact]
    public void SplashLogsInDownloadsTheArchivedProjectWithProgressAndOpensIt()
    {
        Tour("1001", "Old Site", state: "ARCHIVED_READY_TO_DOWNLOAD");
        StartOffline();
        LogIn("demo");
        Assert.True(Shows("Downloading your ZenteRio Project: Old Site"));
        Assert.True(ViewerShows("1001"));
        Assert.True(File.Exists(Path.Combine(dataPath, "Zenterio", "Projects", "1001", "slides.json")));
        // The download moves the server record from ready to downloaded.
        Assert.True(RunUntil(() => Record("1001").Contains("ARCHIVED_DOWNLOADED")));
    }

    [Fact]
    public void WithNoReadyProjectTheUserLogsInAsAnotherUserWhoseProjectDownloads()
    {
        // Demo's only project is already downloaded, so demo has nothing waiting. Ann has one
        // ready.
        Tour("1001", "Done", state: "ARCHIVED_DOWNLOADED");
        Tour("1002", "Ann Site", "ann@example.com", "ARCHIVED_READY_TO_DOWNLOAD");
        StartOffline();
        LogIn("demo");
        Assert.True(Shows("None of your projects are waiting to be downloaded"));
        Assert.Contains("Logged in as demo@example.com", Screen());
        // Counted before switching users, so LogIn waits for the next login page.
        int pages = Application.OpenedUrls.Count;
        Click("[25179]"); // the message covers the screen until it is closed
        Click("Login as different user");
        LogIn("ann", pages);
        Assert.True(ViewerShows("1002"));
        Assert.Equal("ann@example.com", UserManager.Instance.loggedInUser.mailAddress);
    }

    [Fact]
    public void OfflineListAddsByShareLinkOpensAndRemovesFromTheDevice()
    {
        Tour("1003", "Site Walk");
        StartOffline();
        Back();
        Assert.True(Shows("Offline Projects"));
        Click("Add");
        // The share link names project 1003 in its p parameter.
        Assert.True(Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "https://app.service.example/explore?page=details&p=1003"));
        Click("DOWNLOAD");
        Assert.True(ViewerShows("1003"));
        CloseViewer();
        Assert.True(Shows("Site Walk"));
        Click("Site Walk");
        Assert.True(ViewerShows("1003"));
        CloseViewer();
        Click("[can]");
        Assert.True(RunUntil(() => !Screen().Contains("Site Walk")));
        // Removing the project deletes its folder from the device.
        Assert.False(Directory.Exists(Path.Combine(dataPath, "Zenterio", "Projects", "1003")));
    }

    [Fact]
    public void AddingAnUnknownProjectShowsDownloadFailed()
    {
        StartOffline();
        Back();
        Click("Add");
        // a link without its scheme is no address: the field says so
        Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "app.service.example/explore?p=4242");
        Click("DOWNLOAD");
        Assert.True(Shows("Please enter a valid URL or project ID"));
        // A bare id passes the check, but no such project exists on the server.
        Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "4242");
        Click("DOWNLOAD");
        Assert.True(Shows("Download failed"));
    }

    [Fact]
    public void PlayerListLogsInFromUserInformationShowsDetailsViewOnlyOpensAndLogsOut()
    {
        Tour("1004", "Site Walk");
        new GameObject("List").AddComponent<CaldaDor.UI.HoloPlayerListStart>();
        Assert.True(Shows("You are not logged in"));
        Click("User Information");
        LogIn("demo");
        Assert.True(RunUntil(() => !Screen().Contains("You are not logged in") && Screen().Contains("Projects On Device")));
        Download("Site Walk");
        Click("Site Walk");
        Assert.True(Shows("Open Project"));
        // The details are view only, with no edit control.
        Assert.DoesNotContain("EDIT PROJECT", Screen());
        Click("Open Project");
        Assert.True(ViewerShows("1004"));
        CloseViewer();
        Back();
        Click("User Information");
        // The logout label holds a line break and the logged-in address.
        Click("Logout from HoloBuilder \n(demo@example.com)");
        Assert.True(Shows("You are not logged in"));
        Assert.Null(UserManager.Instance.loggedInUser);
    }
}
