using GarroTra;
using ObteTia;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Sensors;

public class GyroTests : AppTest
{
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, "expected " + expected + " but was " + actual);
    }

    [Fact]
    public void TheCameraTurnsWithTheGyroAttitude()
    {
        SystemInfo.supportsGyroscope = true;
        try
        {
            GyroControllerV3.instance();
            var head = UserHead.transform;
            // The phone lying flat, screen up: the camera looks down.
            InputFeed.SetGyro(Quaternion.identity);
            Frames();
            Near(Vector3.down, head.forward);
            // Held upright: it looks ahead; then turned to the left about the vertical.
            InputFeed.SetGyro(Quaternion.AngleAxis(90, Vector3.right));
            Frames();
            Near(Vector3.forward, head.forward);
            InputFeed.SetGyro(Quaternion.AngleAxis(90, Vector3.forward) * Quaternion.AngleAxis(90, Vector3.right));
            Frames();
            Near(Vector3.left, head.forward);
        }
        finally { SystemInfo.supportsGyroscope = false; }
    }
}
