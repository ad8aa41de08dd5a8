using System.IO;
using System.Linq;
using GarroTra;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class TourViewerTests : PlayerTest
{
    [Fact]
    public void OpensAPublicTourAndWalksItsSlidesSheetAndTimeTravel()
    {
        var tour = SeedSiteTour();
        tour.Command(hall, "gotoSlide", new HoloCommandValue { slideNr = kitchen.sId });
        tour.Save("1001", "Site tour");
        StartPlayer();
        Click("Public Holos");
        Assert.True(OpenFromList("Site tour"));
        // The scene its node leads to is fetched ahead, before the user goes there.
        Assert.True(RunUntil(() => Directory.GetDirectories(dataPath, "SphereV3_Kitchen*", SearchOption.AllDirectories).Any(d => Directory.GetFiles(d).Length > 0)));
        // Once they are in, no progress bar is left.
        Assert.True(RunUntil(() => !UiTree.List().Any(n => n.Kind == UiKind.Slider), 5), Screen());
        // The first waypoint of the sheet, its photo from the slices, the slide's field of view and heading.
        Assert.Equal("Hall", Holo.activeSlide.slideName);
        Assert.True(Near(ShownColor(), Color.red));
        Assert.Equal(60, Camera.main.fieldOfView);
        Frames(2);
        Assert.Equal(360 - 0.5f * Mathf.Rad2Deg - 90, UserHead.transform.eulerAngles.y, 1);

        Assert.True(Pointer.Click(GameObject.Find("gotoSlide")));
        Assert.True(RunUntil(() => Near(ShownColor(), Color.green)));
        Assert.Equal(75, Camera.main.fieldOfView);
        PressKey(KeyCode.LeftArrow);
        Assert.Equal("Hall", Holo.activeSlide.slideName);
        PressKey(KeyCode.RightArrow);
        Assert.Equal("Kitchen", Holo.activeSlide.slideName);
        Assert.True(Holo.jumpBackInSlideHistory());
        Assert.Equal("Hall", Holo.activeSlide.slideName);

        // The sheet with a hotspot per waypoint; Kitchen's is on the right.
        Click("ic_layers");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<GameObject>().Count(g => g.name == "hotspot") == 2));
        Pointer.Click(Object.FindObjectsOfType<GameObject>().Where(g => g.name == "hotspot").OrderBy(g => g.transform.localPosition.x).Last());
        Assert.True(RunUntil(() => Holo.activeSlide.slideName == "Kitchen" && Near(ShownColor(), Color.green)));
        Assert.Null(GameObject.Find("fpImg"));

        PressKey(KeyCode.LeftArrow);
        Click("ic_timetravel");
        var dates = UiTree.List().First(n => n.Kind == UiKind.Dropdown && UiTree.Describe(n).Contains("2023/06/01"));
        Pointer.Choose(dates.GameObject, 0);
        Assert.True(RunUntil(() => Holo.activeSlide.slideName == "Hall before" && Near(ShownColor(), Color.blue)));

        // Back (after leaving fullscreen) closes the tour and returns to the list.
        Assert.True(RunUntil(() => { if (Holo != null) PressKey(KeyCode.Escape); return Holo == null && Screen().Contains("Latest public holos"); }, 5));
        Assert.Null(GameObject.Find("holo Site tour"));
    }
}
