/*
 * Runs the touch gesture study from its start screens in a scene built by hand and checks its
 * first task. Dragging the cube from the origin to the grid point on its right places it there.
 * The model then advances to step 1 and the next instruction is shown.
 */
using System.Linq;
using ObteTia.TouchGestures;
using ObteTia.TouchGestures.TestUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Xunit;

namespace Sensors;

public class TouchGestureStudyTests : AppTest
{
    /// <summary>
    /// Presses the first active button whose child text equals the label exactly; First fails the
    /// test when none matches, and three frames let the screen change.
    /// </summary>
    static void Click(string label)
    {
        Assert.True(Pointer.Click(Object.FindObjectsOfType<Button>().First(b => b.isActiveAndEnabled && b.GetComponentInChildren<Text>().text == label).gameObject));
        Frames(3);
    }

    [Fact]
    public void AfterNextADragMovesTheCubeOntoItsTargetAndTheNextTaskShows()
    {
        // What the study's scene holds and the code looks up: the main camera and "Grid" with its 18 points.
        var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        cam.transform.position = new Vector3(0, 0, -10);
        var grid = new GameObject("Grid");
        for (int i = 0; i < 18; i++) new GameObject("Point" + i).transform.SetParent(grid.transform);
        // Indices wrap with i % 3 and i / 3 % 3, so the 18 points share nine positions on a 3×3
        // lattice; Point1 sits at (1, 0, 0), the drag's target.
        for (int i = 0; i < 18; i++) grid.transform.GetChild(i).position = new Vector3(i % 3, i / 3 % 3, 0);

        var scene = new GameObject("TouchGestureTests");
        // The object stays inactive while its three components are attached, so they all start
        // together once it is activated.
        scene.SetActive(false);
        scene.AddComponent<TouchGestureTestsStartUi>();
        scene.AddComponent<SimpleUiScreen>();
        scene.AddComponent<MainThread>();
        scene.SetActive(true);
        Frames(40);
        Click("Next");
        Click("Weiter");
        Click("Weiter");
        Click("Start");

        var cube = GameObject.Find("MovableCube");
        var camera = cam.GetComponent<Camera>();
        Assert.Equal(Vector3.zero, cube.transform.position);
        // Both ends are projected through the camera at z = -10, so the screen drag covers exactly
        // one world unit to the right.
        Pointer.Drag(cube, camera.WorldToScreenPoint(Vector3.zero), camera.WorldToScreenPoint(new Vector3(1, 0, 0)), 5);
        Frames(2);

        Assert.True(Vector3.Distance(new Vector3(1, 0, 0), cube.transform.position) < 0.01f);
        Assert.Equal(1, ModelController.instance(false).currentStep);
        Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.isActiveAndEnabled && t.text == "nach rechts");
    }
}
