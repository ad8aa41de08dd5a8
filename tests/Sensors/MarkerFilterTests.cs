using BrisaLio;
using BrisaLio.MarkerListeners;
using GarroTra;
using UnityEngine;
using Xunit;

namespace Sensors;

public class MarkerFilterTests : AppTest
{
    // The chain CaldaDor.MarkerEventListener builds: filter -> waiting listener -> smooth listener on the marker's object.
    static GameObject Content(out MarkerListener waiting)
    {
        var go = new GameObject("MarkerContent");
        var w = go.AddComponent<WaitingForMarkerFoundListenerMono>();
        w.redirectChild = go.AddComponent<SmoothMarkerListenerMono>();
        waiting = w;
        return go;
    }

    [Fact]
    public void MedianAndAvgFiltersHandOnTheFilteredPose()
    {
        var head = UserHead.mainCamera;
        MarkerListener w1, w2;
        var medianObj = Content(out w1);
        var avgObj = Content(out w2);
        MarkerListener median = new MedianMarkerListener(w1), avg = new AvgMarkerListener(w2);
        Frames();
        for (int i = 0; i < 3; i++)
        {
            median.onMarkerFound(new Vector3(i, 0, 5), Quaternion.Euler(0, 30 * i, 0), 1 + i);
            avg.onMarkerFound(new Vector3(i, 0, 5), Quaternion.Euler(0, 30 * i, 0), 1 + i);
            Frames();
        }
        Frames(60);

        // Median: position and scale over a window of one, the rotation averaged over the recent ones.
        Assert.True(Vector3.Distance(new Vector3(2, 0, 5), medianObj.transform.position) < 0.01f);
        Assert.Equal(3f, medianObj.transform.localScale.x, 2);
        Assert.Equal(30f, medianObj.transform.rotation.eulerAngles.y, 1);
        // Avg: chained halfway blends weigh the newest most: 0, 30, 60 give 37.5.
        Assert.True(Vector3.Distance(new Vector3(2, 0, 5), avgObj.transform.position) < 0.01f);
        Assert.Equal(37.5f, avgObj.transform.rotation.eulerAngles.y, 1);
    }
}
