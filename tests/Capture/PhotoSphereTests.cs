/*
 * Builds a project with two photographed waypoints, opens a waypoint's 360° sphere by tapping its
 * object, and tests room links, retake, delete and background slicing. Links are made and removed
 * by tapping fixed screen points in the sphere. Each test then reads the waypoint's Slide nodes or
 * Plan.slideNodes to check the result. OpenSphere expects a waypoint object that already has a
 * collider, which TwoWaypoints waits for.
 */
using System.Linq;
using CaldaDor.DataModel;
using GalroLia;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Capture;

public class PhotoSphereTests : CaptureTest
{
    // Two waypoints with photos, back on the sheet.
    (Slide, Slide) TwoWaypoints()
    {
        NewProjectOnSheetScreen();
        var first = TapSheet(-2);
        Click("[25179]");
        RunUntil(() => false, 5.1f); // the app takes a new waypoint 5 s (clock time) after the last
        var second = TapSheet(2);
        WaitFor("You can create links to other rooms");
        Click("[25179]");
        Click("[25179]");
        // Waits for the collider so the second waypoint's object can be tapped later.
        Assert.True(RunUntil(() => second.createdSlideObject != null && second.createdSlideObject.GetComponent<Collider>() != null));
        return (first, second);
    }

    void OpenSphere(Slide wp)
    {
        Pointer.TapAt(OnScreen(wp.createdSlideObject));
        // The retake button showing means the sphere view has opened.
        WaitFor("[retake]");
        Click("[25179]"); // the help on links covers the screen until it is closed
        Assert.True(RunUntil(() => wp.createdSlideObject.GetComponentInChildren<Collider>() != null));
    }

    [Fact]
    public void TheSphereShowsThePhotoATapLinksToAnotherRoomAndTheLinkCanBeDeleted()
    {
        var (first, second) = TwoWaypoints();
        OpenSphere(second);
        Frames(3);
        Assert.DoesNotContain("Loading 360° image", Screen());
        var photo = (Texture2D)second.createdSlideObject.GetComponentInChildren<Renderer>().material.mainTexture;
        // The sphere's texture is the waypoint's 2048 by 1024 photo.
        Assert.Equal((2048, 1024), (photo.width, photo.height));

        // The same screen point is tapped twice: first to add a link, then, once the link exists
        // there, to ask for its deletion.
        var at = new Vector2(700, 500);
        Pointer.TapAt(at);
        WaitFor("Select room for link");
        Click("1. Scene");
        Assert.True(RunUntil(() => second.nodes.Any(n => n.command.name == "gotoSlide")));
        Frames(5);
        Pointer.TapAt(at);
        WaitFor("Do you want to delete this link?");
        Click("DELETE");
        Assert.True(RunUntil(() => !second.nodes.Any(n => n.command.name == "gotoSlide")));

        // Back on the sheet, it and its waypoints are where they were.
        PressKey(KeyCode.Escape);
        Assert.True(RunUntil(() => Sheet() != null && first.createdSlideObject != null && first.createdSlideObject.GetComponent<Collider>() != null));
        var p = OnScreen(first.createdSlideObject);
        // The first waypoint must still project inside the screen bounds.
        Assert.True(p.x > 0 && p.x < UnityEngine.Screen.width && p.y > 0 && p.y < UnityEngine.Screen.height, p.ToString());
    }

    [Fact]
    public void AfterReopeningTheSphereTheTappedLinkIsTheOneDeleted()
    {
        var (_, second) = TwoWaypoints();
        // Another 5 s wait lets TapSheet(0) add a third waypoint.
        RunUntil(() => false, 5.1f);
        TapSheet(0);
        Click("[25179]");
        Assert.True(RunUntil(() => Sheet() != null && second.createdSlideObject != null && second.createdSlideObject.GetComponent<Collider>() != null));
        Pointer.TapAt(OnScreen(second.createdSlideObject));
        Assert.True(RunUntil(() => second.createdSlideObject.GetComponentInChildren<Collider>() != null));
        Vector2 a = new Vector2(700, 500), b = new Vector2(1200, 500);
        // Point a links to 1. Scene and point b to 3. Scene, so the gotoSlide count goes to 1 and
        // then to 2.
        foreach (var (at, room) in new[] { (a, "1. Scene"), (b, "3. Scene") })
        {
            Pointer.TapAt(at);
            WaitFor("Select room for link");
            Click(room);
            Assert.True(RunUntil(() => second.nodes.Count(n => n.command.name == "gotoSlide") == (at == a ? 1 : 2)));
            Frames(5);
        }
        // The last gotoSlide node is b's link, the one that must survive.
        var kept = second.nodes.Last(n => n.command.name == "gotoSlide");
        PressKey(KeyCode.Escape);
        Assert.True(RunUntil(() => Sheet() != null && second.createdSlideObject != null && second.createdSlideObject.GetComponent<Collider>() != null));

        Pointer.TapAt(OnScreen(second.createdSlideObject));
        Assert.True(RunUntil(() => second.createdSlideObject.GetComponentInChildren<Collider>() != null));
        Frames(5);
        // After reopening, tapping a must delete a's link, so the node that remains is the same
        // object as kept.
        Pointer.TapAt(a);
        WaitFor("Do you want to delete this link?");
        Click("DELETE");
        Assert.True(RunUntil(() => second.nodes.Count(n => n.command.name == "gotoSlide") == 1));
        Assert.Same(kept, second.nodes.Single(n => n.command.name == "gotoSlide"));
    }

    [Fact]
    public void RetakeReplacesThePhotoAndDeleteRemovesTheWaypoint()
    {
        var (first, second) = TwoWaypoints();
        OpenSphere(second);
        var old = second.markerV3.getLatestLocal360Photo().localPhotoFile;
        Click("[retake]");
        Click("RETAKE IMAGE");
        Click("[ic_retakeImg_circle]");
        Assert.True(RunUntil(() => second.hasOneOrMoreLocalPhotos() && second.markerV3.getLatestLocal360Photo().localPhotoFile != old));
        // Exactly one photo is queued for upload after the retake.
        Assert.Single(second.markerV3.local360PhotosToUpload);

        Click("[can]");
        Click("DELETE");
        Assert.True(RunUntil(() => !Plan.slideNodes.Contains(second)));
        Assert.Contains(first, Plan.slideNodes);
    }

    [Fact]
    public void WithBackgroundProcessingOnTheAcceptedPhotoIsSliced()
    {
        PlayerPrefs.SetInt("processingOnBg", 1);
        NewProjectOnSheetScreen();
        var wp = TapSheet(0);
        // Slices are not made when the waypoint is placed, only after its photo is accepted; up to
        // 60 s is allowed for that.
        Assert.False(wp.hasAllSlicesCreated());
        Click("[25179]");
        Assert.True(RunUntil(() => wp.hasAllSlicesCreated(), 60));
    }
}
