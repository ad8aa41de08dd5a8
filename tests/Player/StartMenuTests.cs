/*
 * Drives the player app through its start menu as a user would. A seeded tour appears under My
 * Holos with its thumbnail and opens from a typed link. After an engine reset it is offered from
 * the offline list, and Quit then ends the app.
 */
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class StartMenuTests : PlayerTest
{
    [Fact]
    public void MyHolosOpenByLinkThenRecentlyOpenedAndQuit()
    {
        SeedSiteTour().Save("1001", "Site tour");
        LogIn();
        StartPlayer();
        // Nothing has been opened yet, so the menu has no recently opened entry.
        Assert.DoesNotContain("Recently Opened Holos", Screen());
        Click("My Holos");
        Assert.True(RunUntil(() => Screen().Contains("My Holos") && Screen().Contains("Site tour")));
        // The row shows the project's thumbnail (the first scene's photo, red).
        var row = UiTree.List().First(n => n.Kind == UiKind.Text && UiTree.Describe(n) == "Site tour").GameObject.transform.parent;
        var thumb = row.Find("Image").GetComponent<UnityEngine.UI.Image>();
        Assert.True(RunUntil(() => thumb.sprite != null));
        Assert.True(Near(thumb.sprite.texture.GetPixel(4, 4), Color.red));
        PressKey(KeyCode.Escape);

        Click("Scan QR Code");
        // The id in the typed link matches the one the tour was saved under, so this opens the
        // seeded tour.
        Assert.True(Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "https://app.service.example/explore?page=details&id=1001"));
        Click("Open holo");
        Assert.True(RunUntil(() => Holo != null && Near(ShownColor(), Color.red)));

        // The next start offers the opened tour from the offline cache.
        Engine.Reset();
        // Resetting the engine and starting again acts as a fresh launch of the player, with only
        // the offline cache carried over.
        StartPlayer();
        Click("Recently Opened Holos");
        Assert.True(RunUntil(() => Screen().Contains("Offline Available Holos") && Screen().Contains("Site tour")));
        PressKey(KeyCode.Escape);
        Click("Quit");
        Assert.True(Application.QuitRequested);
    }
}
