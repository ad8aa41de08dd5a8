/*
 * Checks three start menu rules. Public Holos pages through tours as the list is scrolled to its
 * end. Settings keeps its switches and clamps or rejects the frame rate. A file intent opens the
 * holo file it names.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class StartMenuRulesTests : PlayerTest
{
    [Fact]
    public void PublicHolosLoadTheNextPageWhenTheListReachesItsEnd()
    {
        SeedSiteTour().Save("1001", "Site tour", 5000);
        for (int i = 0; i < 14; i++)
        {
            var t = new TourSeed(Srv);
            t.Scene("S", Color.gray, 0, 70, 0.5f, 0.5f, DateTime.Now);
            // Values 100 to 113 rank below Site tour's 5000. With the newest first, page one is
            // Site tour plus Tour 13 to Tour 3, and page two is Tour 2 to Tour 0.
            t.Save("" + (1100 + i), "Tour " + i, 100 + i);
        }
        StartPlayer();
        Click("Public Holos");
        Assert.True(RunUntil(() => Screen().Contains("Site tour")));
        var list = UiTree.List().First(n => n.Kind == UiKind.Scroll).GameObject;
        // Newest first, 12 a page: the second page (Tour 2 to Tour 0) comes when the end is reached, and nothing after it.
        Assert.True(RunUntil(() => { Pointer.Scroll(list, new Vector2(0, -2000)); return Screen().Contains("Tour 0"); }));
        // No loading text after the last tour, so no third page is requested.
        Assert.DoesNotContain("Loading holo", Screen());
    }

    [Fact]
    public void SettingsKeepTheSwitchesAndClampTheFrameRate()
    {
        StartPlayer();
        Click("Settings");
        Click("Show Pause Buttons");
        Click("Show Multi User Button");
        var rate = UiTree.List().First(n => n.Kind == UiKind.Input).GameObject;
        // 5000 is over the limit and is saved as 1000.
        Pointer.Type(rate, "5000");
        Click("Save");
        Frames(3);
        Assert.True(CaldaDor.HoloSettings.getShowPauseButtons() && CaldaDor.HoloSettings.getShowNetwork());
        Assert.Equal(1000, Application.targetFrameRate);
        Click("Settings");
        // Text that isn't a number is refused with a message, and the earlier 1000 stays.
        Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "fast");
        Click("Save");
        Frames(3);
        Assert.Contains("Framerate=fast is not a valid number", Screen());
        Assert.Equal(1000, Application.targetFrameRate);
    }

    [Fact]
    public void AFileIntentOpensTheHoloFile()
    {
        var holo = SeedSiteTour().Save("1001", "Site tour");
        StartPlayer();
        Intent("file://" + holo);
        Assert.True(RunUntil(() => Holo != null && Near(ShownColor(), Color.red)));
        // The holo file opens on its Hall scene.
        Assert.Equal("Hall", Holo.activeSlide.slideName);
    }
}
