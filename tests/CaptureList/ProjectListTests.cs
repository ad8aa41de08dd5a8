/*
 * Checks the capture app's project list end to end against the server. It covers ordering and
 * search of local projects, the debug mail of uploaded files, and full or layout-only download of
 * an online project. It also covers details and sync of changed or read-only projects, removal,
 * settings, refresh across several projects, and a floor plan handed over by the OS. Plan writes a
 * small white JPEG, and LocalProject turns it into a named local project. Most tests seed, log in,
 * Start and download, then edit the server copy so the app has something to notice.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CaldaDor;
using CaldaDor.DataModel;
using GalroLia;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityStub;
using Xunit;
using ZentaFen;

namespace CaptureList;

public class ProjectListTests : ListTest
{
    string Plan(string name)
    {
        // Plan writes a 64 by 32 white JPEG under dataPath and returns its path for newProject or
        // an intent.
        var plan = Path.Combine(dataPath, name + ".jpg");
        File.WriteAllBytes(plan, TourSeed.Jpg(64, 32, Color.white));
        return plan;
    }

    void LocalProject(string name)
    {
        TourManager.newProject(new FileX(Plan(name)), out var p, out var sc);
        // The name is set after newProject, and updateJson saves it, so the list shows the given
        // name.
        p.name = name;
        p.updateJson();
        Thread.Sleep(1100); // a project's folder is named by the second it was made in
    }

    [Fact]
    public void ListShowsLocalProjectsNewestFirstSearchFiltersAndDebugModeMailsTheUploadedFiles()
    {
        LogIn();
        LocalProject("Alpha Site");
        LocalProject("Beta Site");
        Start();
        // Beta Site was made at least a second after Alpha Site, so newest first puts it on top.
        Assert.Equal(new[] { "Beta Site", "Alpha Site" }, Rows());
        Assert.Equal("Alpha Site | Local changes, click to edit or upload | [ic_progress1]", Row("Alpha Site"));

        ClickIcon("ic_search_white_48dp");
        Type("alp");
        Assert.Equal(new[] { "Alpha Site" }, Rows());
        // Typing "debug mode" into the search does not filter: both rows come back, and the
        // project then offers SEND DEBUG EMAIL.
        Type("debug mode");
        Assert.Equal(2, Rows().Length);
        Click("Alpha Site");
        Click("SEND DEBUG EMAIL");
        Assert.True(RunUntil(() => Application.OpenedUrls.Any(u => u.StartsWith("mailto:support@vendor.example"))));
        var body = System.Uri.UnescapeDataString(Application.OpenedUrls.Last());
        // The mail opens as a mailto URL; its unescaped body names each uploaded file by the key
        // after "holo-files/".
        var keys = System.Text.RegularExpressions.Regex.Matches(body, @"holo-files/(\S+\.json)").Select(m => m.Groups[1].Value).ToList();
        // Three JSON keys are expected, and each must exist in the server's files folder, so the
        // debug send uploaded them before the mail was composed.
        Assert.Equal(3, keys.Count);
        Assert.All(keys, k => Assert.True(File.Exists(Path.Combine(Srv, "files", k))));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void OnlineProjectIsDownloadedFullOrLayoutOnly(bool full)
    {
        var tour = Seed("1001", "Harbour");
        LogIn();
        Start();
        var statuses = new List<HoloStatus>();
        // A probe object records the status carried by every project status event, so the order of
        // Downloading and the final Synced can be checked.
        EventBus.AddEventListener<Project, string>(new GameObject("probe"), "Update project status", (p, m) => statuses.Add(p.status));
        Click("Online Projects");
        WaitFor("Harbour");
        // The first toggle selects the online project's row, which makes View, Share and Download
        // available.
        Pointer.Click(UiTree.List().First(n => n.Kind == UiKind.Toggle).GameObject);
        Frames(5);
        Click("View");
        Assert.Equal("https://app.service.example/explore?page=details&id=1001", Application.OpenedUrls.Last());
        Click("Share");
        // Share copies the same details URL that View opened to the clipboard.
        Assert.Equal(Application.OpenedUrls.Last(), GUIUtility.systemCopyBuffer);
        Click("Download");
        Click(full ? "Download full project" : "Download project layout");
        // The row does not exist until the download adds it, hence the empty-string fallback.
        Assert.True(RunUntil(() => (Row("Harbour") ?? "").Contains("Synced"), 30), Row("Harbour"));
        Assert.True(statuses.IndexOf(HoloStatus.Downloading) < statuses.LastIndexOf(HoloStatus.Synced));

        var folder = new FileX(Path.Combine(Projects, "1001"));
        Assert.True(File.Exists(Path.Combine(folder.path, "slides.json")));
        Assert.True(tour.Sheet.floorplanDetails.getFloorplanToShow(folder).exists);
        var m = tour.Sheet.slideNodes[0].markerV3;
        // The expected slice count is the sum of sources over the seeded marker's slices; a full
        // download must store that many JPEGs, and a layout-only one none, with a missing folder
        // counted as 0.
        var slices = m.slices.Sum(p => p.sources.Count);
        var sliceDir = m.getDownloadFolderForSlices(folder).path;
        Assert.Equal(full ? slices : 0, Directory.Exists(sliceDir) ? Directory.GetFiles(sliceDir, "*.jpg").Length : 0);
    }

    [Fact]
    public void DetailsOfAProjectChangedOnlineDownloadItAndKeepPlanFeaturesBehindTheUpgradeDialog()
    {
        Seed("1001", "Harbour");
        EditOnServer("1001", r => { r["project"]["address"] = "1 Quay Road"; r["project"]["sqrftUse"] = 1200; });
        LogIn();
        Start();
        Download("Harbour");
        // A later modifiedAt on the server makes the online copy newer than the downloaded one, so
        // opening the project offers DOWNLOAD PROJECT along with the server's area and address.
        EditOnServer("1001", r => r["project"]["modifiedAt"] = 5000);
        Click("Harbour");
        WaitFor("Click DOWNLOAD PROJECT to download project");
        Assert.Contains("Project Area: \n1200 sq ft\nAddress: \n1 Quay Road", Screen());
        Click("DOWNLOAD PROJECT");
        WaitFor("Synced");

        // For the user LogIn signs in, both features lead to the upgrade dialog, whose button
        // opens the pricing page.
        foreach (var feature in new[] { "NEW TIMETRAVEL", "ADD ADDITIONAL SHEET" })
        {
            Click(feature);
            Click("UPGRADE NOW");
            Assert.Equal(Constants.pricingPageUrl, Application.OpenedUrls.Last());
        }
        Click("VIEW CURRENT ONLINE PROJECT IN BROWSER");
        Assert.EndsWith("id=1001", Application.OpenedUrls.Last());
        ClickIcon("social24");
        Assert.EndsWith("id=1001", GUIUtility.systemCopyBuffer);

        // Typing into the details screen's input renames the project; leaving with back turns it
        // into a local change shown under the new name.
        Type("Harbour East");
        ClickIcon("backWithoutRing");
        WaitFor("Harbour East");
        Assert.Contains("Local changes", Row("Harbour East"));
        Click("Harbour East");
        Click("EDIT PROJECT");
        WaitFor("*Ground floor");
    }

    [Theory, InlineData(true), InlineData(false)]
    public void ProjectDeletedOnlineOrRemovedByTheUserLeavesTheDevice(bool deletedOnline)
    {
        Seed("1001", "Harbour");
        LogIn();
        Start();
        Download("Harbour");
        // When deleted online, opening the project alone removes it; otherwise the user removes it
        // with the can icon.
        if (deletedOnline) EditOnServer("1001", r => r["deleted"] = true);
        Click("Harbour");
        if (!deletedOnline)
        {
            ClickIcon("can");
            Click("REMOVE FROM DEVICE");
        }
        // Either way the list returns to its online view without the row, and the project folder
        // named by the id is gone.
        Assert.True(RunUntil(() => Row("Harbour") == null && Screen().Contains("Online Projects")));
        Assert.False(Directory.Exists(Path.Combine(Projects, "1001")));
    }

    [Fact]
    public void ReadOnlyProjectOffersSyncProjectWhichRefreshesTheRights()
    {
        Seed("1001", "Ann Site", "ann@example.com");
        // The seeded project has another owner and shares read and write with the logged-in user.
        EditOnServer("1001", r => r["sharedWith"] = Newtonsoft.Json.Linq.JObject.Parse("{'demo@example.com':['read','write']}"));
        LogIn();
        Start();
        Download("Ann Site");
        // The right drops to read only together with a later modifiedAt, so the next open syncs
        // the project and brings in the lost right.
        EditOnServer("1001", r => { r["sharedWith"]["demo@example.com"] = new Newtonsoft.Json.Linq.JArray("read"); r["project"]["modifiedAt"] = 5000; });
        Click("Ann Site"); // opening a synced project syncs it: the rights change with it
        WaitFor("This tour has online changes");
        ClickIcon("backWithoutRing");
        Click("Ann Site");
        WaitFor("You don't have edit-permissions");
        // Write is given back on the server before SYNC PROJECT, so the sync must fetch new
        // rights: the button disappears and the local projectDescr.json gets "write".
        EditOnServer("1001", r => r["sharedWith"]["demo@example.com"] = new Newtonsoft.Json.Linq.JArray("read", "write"));
        Click("SYNC PROJECT");
        WaitFor("Click DOWNLOAD PROJECT to download project");
        Assert.Null(Node("SYNC PROJECT"));
        Assert.True(RunUntil(() => File.ReadAllText(Path.Combine(Projects, "1001", "projectDescr.json")).Contains("\"write\"")));
    }

    [Fact]
    public void SettingsPersistAndTakeEffect()
    {
        LogIn();
        Start();
        ClickIcon("user168");
        WaitFor("Settings");
        // AnalyticsHelper exists while analytics is on; once that box is flipped and the screen
        // left, it is gone.
        Assert.NotNull(Object.FindObjectOfType<CyneZo.AnalyticsHelper>());
        // Each toggle is found by the end of its description and clicked once, flipping its saved
        // state.
        foreach (var box in new[] { "Upload via WiFi only", "Disable image preview", "Rotate 360 preview by sensors", "Enable Analytics", "Enable processing photos in the background" })
            Pointer.Click(UiTree.List().First(n => n.Kind == UiKind.Toggle && UiTree.Describe(n).EndsWith(box)).GameObject);
        // Index 2 of the dropdown is chosen; on reopening, the screen shows it as Large, and
        // getWpSize returns 1.
        Pointer.Choose(UiTree.List().First(n => n.Kind == UiKind.Dropdown).GameObject, 2);
        ClickIcon("backWithoutRing"); // the checkboxes are saved when the screen is left
        Assert.Null(Object.FindObjectOfType<CyneZo.AnalyticsHelper>());
        ClickIcon("user168");
        WaitFor("*Large");
        // After one flip each, Wi-Fi only and analytics end unchecked and the other three checked,
        // so the first two started checked and the rest unchecked.
        Assert.Contains("[ ] Upload via WiFi only\n[x] Disable image preview\n[x] Rotate 360 preview by sensors\n[ ] Enable Analytics\n[x] Enable processing", Screen());
        Assert.False(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled());
        Assert.True(JobWalkSettings.isPreviewDisabled() && JobWalkSettings.getGyroModeEnabled() && JobWalkSettings.getProcessingOnBgEnabled());
        Assert.Equal(1f, JobWalkSettings.getWpSize());
    }

    [Fact]
    public void RefreshChecksEveryWritableLocalProjectAgainstTheServerAndSaysWhenOffline()
    {
        Seed("1001", "Harbour");
        Seed("1002", "Dock");
        LogIn();
        // Sketch exists only on the device, so refresh must leave it as a local change.
        LocalProject("Sketch");
        Start();
        Download("Harbour");
        Download("Dock");
        EditOnServer("1001", r => r["project"]["modifiedAt"] = 5000);
        EditOnServer("1002", r => r["deleted"] = true);
        ClickIcon("update26");
        // Refresh must mark Harbour as changed online and drop Dock, which the server marks
        // deleted.
        Assert.True(RunUntil(() => (Row("Harbour") ?? "").Contains("This tour has online changes") && Row("Dock") == null));
        Assert.Contains("Local changes", Row("Sketch"));

        // With Wi-Fi only on, a carrier connection makes the refresh report no connection.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork; // upload via Wi-Fi only is on
        ClickIcon("update26");
        WaitFor("Can't connect. Please check internet connection");
    }

    [Theory, InlineData(false), InlineData(true)]
    public void FloorplanFromTheOsMakesAProjectOrOpensTheChooser(bool listInFront)
    {
        // The app is started directly rather than through Start, so the intent can arrive while
        // START is still on screen.
        new GameObject("JobWalkStart").AddComponent<GalroLia.JobWalkStart>();
        WaitFor("START");
        if (listInFront) Click("START");
        var plan = Plan("plan");
        // The plan is delivered as a file URL, the way the OS hands over a file.
        Intent("file://" + plan);
        if (listInFront)
        {
            // With the list in front, the plan opens the chooser (its rotate icon is shown), and
            // no Tour- folder is made yet.
            Assert.True(RunUntil(() => Node("[rotate90degree]") != null));
            Assert.Empty(Directory.GetDirectories(Projects, "Tour-*"));
            return;
        }
        WaitFor("new Tour created with given floorplan");
        var tour = Directory.GetDirectories(Projects, "Tour-*").Single();
        Assert.True(File.Exists(Path.Combine(tour, "slides.json")));
        // Otherwise a Tour- folder with slides.json is created, the handed-over file no longer
        // exists, and the list then holds one row.
        Assert.False(File.Exists(plan));
        Click("START");
        Assert.Single(Rows());
    }
}
