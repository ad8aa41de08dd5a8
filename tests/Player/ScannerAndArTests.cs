using System;
using System.IO;
using System.Linq;
using BrisaLio;
using CaldaDor;
using CaldaDor.UI;
using GarroTra;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class ScannerAndArTests : PlayerTest
{
    public override void Dispose() { SystemInfo.supportsGyroscope = false; base.Dispose(); }

    [Fact]
    public void ScannerWaitsForTrackerData()
    {
        // The scanner button is a field of the start screen that its scene turns on.
        Environment.SetEnvironmentVariable("STUB_SCENE_FIELDS", "CaldaDor.UI.MainScreen.show3dScannerButton=true");
        StartPlayer();
        Click("dot11");
        Click("3D Object Scanner");
        Assert.True(RunUntil(() => OdometryTracker.instance(false) != null && OdometryTracker.instance(false).enabled));
        RunUntil(() => false, 2);
        // The tracker stand-in reports no keyframes or points: the progress stays at 0.
        Assert.Contains("3D Object Scanner\n[update26]\n[questions1]\n[25398]\nPlease wait...\n0", Screen());
        // Its help covers the screen: the scanner's buttons are out of reach until it is closed.
        Click("questions1");
        Assert.True(RunUntil(() => Screen().Contains("Move around an object")));
        Assert.False(Click("update26"));
        Click("25179");
        Assert.True(Click("update26"));
    }

    [Fact]
    public void ArSlidesFallBackToTheGyroOrStartTheCameraAndTrackerForTheirMarker()
    {
        SystemInfo.supportsGyroscope = true;
        var camera = Path.Combine(dataPath, "camera.jpg");
        File.WriteAllBytes(camera, TourSeed.Jpg(64, 48, Color.yellow));
        Environment.SetEnvironmentVariable("STUB_WEBCAM_IMAGE", camera);
        var t = new TourSeed(Srv);
        ServerHost.Use(Srv);
        t.ArScene("Free room", false);
        t.ArScene("Marker room", true);
        t.Save("1001", "AR tour");
        StartPlayer();
        Click("Public Holos");
        Assert.True(RunUntil(() => Screen().Contains("AR tour")));
        Pointer.Click(UiTree.List().First(n => n.Kind == UiKind.Text && UiTree.Describe(n) == "AR tour").GameObject.transform.parent.Find("Image").gameObject);
        // Without a running odometry tracker the marker-less AR slide falls back to the gyro.
        Assert.True(RunUntil(() => Holo != null && Holo.activeSlide != null));
        Assert.Equal("Free room", Holo.activeSlide.slideName);
        Assert.True(Holo.useSensors);
        Assert.False(Holo.useRotationViaTouch);
        // The marker slide shows the camera's frames behind its marker image, and the tracker looks for that marker in them.
        PressKey(KeyCode.RightArrow);
        Assert.True(RunUntil(() => GameObject.Find("MarkerImage for Marker room") != null));
        Assert.True(RunUntil(() => ARBackground.instance(false)?.getBackgroundTexture() is WebCamTexture w && w.isPlaying && w.width == 64));
        Assert.True(Holo.showCameraPreview && OdometryTracker.instance(false).enabled);
        Assert.False(Holo.useSensors || Holo.useRotationViaTouch);
    }
}
