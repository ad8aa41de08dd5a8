/*
 * Drives the capture app through adding a second floor-plan sheet from a picked image. It then
 * checks that the sheet arrows and the sheet dropdown both switch between the two sheets, and that
 * both sheets are shown at nearly the same on-screen size. It also checks that a tap near a corner
 * places a waypoint near the plan's edges, and that the sheet list screen deletes the added sheet.
 * LongestSideOnScreen measures the shown sheet's collider in screen pixels, so the size checks
 * compare what is drawn rather than the images' pixel sizes.
 */
using System.Linq;
using CaldaDor.DataModel;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityStub;
using Xunit;
using ZentaFen;

namespace Capture;

public class SheetTests : CaptureTest
{
    [Fact]
    public void AnAddedSheetIsReachedByTheArrowsAndTheDropdownAndASheetCanBeRemoved()
    {
        Project project; SlideContainer sc;
        // The first plan is 80 by 40 pixels and the second 3000 by 2000, so the size comparison
        // below only passes if each sheet is scaled to the screen rather than drawn at its own
        // pixel size.
        TourManager.newProject(new FileX(Png("plan1.png", 80, 40)), out project, out sc, "Ground");
        ResetDeviceList();
        Png("plan2.png", 3000, 2000);
        StartApp();
        Click(project.name);
        Click("ADD ADDITIONAL SHEET");
        Click("Pick a file");
        Click("plan2");
        Click("[25179]");
        Click("OK");
        Click("OK");
        Assert.True(RunUntil(() => Sheet() != null));
        Assert.Contains("Ground | *plan2.png", Screen());
        var large = LongestSideOnScreen();
        // The project and its slide container are read again from the status manager, because the
        // app was started after newProject returned them.
        project = ProjectStatusManager.getTours().Single().first;
        sc = project.getSlideContainer();
        var sheets = sc.getFloorplanSlides();
        Assert.Equal(2, sheets.Count);

        // Whichever sheet is shown, the arrow leading to the other one is clicked: next from the
        // first sheet, back from the second.
        Click(Plan == sheets[0] ? "[next]" : "[back]");
        var other = Plan;
        Assert.InRange(LongestSideOnScreen(), large * 0.98f, large * 1.02f);
        Assert.True(large > 500, "longest side " + large + " px");
        // With two sheets, IndexOf(other) ^ 1 is the index of the sheet not currently shown: 0
        // becomes 1 and 1 becomes 0, so the dropdown must switch away from other.
        Pointer.Choose(UiTree.List().First(n => n.Kind == UiKind.Dropdown).GameObject, sheets.IndexOf(other) ^ 1);
        Frames(30);
        Assert.NotSame(other, Plan);
        // The tap is offset from the centre by 0.9 of the collider's extents, so it lands near a
        // corner, and each plan coordinate is expected below 0.1 or above 0.9.
        var corner = TapSheet(0, Sheet().GetComponent<Collider>().bounds.extents * 0.9f).getPositionOnFp(Plan);
        Assert.All(new[] { corner.x, corner.y }, v => Assert.True(v < 0.1f || v > 0.9f, "waypoint at " + v));

        SimpleUiScreen.getOrAddScreen("MainScreen").show(new JWSheetCRUDUI(project, sc, null));
        Assert.True(RunUntil(() => Screen().Contains("plan2.png")));
        // The last toggle on the sheet list is taken as the added sheet's row, which is why only
        // "Ground" may remain after Delete.
        Pointer.Click(UiTree.List().Where(n => n.Kind == UiKind.Toggle).Last().GameObject);
        Click("Delete");
        Assert.Single(sc.getFloorplanSlides());
        Assert.Equal("Ground", sc.getFloorplanSlides()[0].slideName);
    }

    // The sheet's longest side in screen pixels.
    static float LongestSideOnScreen()
    {
        var b = Sheet().GetComponent<Collider>().bounds;
        // Both corners of the bounds are projected, and the absolute differences are taken, so the
        // result does not depend on which corner ends up with the smaller screen coordinate.
        var d = UnityEngine.Camera.main.WorldToScreenPoint(b.max) - UnityEngine.Camera.main.WorldToScreenPoint(b.min);
        return Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y));
    }
}
