/*
 * Checks that the mouse wheel and a two-finger pinch both change the main camera's field of view.
 * It starts at 60 degrees and stays between 15 and 110.
 */
using GarroTra;
using ObteTia;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Sensors;

public class ZoomTests : AppTest
{
    /// <summary>
    /// The finger sits at y 300 and has moved dx pixels along x in this frame.
    /// </summary>
    static Touch Finger(int id, float x, float dx)
    {
        return new Touch { fingerId = id, position = new Vector2(x, 300), deltaPosition = new Vector2(dx, 0), phase = TouchPhase.Moved };
    }

    [Fact]
    public void WheelAndPinchChangeTheFieldOfViewWithinItsBounds()
    {
        ZoomableV2.instance();
        var cam = UserHead.mainCamera.GetComponent<Camera>();
        Frames();
        Assert.Equal(60f, cam.fieldOfView);

        InputFeed.Scroll(1);
        Frames();
        Assert.True(cam.fieldOfView < 60f);
        for (int i = 0; i < 100; i++) { InputFeed.Scroll(1); Frames(); }
        // A hundred more wheel steps would go past the lower bound, which holds at 15.
        Assert.Equal(15f, cam.fieldOfView);

        // Two fingers move 100 px closer: the view widens by 8 degrees.
        InputFeed.SetTouches(Finger(0, 400, 50), Finger(1, 600, -50));
        Frames();
        // From 15 the pinch adds 8 degrees, giving 23, compared to three decimal places.
        Assert.Equal(23f, cam.fieldOfView, 3);
        for (int i = 0; i < 20; i++) { InputFeed.SetTouches(Finger(0, 400, 50), Finger(1, 600, -50)); Frames(); }
        // Twenty more pinches would add 160 degrees to 23, so the value stops at the upper bound
        // of 110.
        Assert.Equal(110f, cam.fieldOfView);
    }
}
