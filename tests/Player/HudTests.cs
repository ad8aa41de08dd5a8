using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class HudTests : PlayerTest
{
    public override void Dispose() { SystemInfo.supportsGyroscope = false; base.Dispose(); }

    [Fact]
    public void HudPanelsAndRadialMenuSteerTheTour()
    {
        SeedSiteTour().Save("1001", "Site tour");
        StartPlayer();
        Click("Public Holos");
        Assert.True(OpenFromList("Site tour"));

        Click("ic_list_white");
        Pointer.Click(UiTree.List().First(n => UiTree.Describe(n) == "Kitchen").GameObject);
        Assert.True(RunUntil(() => Near(ShownColor(), Color.green)));
        Click("ic_list_white");
        Assert.DoesNotContain("Ground floor", Screen());

        Click("ic_layers");
        Assert.True(RunUntil(() => GameObject.Find("fpImg") != null));
        Click("ic_compress");
        Assert.True(RunUntil(() => GameObject.Find("fpImg") == null));

        var fov = Camera.main.fieldOfView;
        Click("ic_zoom_in");
        Assert.True(Camera.main.fieldOfView < fov);
        Click("ic_zoom_out");
        Assert.Equal(fov, Camera.main.fieldOfView);
        var full = UnityEngine.Screen.fullScreen;
        Click("ic_fullscreen");
        Assert.Equal(!full, UnityEngine.Screen.fullScreen);
        Click("ic_fullscreen");

        Click("ic_question");
        Assert.Contains("The Projects Folder is located at", Screen());
        Click("Open Projects Folder");
        Assert.EndsWith("/Zenterio/Projects", Application.OpenedUrls.Last());
        Click("[25179]");
        Frames(2);
        Assert.DoesNotContain("Open Projects Folder", Screen());
    }

    [Fact]
    public void OnAPhoneTheStereoSwitchOpensTheRadialMenu()
    {
        // A phone with a gyroscope, tilted to look 50° down where the radial menu floats: the HUD offers its stereo switch, which brings up the menu.
        Environment.SetEnvironmentVariable("STUB_PLATFORM", "Android");
        SystemInfo.supportsGyroscope = true;
        InputFeed.SetGyro(Quaternion.AngleAxis(40, Vector3.right));
        SeedSiteTour().Save("1001", "Site tour");
        StartPlayer();
        Click("Public Holos");
        Assert.True(OpenFromList("Site tour"));
        Click("ic_mono_stereo");
        Assert.True(Holo.stereoMode && Holo.getFlyingMenuContainer().activeInHierarchy);
        // On a tour of one sheet the radial menu's next leads to the sheet's next scene; a still head leaves stereo on.
        Assert.True(Click("[next]"), Screen());
        Assert.True(RunUntil(() => Near(ShownColor(), Color.green)));
        Frames(90);
        Assert.True(Holo.stereoMode);
        Click("social24");
        Assert.Equal("https://app.service.example/explore?page=details&id=1001", GUIUtility.systemCopyBuffer);
        // The switches start from the state the menu was built with (mono, no sensors).
        Click("ic_mono_stereo");
        Click("ic_mono_stereo");
        Assert.False(Holo.stereoMode || Holo.useSensors);
        Click("direction38");
        Assert.True(Holo.useSensors);
    }

    [Fact]
    public void OnAPhoneASheetOpensAnotherIsPickedAndItCloses()
    {
        // A phone's footer has no sheet close button; the sheet still opens, switches and closes.
        Environment.SetEnvironmentVariable("STUB_PLATFORM", "Android");
        SeedTwoSheets();
        var errors = new List<string>();
        Application.LogCallback log = (m, s, t) => { if (t == LogType.Exception) errors.Add(m + s); };
        Application.logMessageReceived += log;
        StartPlayer();
        Click("Public Holos");
        Assert.True(OpenFromList("Site tour"));
        Click("ic_layers");
        Assert.True(RunUntil(() => GameObject.Find("fpImg") != null));
        Pointer.Choose(Node("Upper floor").GameObject, 1);
        Assert.True(RunUntil(() => GameObject.Find("fpImg") is GameObject g && Near(g.GetComponent<SpriteRenderer>().sprite.texture.GetPixel(8, 8), Color.gray)));
        Click("ic_layers");
        Assert.True(RunUntil(() => GameObject.Find("fpImg") == null));
        Application.logMessageReceived -= log;
        Assert.Empty(errors);
    }

    // The site tour with a second sheet, "Upper floor" (grey): a tour of more than one slide.
    void SeedTwoSheets()
    {
        var tour = SeedSiteTour();
        var upper = new Slide(tour.Tour) { slideName = "Upper floor" };
        upper.setDefaultFloorplanSlideAttributes();
        upper.floorplanDetails.url = upper.thumbnailUrl = tour.Put(TourSeed.Jpg(200, 100, Color.gray), "image/jpeg");
        tour.Tour.addSlide(upper);
        tour.Save("1001", "Site tour");
    }
}
