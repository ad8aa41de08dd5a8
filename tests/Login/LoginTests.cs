/*
 * Tests login and logout in the capture app and the player against the server folder.
 * LogIn(button) clicks the entry, takes the login page URL it opened, fills it through Browser and
 * delivers the result through Intent, then waits for UserManager's logged-in user. Projects writes
 * server JSON for owned and shared projects, optionally with one already on the device, to check
 * list contents and order. The last test points STUB_SERVER at a closed local port to get the
 * offline messages, and restores the variable in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaDor;
using CaldaDor.DataModel;
using HTTP;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityStub;
using Xunit;
using ZentaFen;

namespace Login;

// Login, logout and the user's online projects, from the capture app's and the player's start, against the server stand-in.
public class LoginTests : AppTest
{
    string Server => Path.Combine(dataPath, "server");


    /// <summary>
    /// Each Click takes the first node that matches, either by label prefix or by an Image child
    /// with the given sprite name; First throws when none matches.
    /// </summary>
    static bool Click(Func<UiNode, bool> which) => Pointer.Click(UiTree.List().First(which).GameObject);
    static bool Click(string label) => Click(n => UiTree.Describe(n).StartsWith(label));
    static bool ClickIcon(string sprite) => Click(n => n.GameObject.GetComponentsInChildren<UnityEngine.UI.Image>().Any(i => i.sprite != null && i.sprite.name == sprite));

    void StartCapture(bool loggedIn = false)
    {
        ServerHost.Use(Server);
        if (loggedIn) LogIn();
        new GameObject("JobWalkStart").AddComponent<GalroLia.JobWalkStart>();
        Assert.True(RunUntil(() => Screen().Contains("START") || Screen().Contains("Online Projects")));
        if (Screen().Contains("START")) Click("START");
        Assert.True(RunUntil(() => Screen().Contains("Online Projects")));
    }

    void StartPlayer()
    {
        ServerHost.Use(Server);
        CaldaDor.UI.MainScreen.displayMainScreen();
        Assert.True(RunUntil(() => Screen().Contains("My Holos")));
    }

    // Clicks the button that starts the login, logs in on the page it opened and delivers the redirect as the OS would.
    string LogIn(string button)
    {
        Click(button);
        Assert.True(RunUntil(() => Application.OpenedUrls.Count > 0));
        var page = Application.OpenedUrls.Last();
        Intent(Browser(page, "demo@example.com", "demo"));
        Assert.True(RunUntil(() => UserManager.Instance.loggedInUser != null));
        return page;
    }

    void Projects(bool withDeviceCopy)
    {
        Directory.CreateDirectory(Path.Combine(Server, "projects"));
        void Put(int id, string json) => File.WriteAllText(Path.Combine(Server, "projects", id + ".json"), json);
        // The shared site's modifiedAt lies between New Site's and Old Site's, which gives the
        // newest-first order checked later.
        Put(1001, "{\"owner\":\"demo@example.com\",\"project\":{\"name\":\"Old Site\",\"modifiedAt\":1700000000000}}");
        Put(1002, "{\"owner\":\"demo@example.com\",\"project\":{\"name\":\"New Site\",\"modifiedAt\":1700000300000}}");
        Put(1003, "{\"owner\":\"ann@example.com\",\"sharedWith\":{\"demo@example.com\":[\"read\",\"write\"]},\"project\":{\"name\":\"Ann Site\",\"modifiedAt\":1700000200000}}");
        if (!withDeviceCopy) return;
        Put(1004, "{\"owner\":\"demo@example.com\",\"project\":{\"name\":\"Site On Device\",\"modifiedAt\":1700000400000}}");
        // A copy of 1004 is saved in its project folder, so the online list must leave it out
        // although it is the newest.
        var device = new Project { id = "1004", name = "Site On Device", creatorId = "demo@example.com" };
        device.saveProjectToJson(device.getProjectFolder());
    }

    [Fact]
    public void CaptureAppLoginBannerOpensTheLoginPageAndTheRedirectLogsIn()
    {
        StartCapture();
        Assert.Contains("You are not logged in", Screen());
        var page = LogIn("LOGIN");
        // The login page URL carries the app's own redirect scheme, which is how the redirect
        // returns to the right app.
        Assert.StartsWith("https://api.service.example/usermodule/login.html?", page);
        Assert.Contains("redirectUrl=jobwalk://", page);
        Assert.True(RunUntil(() => !Screen().Contains("LOGIN")));
        Assert.Equal("demo@example.com", UserManager.Instance.loggedInUser.userId);
        Assert.Contains("belonging to demo@example.com", Screen());
    }

    [Fact]
    public void WrongPasswordGivesNoSession()
    {
        ServerHost.Use(Server);
        MainThread.getInstance();
        bool? ok = null; HoloUser user = null;
        // The REST helper is called directly: a wrong password must give a false flag and a null
        // user, and store no JSESSIONID cookie.
        HoloRestHelper.loginWithEmailPw("demo@example.com", "wrong", (b, u) => { ok = b; user = u; });
        Assert.True(RunUntil(() => ok != null));
        Assert.False(ok);
        Assert.Null(user);
        Assert.False(CookieJar.Instance.HasCookie("JSESSIONID"));
    }

    [Fact]
    public void CaptureAppSettingsLogoutEndsTheSessionAndBringsTheBannerBack()
    {
        StartCapture(true);
        ClickIcon("user168");
        Assert.True(RunUntil(() => Screen().Contains("Logout from ZenteRio")));
        Click("Logout from ZenteRio");
        Assert.True(RunUntil(() => UserManager.Instance.loggedInUser == null && !Screen().Contains("Logout from")));
        // Logout also deletes userDetails.txt under dataPath/user.
        Assert.False(File.Exists(Path.Combine(dataPath, "user", "userDetails.txt")));
        PressKey(KeyCode.Escape);
        Assert.True(RunUntil(() => Screen().Contains("You are not logged in")));
        bool? still = null;
        // Asking the server for the logged-in user afterwards must fail, so the session also ended
        // on the server side.
        HoloRestHelper.getLoggedInUser((b, u) => still = b);
        Assert.True(RunUntil(() => still != null));
        Assert.False(still);
    }

    [Fact]
    public void PlayerMyHolosLogsInThroughTheLoginPageAndListsOwnAndSharedProjects()
    {
        Projects(false);
        StartPlayer();
        var page = LogIn("My Holos");
        Assert.Contains("redirectUrl=holo://", page);
        Assert.True(RunUntil(() => Screen().Contains("Old Site")));
        var s = Screen();
        Assert.Contains("New Site", s);
        Assert.Contains("Ann Site", s);
    }

    [Fact]
    public void PlayerActionBarLogoutEndsTheSessionAndMyHolosAsksForLoginAgain()
    {
        ServerHost.Use(Server);
        // The base LogIn signs in before the player starts, so My Holos opens without the login
        // page.
        LogIn();
        StartPlayer();
        Click("My Holos");
        Assert.True(RunUntil(() => !Screen().Contains("Public Holos")));
        ClickIcon("exit22");
        Assert.True(RunUntil(() => Screen().Contains("Public Holos") && UserManager.Instance.loggedInUser == null));
        Assert.False(File.Exists(Path.Combine(dataPath, "user", "userDetails.txt")));
        Click("My Holos");
        // After logout, My Holos opens the login page again, which is the only URL opened in this
        // test.
        Assert.True(RunUntil(() => Application.OpenedUrls.Count == 1));
    }

    [Fact]
    public void CaptureAppOnlineProjectsListsOwnAndSharedNewestFirstWithoutThoseOnTheDevice()
    {
        Projects(true);
        StartCapture(true);
        Click("Online Projects");
        Assert.True(RunUntil(() => Screen().Contains("Old Site")));
        var s = Screen();
        Assert.True(s.IndexOf("New Site") < s.IndexOf("Ann Site") && s.IndexOf("Ann Site") < s.IndexOf("Old Site"));
        Assert.DoesNotContain("Site On Device", s);
    }

    [Fact]
    public void WithTheServerDownBothAppsSaySo()
    {
        var server = Environment.GetEnvironmentVariable("STUB_SERVER");
        // Port 0 lets the OS pick a free port; the listener is stopped at once, so connections to
        // that port are refused.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start(); var closed = "http://127.0.0.1:" + ((System.Net.IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        try
        {
            StartCapture();
            // The variable is changed only after StartCapture, so startup still reaches the
            // working server and only Online Projects meets the closed port.
            Environment.SetEnvironmentVariable("STUB_SERVER", closed);
            Click("Online Projects");
            Assert.True(RunUntil(() => Screen().Contains("Please connect to the internet!")));

            // The engine is reset and the player's main screen is shown with the same closed port,
            // so both apps report the lost connection.
            Engine.Reset();
            CaldaDor.UI.MainScreen.displayMainScreen();
            Assert.True(RunUntil(() => Screen().Contains("No Iternet Connection!")));
        }
        finally { Environment.SetEnvironmentVariable("STUB_SERVER", server); }
    }
}
