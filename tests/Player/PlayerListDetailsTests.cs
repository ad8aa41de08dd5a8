using System.IO;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

// The player's project list (CaldaDor.UI.HoloPlayerListStart): a project's details are view only.
public class PlayerListDetailsTests : AppTest
{
    [Fact]
    public void TheMakerOfAProjectCannotEditItsTitleOrDescriptionHere()
    {
        // A project that the capture app made on this device: its maker may edit it there.
        var plan = Path.Combine(dataPath, "plan.jpg");
        File.WriteAllBytes(plan, TourSeed.Jpg(64, 32, Color.white));
        ZentaFen.TourManager.newProject(new FileX(plan), out _, out _);
        new GameObject("List").AddComponent<CaldaDor.UI.HoloPlayerListStart>();
        Assert.True(RunUntil(() => Screen().Contains("new project | Local changes")));
        Pointer.Click(UiTree.List().First(n => n.Kind == UiKind.Button && UiTree.Line(n).StartsWith("new project")).GameObject);
        Assert.True(RunUntil(() => Screen().Contains("(Description)")));
        Assert.DoesNotContain(UiTree.List(), n => n.Kind == UiKind.Input && UiTree.Describe(n) == "\"new project\"");
        Assert.True(Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "Ground floor only"));
        Assert.Null(ZentaFen.ProjectStatusManager.getTours().Single().first.description);
    }
}
