/*
 * Starts the app as its scene would, by adding GalroLia.JobWalkStart to a new object, then runs
 * frames until START shows. It clicks the node described exactly as START and checks that the
 * empty, logged-out project list appears with its banner and footer.
 */
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

public class AppStartTests : AppTest
{

    [Fact]
    public void CaptureAppStartsOnTheEmptyProjectListWithLoginBannerAndFooter()
    {
        new GameObject("JobWalkStart").AddComponent<GalroLia.JobWalkStart>();
        Assert.True(RunUntil(() => Screen().Contains("START")));
        Assert.True(Pointer.Click(UiTree.List().First(n => UiTree.Describe(n) == "START").GameObject));
        Assert.True(RunUntil(() => Screen().Contains("Online Projects")));
        var screen = Screen();
        Assert.Contains("You are not logged in", screen);
        Assert.Contains("LOGIN", screen);
        Assert.Contains("New Project", screen);
        Assert.Contains("Online Projects", screen);
        Assert.Contains("Currently there are no Projects on this device", screen);
    }
}
