using System;
using System.IO;
using System.Linq;
using UcDropbox;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Capture;

// Sheets from Google Drive and Dropbox: the server stand-in serves <server>/drive and <server>/dropbox.
public class CloudSheetTests : CaptureTest
{
    void OpenService(string service, string button, bool loggedIn = false)
    {
        Directory.CreateDirectory(Path.Combine(Srv, service, "Plans"));
        Png($"server/{service}/Plans/ground.png", 40, 30);
        Png($"server/{service}/top.png", 60, 40);
        Pdf(Path.Combine(Srv, service, "level1.pdf"));
        File.WriteAllText(Path.Combine(Srv, service, "notes.txt"), "not a sheet");
        StartOnProjectList();
        if (loggedIn) { LogIn("demo@example.com", "user_role_basic"); Application.OpenedUrls.Clear(); }
        Click("New Project");
        Click(button);
    }

    // The service's sign-in page grants at once; its redirect comes back to the app as an intent.
    static void SignIn()
    {
        Assert.True(RunUntil(() => Application.OpenedUrls.Count > 0), Screen());
        Intent(Browser(Application.OpenedUrls.Last()));
    }

    // Ticks the box beside each named file and confirms.
    static void PickSeveral(params string[] names)
    {
        WaitFor(names[0]);
        var l = UiTree.List();
        foreach (var n in names) Pointer.Click(l[l.FindIndex(x => UiTree.Describe(x) == n) + 1].GameObject);
        Click("Select");
        Assert.True(RunUntil(() => Sheet() != null && names.All(n => Screen().Contains(Path.GetFileNameWithoutExtension(n) + ".jpg |") || Screen().Contains("*" + Path.GetFileNameWithoutExtension(n) + ".jpg"))), Screen());
    }

    // The app started again, on to the settings, where the service's logout row logs out and goes.
    void LogOutInSettings(string service)
    {
        Engine.Reset();
        ResetDeviceList();
        StartApp();
        Click("[user168]");
        Click("Logout from " + service);
        WaitFor("version installed");
        Assert.DoesNotContain("Logout from", Screen());
    }

    // Logged in with the default account (one sheet a project), the list has no tick boxes: a tapped file is the pick.
    [Fact]
    public void DriveSignsInBrowsesFoldersOffersOnlySheetsAndPreviewsOnePick()
    {
        OpenService("drive", "Download from GoogleDrive", true);
        SignIn();
        WaitFor("top.png");
        Assert.DoesNotContain("notes.txt", Screen());
        Click("Plans");
        WaitFor("Folder 'Plans'");
        Assert.Contains("ground.png", Screen());
        Click("...");
        WaitFor("Folder '/'");
        Click("level1.pdf");
        WaitFor("\"level1.jpg\"");
        Click("[25179]");
        WaitFor("Please choose your HDR setting");
    }

    [Fact]
    public void SeveralDriveFilesBecomeOneProjectAndSettingsLogsOut()
    {
        OpenService("drive", "Download from GoogleDrive");
        SignIn();
        PickSeveral("level1.pdf", "top.png");
        LogOutInSettings("GoogleDrive");
        Assert.False(GoogleDriveClient.instance().isLoggedIn());
    }

    [Fact]
    public void DropboxAuthorizesBrowsesAndPreviewsOnePick()
    {
        OpenService("dropbox", "Download from Dropbox");
        // the top level's top.png was picked before; the one in Plans is another sheet
        Png("server/dropbox/Plans/top.png", 30, 20);
        File.Copy(Path.Combine(Srv, "dropbox", "top.png"), Path.Combine(LoadProjectExtension.getTempFileCacheFolder().path, "top.png"));
        SignIn();
        WaitFor("top.png");
        Assert.DoesNotContain("notes.txt", Screen());
        Click("Plans");
        WaitFor("/Plans");
        Click(". . .");
        Click("Plans");
        WaitFor("/Plans");
        Click("top.png");
        WaitFor("\"top.jpg\"");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpriteRenderer>(), r => r.sprite != null && r.sprite.texture.width == 30);
    }

    [Fact]
    public void SeveralDropboxFilesBecomeOneProjectAndSettingsLogsOut()
    {
        OpenService("dropbox", "Download from Dropbox");
        SignIn();
        PickSeveral("level1.pdf", "top.png");
        LogOutInSettings("Dropbox");
        Assert.False(DropBoxClientV2.isLinked());
    }

    // Without a connection the screens say so and wait; the sign-in opens once the server answers.
    [Theory]
    [InlineData("Download from GoogleDrive", "No Wi-Fi connection")]
    [InlineData("Download from Dropbox", "please connect your smartphone to the internet")]
    public void WithoutConnectionTheScreenWaitsForOne(string button, string text)
    {
        StartOnProjectList();
        Click("New Project");
        Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:9");
        Click(button);
        WaitFor(text);
        Frames(300);
        Assert.Empty(Application.OpenedUrls);
        ServerHost.Use(Srv);
        Assert.True(RunUntil(() => Application.OpenedUrls.Count > 0), Screen());
    }
}
