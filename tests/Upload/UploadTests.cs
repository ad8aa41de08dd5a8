/*
 * Drives the capture app end to end through its UI and checks how tours reach the server, whose
 * data lives under dataPath. Tests start the app logged in, build a tour on disk with NewTour,
 * mark it pending with PendingTour, start TourSyncHelper.startUploadIfAllowed, then run frames
 * until the project status or the screen text changes. Get reads back what the server holds, using
 * the device's session cookie. EditOnServer rewrites the server's stored project and zip as
 * another device's save would. The STUB_SERVER environment variable is shared state: one test
 * redirects it and restores it before its retry.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using CaldaDor;
using HTTP;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityStub;
using Xunit;
using ZentaFen;
using GalroLia;

namespace Upload;

public class UploadTests : AppTest
{
    static void Click(string label)
    {
        // Prefers the last node whose description equals the label exactly, and only then the last
        // one that merely contains it, so a short label such as "Public" is not taken by a longer
        // text that includes it.
        var n = UiTree.List().LastOrDefault(x => UiTree.Describe(x) == label) ?? UiTree.List().LastOrDefault(x => UiTree.Describe(x).Contains(label));
        Assert.True(n != null && Pointer.Click(n.GameObject), label + " not clickable in\n" + Screen());
        // Two frames let the click's handlers and the resulting UI update run before the caller
        // inspects the screen.
        Frames(2);
    }

    // The capture app on its project list, with the demo user logged in.
    void StartLoggedIn(string roles = null)
    {
        // The server is set up before the app starts, so the app's first requests are already
        // answered from the files under dataPath.
        ServerHost.Use(Path.Combine(dataPath, "server"));
        // With roles given, the users file is replaced by one user carrying exactly those roles;
        // an empty string yields a user with no roles, as the first Theory case uses.
        if (roles != null) File.WriteAllText(Path.Combine(dataPath, "server", "users.json"), "[{\"userId\":\"demo@example.com\",\"email\":\"demo@example.com\",\"password\":\"demo\",\"name\":\"Demo\",\"roles\":[" + roles + "]}]");
        // Adding this component starts the app; START appears only once it is ready, hence the
        // wait before clicking it.
        new GameObject("JobWalkStart").AddComponent<GalroLia.JobWalkStart>();
        Assert.True(RunUntil(() => Screen().Contains("START")));
        Click("START");
        LogIn();
    }

    // A tour made as the capture app makes one: a sheet from an image, waypoints tapped on it, a 2:1 photo each.
    Project NewTour(int waypoints, bool photos = true)
    {
        var plan = new FileX(Path.Combine(dataPath, "plan.jpg"));
        // The sheet is a 40x30 JPEG written to plan.jpg; the first upload test compares the
        // downloaded floorplan byte for byte with this file.
        File.WriteAllBytes(plan.path, new Texture2D(40, 30).EncodeToJPG());
        TourManager.newProject(plan, out Project p, out SlideContainer sc);
        var sheet = sc.getFloorplanSlides()[0];
        for (int i = 0; i < waypoints; i++)
        {
            var wp = new Slide(sc);
            wp.setDefault360SlideAttributes();
            sheet.addSlide(wp);
            // Waypoint i sits at x = 0.2 + 0.3i on the sheet's vertical middle, so three waypoints
            // land at 0.2, 0.5 and 0.8.
            wp.setPositionOnFp(new Float4(0.2f + 0.3f * i, 0.5f, 0, 0), sheet);
            wp.slideName = (i + 1) + ". Scene";
            // With photos false no photo is saved, leaving the waypoints empty for the folder-pick
            // test to fill.
            if (photos) wp.saveToJpg(new Texture2D(64, 32).EncodeToJPG(), p.getProjectFolder());
            System.Threading.Thread.Sleep(2);
        }
        // Called once all waypoints are added, so the project reflects the finished container.
        sc.updateStatus(p);
        Frames(3);
        return p;
    }

    // A logged-in user's new tour, pending upload, at the access-level question with Public chosen.
    Project PendingTourWithPublicAccess(int waypoints)
    {
        StartLoggedIn();
        // Removing the premium flag lets the wait below tell when the access-level screen has
        // checked the user and written the flag again.
        PlayerPrefs.DeleteKey("isPremiumUser");
        var p = PendingTour(null, waypoints);
        Assert.True(RunUntil(() => Screen().Contains("Set Access Level")), Screen());
        // The screen's own check of the user (which logs out when it fails) is over before a test cuts the connection.
        Assert.True(RunUntil(() => PlayerPrefs.HasKey("isPremiumUser")));
        Frames(45);
        Click("Public");
        return p;
    }

    [Fact]
    public void PendingTourIsUploadedAfterTheAccessLevelAndListedOnTheServer()
    {
        var p = PendingTourWithPublicAccess(2);
        Click("UPLOAD");
        // Synced is the end state of a successful upload; RunUntil gets 60 here, a longer limit
        // for the upload.
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());

        // Single also asserts that the server lists exactly one project, the one just uploaded.
        var listed = ((JArray)JObject.Parse(Get("https://api.zenterio.com/v2/projects").Item2)["data"]).Single();
        Assert.Equal(p.id, (string)listed["id"]);
        Assert.Equal("public", (string)listed["accessLevel"]);
        using (var zip = ZipFile.Read(new MemoryStream(Get((string)listed["fileUrl"]).Item1)))
        {
            var ms = new MemoryStream();
            zip["slides.json"].Extract(ms);
            var online = JObject.Parse(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            var sheet = (JObject)online["slides"].Single();
            Assert.Equal(new[] { "1. Scene", "2. Scene" }, sheet["slideNodes"].Select(n => (string)n["slideName"]));
            // Collects every distinct https string anywhere in slides.json; each is a file the
            // upload must have put on the server, so each must download with content, and a
            // two-waypoint tour must have at least five.
            var urls = online.Descendants().OfType<JValue>().Select(v => v.Value as string).Where(u => u != null && u.StartsWith("https://")).Distinct().ToList();
            Assert.True(urls.Count >= 5);
            foreach (var u in urls) Assert.NotEmpty(Get(u).Item1);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dataPath, "plan.jpg")), Get((string)sheet["floorplanDetails"]["url"]).Item1);
        }
    }

    // A GET from the server stand-in as the device makes it (the session cookie of the logged-in user).
    static (byte[], string) Get(string url)
    {
        var u = new Uri(url);
        using (var c = new HttpClient())
        {
            // The request goes to the address in STUB_SERVER with the URL's path and query, while
            // the Host header keeps the URL's own host, so the server can route it as if the full
            // URL had been called.
            var req = new HttpRequestMessage(HttpMethod.Get, Environment.GetEnvironmentVariable("STUB_SERVER") + u.PathAndQuery);
            req.Headers.Host = u.Host;
            // The cookie comes from the app's own jar for that URL, so the request runs in the
            // logged-in user's session.
            req.Headers.TryAddWithoutValidation("Cookie", CookieJar.Instance.GetCookies(u));
            var r = c.Send(req);
            Assert.True(r.IsSuccessStatusCode, url + " " + r.StatusCode);
            var b = r.Content.ReadAsByteArrayAsync().Result;
            // Callers use the raw bytes for files and zips and the UTF-8 text for JSON.
            return (b, System.Text.Encoding.UTF8.GetString(b));
        }
    }

    Project PendingTour(string accessLevel, int waypoints = 1)
    {
        var p = NewTour(waypoints);
        // null leaves the access level unset, so the app asks for it, which
        // PendingTourWithPublicAccess relies on.
        if (accessLevel != null) p.accessLevel = accessLevel;
        p.setStatus(HoloStatus.PENDING_UPLOAD);
        Frames(2);
        TourSyncHelper.startUploadIfAllowed();
        return p;
    }

    // A pending tour whose slides are gone fails on its own; it holds up no later upload.
    [Fact]
    public void APendingTourWithoutSlidesFailsAndTheNextTourUploads()
    {
        StartLoggedIn();
        // A project saved only as JSON, with no slide container on disk, makes a tour whose slides
        // are gone.
        var broken = new Project { id = "1099", name = "No slides", accessLevel = "public", status = HoloStatus.PENDING_UPLOAD };
        broken.saveProjectToJson(broken.getProjectFolder());
        // Resetting the device list makes the app read projects from disk again, so it picks up
        // the saved one.
        ResetDeviceList();
        TourSyncHelper.startUploadIfAllowed();
        // The status is read from the instance the app holds, since the local object is not the
        // one the upload updates.
        broken = ProjectStatusManager.getTours().Single(t => t.first.name == "No slides").first;
        Assert.True(RunUntil(() => broken.status == HoloStatus.UPLOAD_FAILURE), broken.status + "\n" + Screen());
        var p = PendingTour("public");
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());
    }

    [Fact]
    public void UnlistedUploadOfTheDefaultAccountOffersTheUpgradeOrAPublicUpload()
    {
        StartLoggedIn();
        var p = PendingTour("unlisted");
        // Without the upgrade an unlisted upload is not allowed, so the app offers the upgrade or
        // a public upload instead.
        Assert.True(RunUntil(() => Screen().Contains("UPLOAD AS PUBLIC")), Screen());
        Click("UPGRADE NOW");
        Assert.True(RunUntil(() => p.status == HoloStatus.UPLOAD_FAILURE));
        // Choosing the upgrade opens the pricing page and fails this upload; the tour is then set
        // pending again to reach the same choice.
        Assert.Contains(Constants.pricingPageUrl, Application.OpenedUrls);

        p.setStatus(HoloStatus.PENDING_UPLOAD);
        Frames(2);
        TourSyncHelper.startUploadIfAllowed();
        Assert.True(RunUntil(() => Screen().Contains("UPLOAD AS PUBLIC")), Screen());
        Click("UPLOAD AS PUBLIC");
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());
        // The server's copy confirms that the upload went out as public although the tour asked
        // for unlisted.
        Assert.Equal("public", (string)JObject.Parse(Get("https://api.zenterio.com/v2/projects/player/" + p.id).Item2)["data"]["accessLevel"]);
    }

    [Theory]
    [InlineData("", "public", "doesn't allow you to upload any projects")]
    [InlineData("\"user_role_fm\"", "unlisted", "Project Area*")]
    public void InactiveUsersAreOfferedAnUpgradeAndCollabOwnersAreAskedForTheProjectDetails(string roles, string accessLevel, string shown)
    {
        StartLoggedIn(roles);
        var p = PendingTour(accessLevel);
        Assert.True(RunUntil(() => Screen().Contains(shown)), Screen());
        Frames(2);
        // Both cases stop at a prompt: the upload has begun but waits for the user, so two more
        // frames must not move the status on.
        Assert.Equal(HoloStatus.TOUR_STATUS_UPLOADING, p.status);
    }

    // A failed upload (no connection, or the server ends the session on the way) says so; once that is over the retry uploads.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FailedUploadIsShownAndTheRetryFromTheDetailsUploads(bool sessionEnds)
    {
        var p = PendingTourWithPublicAccess(1);
        var server = Environment.GetEnvironmentVariable("STUB_SERVER");
        // Either the server ends the session the app uses, or the app's requests are pointed at an
        // address other than the server, so the upload fails.
        if (sessionEnds) Get("https://api.zenterio.com/v1/users/logout");
        else Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:9");
        Click("UPLOAD");
        Assert.True(RunUntil(() => p.status == HoloStatus.UPLOAD_FAILURE, 60), p.status + "\n" + Screen());
        // The address and login are restored only after the failure, so the retry below can
        // succeed.
        Environment.SetEnvironmentVariable("STUB_SERVER", server);
        if (sessionEnds) LogIn();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Any(t => t.text == "Upload failed, click to try again")), p.status + "\n" + Screen());

        Click(p.name);
        Click("UPLOAD PROJECT");
        Assert.True(RunUntil(() => !Screen().Contains("UPLOAD PROJECT")), Screen());
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());
    }

    // Another device's save: its edit of the server's project and slides.json, stored as a new file and a newer version.
    void EditOnServer(string id, Action<JObject, JObject> edit)
    {
        string f = Path.Combine(dataPath, "server", "projects", id + ".json"), files = Path.Combine(dataPath, "server", "files");
        var r = JObject.Parse(File.ReadAllText(f));
        // The last segment of the stored fileUrl names the zip kept in the files folder.
        using (var zip = ZipFile.Read(Path.Combine(files, ((string)r["project"]["fileUrl"]).Split('/').Last())))
        {
            var ms = new MemoryStream();
            zip["slides.json"].Extract(ms);
            var slides = JObject.Parse(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            edit((JObject)r["project"], slides);
            zip.UpdateEntry("slides.json", slides.ToString());
            // The edited zip is saved under a new name, so the previously uploaded file stays in
            // place.
            zip.Save(Path.Combine(files, "edited.zip"));
        }
        // The .type file beside the zip holds the content type the server sends for it.
        File.WriteAllText(Path.Combine(files, "edited.zip.type"), "application/zip");
        r["project"]["fileUrl"] = "https://storage.googleapis.com/holo-files/edited.zip";
        // Raising modifiedAt by 1000 makes the server's copy newer than the one the device last
        // synced.
        r["project"]["modifiedAt"] = (long)r["project"]["modifiedAt"] + 1000;
        File.WriteAllText(f, r.ToString());
    }

    [Fact]
    public void ChangesOnTheDeviceAndOnlineMergeAndAConflictTakesTheOnlineValue()
    {
        StartLoggedIn();
        var p = NewTour(2);
        p.accessLevel = "public";
        p.setStatus(HoloStatus.PENDING_UPLOAD);
        Frames(2);
        TourSyncHelper.startUploadIfAllowed();
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());
        var sc = p.getSlideContainer();
        Slide first = sc.getFloorplanSlides()[0].slideNodes[0], second = sc.getFloorplanSlides()[0].slideNodes[1];
        // Online, the first waypoint becomes Bath and the description changes; on the device both
        // waypoints are renamed, so only the first name is in conflict.
        EditOnServer(p.id, (proj, slides) =>
        {
            proj["description"] = "Checked by the site manager";
            slides["slides"][0]["slideNodes"][0]["slideName"] = "Bath";
        });
        first.slideName = "Kitchen";
        second.slideName = "Hall";
        sc.updateStatus(p);
        Frames(2);

        p.setStatus(HoloStatus.PENDING_UPLOAD);
        Frames(2);
        TourSyncHelper.startUploadIfAllowed();
        Assert.True(RunUntil(() => Screen().Contains("Merge Conflicts")), p.status + "\n" + Screen());
        // Escape dismisses the conflict dialog and leaves the tour PendingMerge until the merge is
        // done from its details.
        PressKey(KeyCode.Escape);
        Assert.True(RunUntil(() => p.status == HoloStatus.PendingMerge), p.status + "\n" + Screen());

        Click(p.name);
        Click("MERGE PROJECT");
        Assert.True(RunUntil(() => Screen().Contains("Use ONLINE version")), p.status + "\n" + Screen());
        // The device's value Kitchen is still shown before the online one is chosen.
        Assert.Contains("Kitchen", Screen());
        Click("Use ONLINE version");
        Click("Close Merge UI");
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());
        Assert.DoesNotContain("MERGE PROJECT", Screen());
        // The merge keeps the online Bath for the conflict, the device's Hall for the unconflicted
        // rename, and the online description.
        Assert.Equal(new[] { "Bath", "Hall" }, sc.getFloorplanSlides()[0].slideNodes.Select(s => s.slideName));
        var online = JObject.Parse(Get("https://api.zenterio.com/v2/projects/player/" + p.id).Item2)["data"];
        Assert.Equal("Checked by the site manager", (string)online["description"]);
        using (var zip = ZipFile.Read(new MemoryStream(Get((string)online["fileUrl"]).Item1)))
        {
            var ms = new MemoryStream();
            zip["slides.json"].Extract(ms);
            Assert.Equal(new[] { "Bath", "Hall" }, JObject.Parse(System.Text.Encoding.UTF8.GetString(ms.ToArray()))["slides"][0]["slideNodes"].Select(n => (string)n["slideName"]));
        }
    }

    [Fact]
    public void PhotosOfAPickedFolderAreMatchedToTheWaypointsByTimeAndCopied()
    {
        StartLoggedIn();
        // Enables the option that takes the waypoint photos from a folder.
        JobWalkSettings.setUsbModeEnabled(true);
        var p = NewTour(3, photos: false);
        var waypoints = p.getSlideContainer().getFloorplanSlides()[0].slideNodes;
        // the camera's clock is 7 minutes behind; the photos were taken 3 minutes apart, as the waypoints were set
        var dcim = Directory.CreateDirectory(Path.Combine(dataPath, "DCIM")).FullName;
        for (int i = 0; i < 3; i++)
        {
            // Waypoint i is stamped at now minus 10 plus 3i minutes and its photo at now minus 17
            // plus 3i, so each photo is 7 minutes before its waypoint: waypoint 0 at -10 pairs
            // with the file at -17.
            waypoints[i].setTimeStamp(DateTime.Now.AddMinutes(-10 + 3 * i));
            var f = Path.Combine(dcim, "R00100" + (10 + i) + ".jpg");
            // Each photo gets its own size, so the byte comparison shows which file went to which
            // waypoint.
            File.WriteAllBytes(f, new Texture2D(64 + 2 * i, 32 + i).EncodeToJPG());
            File.SetLastWriteTimeUtc(f, DateTime.UtcNow.AddMinutes(-17 + 3 * i));
        }
        p.getSlideContainer().usingCam360 = false; // the tour was made without the Wi-Fi camera

        Click(p.name);
        Click("EDIT PROJECT");
        Assert.True(RunUntil(() => UiTree.List().Any(n => UiTree.Describe(n).Contains("ic_cloud_upload_white"))), Screen());
        Click("ic_cloud_upload_white");
        Click("Otherwise pick a folder manually");
        Click("Pick a folder");
        Click("DCIM");
        Assert.True(RunUntil(() => Screen().Contains("Folder 'DCIM'")), Screen());
        Click("Pick this folder");
        // The wait ends once the saved container mentions R0010012, the third photo.
        Assert.True(RunUntil(() => Screen().Contains("Online Projects") && p.getSlideContainerFileUnzipped().readAllText().Contains("R0010012"), 10), Screen());
        for (int i = 0; i < 3; i++)
        {
            var copy = waypoints[i].markerV3.getLocal360Photos().Single().localPhotoFile;
            // The photo must be a copy in the project, not the file left in DCIM.
            Assert.NotEqual(dcim, copy.parentDir.path);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dcim, "R00100" + (10 + i) + ".jpg")), copy.readAllBytes());
        }
    }
}
