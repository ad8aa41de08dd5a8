/*
 * Checks that the download-all action in My Holos caches every tour for offline use. It then
 * checks that a restart with no reachable server still opens a tour from the offline cache and
 * steps to its next scene.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class DownloadAllTests : PlayerTest
{
    [Fact]
    public void DownloadAllKeepsEveryTourForOfflineUse()
    {
        SeedSiteTour().Save("1001", "Site tour");
        var roof = new TourSeed(Srv);
        roof.Scene("Roof", Color.cyan, 0, 70, 0.5f, 0.5f, DateTime.Now);
        roof.Save("1002", "Roof tour", 2000);
        LogIn();
        StartPlayer();
        Click("My Holos");
        Assert.True(RunUntil(() => Screen().Contains("Roof tour") && Screen().Contains("Site tour")));
        Click("download11");
        Click("Ok");
        // Four scenes, each with a 2x1 and a 1x1 slice pack.
        var cache = Path.Combine(dataPath, "cache", "OfflineCache");
        // Each scene gives three files, two 2x1 tiles and one 1x1 tile, and four scenes give 3 × 4
        // = 12.
        Assert.True(RunUntil(() => Directory.GetFiles(cache, "*.jpg", SearchOption.AllDirectories).Length == 12));

        // The server is gone; the next start opens the tours from the offline cache.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
        l.Stop();
        Engine.Reset();
        StartPlayer();
        Click("Recently Opened Holos");
        Assert.True(OpenFromList("Site tour"));
        PressKey(KeyCode.RightArrow);
        Assert.True(RunUntil(() => Holo.activeSlide.slideName == "Kitchen" && Near(ShownColor(), Color.green)));
    }
}
