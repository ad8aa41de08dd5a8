/*
 * Shows two pages on a SimpleUiScreen and checks that Escape returns to the first page, active
 * again, and that a second Escape leaves no current UI and disables the screen. Shown reads the
 * first Text under the current UI, which is the page's title, or null when nothing is shown.
 */
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SimpleUiScreenTests : AppTest
{
    class Page : UiScreen
    {
        readonly string title;
        public Page(string title) { this.title = title; }
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            f.newDefaultVerticalContainer(target).aEx_addChild(f.newText(title));
        }
    }

    static string Shown(SimpleUiScreen ui)
    {
        var ui2 = ui.getCurrentUi();
        return ui2 == null ? null : ui2.GetComponentInChildren<Text>().text;
    }

    [Fact]
    public void BackKeyReturnsToThePreviousScreenThenClosesTheLast()
    {
        var ui = SimpleUiScreen.getOrAddScreen("MainScreen");
        Frames(3);
        Assert.True(ui.show(new Page("first")));
        Assert.True(ui.show(new Page("second")));
        Frames(3);
        Assert.Equal("second", Shown(ui));

        PressKey(KeyCode.Escape);
        Assert.Equal("first", Shown(ui));
        Assert.True(ui.getCurrentUi().activeInHierarchy);

        PressKey(KeyCode.Escape);
        Assert.Null(ui.getCurrentUi());
        Assert.False(ui.enabled);
    }
}
