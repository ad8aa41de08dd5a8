using System;
using System.IO;
using System.Linq;
using CaldaDor;
using UnityEngine;
using UnityStub;

namespace Player;

// The player app from its start, with the server stand-in holding tours made by TourSeed.
public abstract class PlayerTest : AppTest
{
    protected string Srv => Path.Combine(dataPath, "server");
    protected Slide hall, kitchen;

    protected static UiNode Node(string label) => UiTree.List().First(n => UiTree.Describe(n).Contains(label));
    protected static bool Click(string label) => Pointer.Click(Node(label).GameObject);
    protected static Holobuilder Holo => Holobuilder.instance;

    // Site tour: sheet "Ground floor" with Hall (red; a time travel step "Hall before", blue) and Kitchen (green).
    protected TourSeed SeedSiteTour()
    {
        ServerHost.Use(Srv);
        var t = new TourSeed(Srv);
        hall = t.Scene("Hall", Color.red, 0.5f, 60, 0.25f, 0.5f, new DateTime(2024, 3, 1));
        kitchen = t.Scene("Kitchen", Color.green, 0f, 75, 0.75f, 0.5f, new DateTime(2024, 3, 1));
        t.Scene("Hall before", Color.blue, 0f, 70, 0, 0, new DateTime(2023, 6, 1), hall);
        return t;
    }

    protected void StartPlayer()
    {
        CaldaDor.UI.MainScreen.displayMainScreen();
        RunUntil(() => Screen().Contains("Public Holos"));
    }

    // Clicks the row picture of the named project in a project list and waits for its first slide.
    protected bool OpenFromList(string name)
    {
        if (!RunUntil(() => Screen().Contains(name))) return false;
        var caption = UiTree.List().First(n => n.Kind == UiKind.Text && UiTree.Describe(n) == name).GameObject;
        Pointer.Click(caption.transform.parent.Find("Image").gameObject);
        return RunUntil(() => Holo != null && ShownColor() != null);
    }

    // The colour of the photo on the active slide's sphere once its full-size slices are shown.
    protected static Color? ShownColor()
    {
        var go = Holo == null || Holo.activeSlide == null ? null : Holo.activeSlide.createdSlideObject;
        var slice = go == null ? null : go.GetComponentsInChildren<MeshRenderer>().FirstOrDefault(r => r.gameObject.name.StartsWith("Slice"));
        return slice == null ? (Color?)null : ((Texture2D)slice.material.mainTexture).GetPixel(8, 8);
    }

    protected static bool Near(Color? c, Color want) => c != null && Math.Abs(c.Value.r - want.r) + Math.Abs(c.Value.g - want.g) + Math.Abs(c.Value.b - want.b) < 0.1f;
}
