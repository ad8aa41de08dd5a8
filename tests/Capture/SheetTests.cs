using System.Linq;
using CaldaDor.DataModel;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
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
        TourManager.newProject(new FileX(Png("plan1.png", 80, 40)), out project, out sc, "Ground");
        ResetDeviceList();
        Png("plan2.png", 60, 60);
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
        project = ProjectStatusManager.getTours().Single().first;
        sc = project.getSlideContainer();
        var sheets = sc.getFloorplanSlides();
        Assert.Equal(2, sheets.Count);

        Click(Plan == sheets[0] ? "[next]" : "[back]");
        var other = Plan;
        Pointer.Choose(UiTree.List().First(n => n.Kind == UiKind.Dropdown).GameObject, sheets.IndexOf(other) ^ 1);
        Frames(30);
        Assert.NotSame(other, Plan);

        SimpleUiScreen.getOrAddScreen("MainScreen").show(new JWSheetCRUDUI(project, sc, null));
        Assert.True(RunUntil(() => Screen().Contains("plan2.png")));
        Pointer.Click(UiTree.List().Where(n => n.Kind == UiKind.Toggle).Last().GameObject);
        Click("Delete");
        Assert.Single(sc.getFloorplanSlides());
        Assert.Equal("Ground", sc.getFloorplanSlides()[0].slideName);
    }
}
