/*
 * Exercises waypoints on a freshly created sheet. A tap adds a waypoint named after its order and
 * holding a 2048 by 1024 camera photo. A long press followed by a drag moves it along the plan,
 * and the upload icon queues the project for upload. Escape asks before leaving without an upload,
 * and a collab owner's upload asks for project details and rejects an area of 0. Each test starts
 * from NewProjectOnSheetScreen, taps the sheet and clicks the same labelled button before acting.
 */
using System.Linq;
using CaldaDor.DataModel;
using UnityEngine;
using UnityStub;
using Xunit;
using ZentaFen;

namespace Capture;

public class WaypointTests : CaptureTest
{
    [Fact]
    public void TapAddsAWaypointWithTheCameraPhotoLongPressDragsItAndTheUploadIconMarksThePendingUpload()
    {
        NewProjectOnSheetScreen();
        var wp = TapSheet(0);
        Assert.Equal("1. Scene", wp.slideName);
        var photo = new Texture2D(2, 2);
        // The photo file is read back from the waypoint's marker and decoded, so the size check is
        // on the stored image, not on a texture in memory.
        photo.LoadImage(wp.markerV3.getLatestLocal360Photo().localPhotoFile.readAllBytes());
        Assert.Equal((2048, 1024), (photo.width, photo.height));
        Click("[25179]");
        // The drag below needs the waypoint's object and its collider to exist, so the test waits
        // for both.
        Assert.True(RunUntil(() => wp.createdSlideObject != null && wp.createdSlideObject.GetComponent<Collider>() != null));

        var x = wp.getPositionOnFp(Plan).x;
        var at = OnScreen(wp.createdSlideObject);
        Pointer.PressAt(at);
        // The press is held for half a second before moving, so it counts as the long press that
        // starts a drag.
        WaitSeconds(0.5f);
        Pointer.MoveTo(at + new Vector2(100, 0));
        Frames(3);
        Pointer.ReleaseAt(at + new Vector2(100, 0));
        Frames(3);
        // Moving 100 screen pixels to the right must shift the waypoint by more than 0.05 along
        // the plan's x.
        Assert.True(wp.getPositionOnFp(Plan).x > x + 0.05f);

        Click("[ic_cloud_upload_white]");
        Assert.True(RunUntil(() => ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD).Count == 1));
    }

    [Fact]
    public void ClosingTheSheetScreenWithoutUploadAsksFirst()
    {
        NewProjectOnSheetScreen();
        TapSheet(0);
        Click("[25179]");
        var logged = new System.Collections.Generic.List<string>();
        // Every log message is collected while the screen is closed, so the end can check that
        // leaving never logged the missing-screen message; the handler is removed before that
        // check.
        Application.LogCallback log = (m, s, t) => logged.Add(m);
        Application.logMessageReceived += log;
        PressKey(KeyCode.Escape);
        WaitFor("Close project without starting upload?");
        // CANCEL must keep the sheet screen open; the second Escape then takes the exit path.
        Click("CANCEL");
        Assert.NotNull(Sheet());
        PressKey(KeyCode.Escape);
        Click("EXIT WITHOUT UPLOAD");
        Assert.True(RunUntil(() => Fpm == null));
        Application.logMessageReceived -= log;
        Assert.DoesNotContain(logged, m => m.Contains("No screen avaiable"));
    }

    // A collab-plan owner's upload asks for the project's details; an area of 0 is refused with the warning shown.
    [Fact]
    public void ACollabOwnersUploadAsksForAreaAndAddressAndRefusesAnAreaOf0WithTheWarning()
    {
        StartOnProjectList();
        LogIn("fm@example.com", "user_role_fm");
        Engine.Reset();
        ResetDeviceList();
        NewProjectOnSheetScreen();
        TapSheet(0);
        Click("[25179]");
        Click("[ic_cloud_upload_white]");
        Click("Public");
        Click("UPLOAD");
        WaitFor("Project Area*");
        Frames(30);
        // Field finds the last node whose description equals the label and takes the node two
        // places after it as that label's input, so it depends on the order UiTree.List gives for
        // the details form.
        UiNode Field(string label) { var l = UiTree.List(); return l[l.FindLastIndex(n => UiTree.Describe(n) == label) + 2]; }
        Pointer.Type(Field("Project Name*").GameObject, "Site");
        Pointer.Type(Field("Project Area*").GameObject, "0");
        Pointer.Type(Field("Project Address*").GameObject, "Main Street 1");
        Click("UPLOAD");
        WaitFor("A project area must be larger than 0");
        // The refused area leaves the same form open, so only the area field is typed again.
        Pointer.Type(Field("Project Area*").GameObject, "120");
        Click("UPLOAD");
        var p = ProjectStatusManager.getTours().Single().first;
        Assert.True(RunUntil(() => p.status == HoloStatus.Synced, 60), p.status + "\n" + Screen());
        // The typed area and address must end up on the synced project as sqrftUse and address.
        Assert.Equal((120, "Main Street 1"), (p.sqrftUse, p.address));
    }
}
