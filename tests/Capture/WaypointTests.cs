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
        photo.LoadImage(wp.markerV3.getLatestLocal360Photo().localPhotoFile.readAllBytes());
        Assert.Equal((2048, 1024), (photo.width, photo.height));
        Click("[25179]");
        Assert.True(RunUntil(() => wp.createdSlideObject != null && wp.createdSlideObject.GetComponent<Collider>() != null));

        var x = wp.getPositionOnFp(Plan).x;
        var at = OnScreen(wp.createdSlideObject);
        Pointer.PressAt(at);
        WaitSeconds(0.5f);
        Pointer.MoveTo(at + new Vector2(100, 0));
        Frames(3);
        Pointer.ReleaseAt(at + new Vector2(100, 0));
        Frames(3);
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
        Application.LogCallback log = (m, s, t) => logged.Add(m);
        Application.logMessageReceived += log;
        PressKey(KeyCode.Escape);
        WaitFor("Close project without starting upload?");
        Click("CANCEL");
        Assert.NotNull(Sheet());
        PressKey(KeyCode.Escape);
        Click("EXIT WITHOUT UPLOAD");
        Assert.True(RunUntil(() => Fpm == null));
        Application.logMessageReceived -= log;
        Assert.DoesNotContain(logged, m => m.Contains("No screen avaiable"));
    }
}
