using System.Linq;
using BrisaLio;
using CaldaDor;
using CaldaDor.UI;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class ScannerAndArTests : PlayerTest
{
    public override void Dispose() { SystemInfo.supportsGyroscope = false; base.Dispose(); }

    [Fact]
    public void ScannerWaitsForTrackerDataAndArSlidesFallBack()
    {
        // The scanner button is a setting of the start screen (off unless the scene turns it on).
        MainScreen.displayMainScreen();
        Object.FindObjectOfType<MainScreen>().show3dScannerButton = true;
        Assert.True(RunUntil(() => Screen().Contains("Public Holos")));
        Click("dot11");
        Click("3D Object Scanner");
        Assert.True(RunUntil(() => OdometryTracker.instance(false) != null && OdometryTracker.instance(false).enabled));
        RunUntil(() => false, 2);
        // The tracker stand-in reports no keyframes or points: the progress stays at 0.
        Assert.Contains("3D Object Scanner\n[update26]\n[questions1]\n[25398]\nPlease wait...\n0", Screen());
        PressKey(KeyCode.Escape);
        PressKey(KeyCode.Escape);

        SystemInfo.supportsGyroscope = true;
        ServerHost.Use(Srv);
        var t = new TourSeed(Srv);
        t.ArScene("Free room", false);
        t.ArScene("Marker room", true);
        t.Save("1001", "AR tour");
        Click("Public Holos");
        Assert.True(RunUntil(() => Screen().Contains("AR tour")));
        Pointer.Click(UiTree.List().First(n => n.Kind == UiKind.Text && UiTree.Describe(n) == "AR tour").GameObject.transform.parent.Find("Image").gameObject);
        // Without a running odometry tracker the marker-less AR slide falls back to the gyro.
        Assert.True(RunUntil(() => Holo != null && Holo.activeSlide != null));
        Assert.Equal("Free room", Holo.activeSlide.slideName);
        Assert.True(Holo.useSensors);
        Assert.False(Holo.useRotationViaTouch);
        // The marker slide registers its marker image with the tracker; camera and sensors stay off.
        PressKey(KeyCode.RightArrow);
        Assert.True(RunUntil(() => GameObject.Find("MarkerImage for Marker room") != null));
        Assert.NotNull(Holo.activeSlide.createdSlideObject.GetComponent<MarkerEventListener>());
        Assert.False(Holo.useSensors || Holo.useRotationViaTouch || Holo.showCameraPreview);
    }
}
