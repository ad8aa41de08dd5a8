/*
 * Cuts a 2:1 360 photo into packs of tiles (4x2, 2x1 and 1x1) and checks the tiles' size, order
 * and colour. It also checks that resizing interpolates between source pixels, and that an
 * unreadable photo ends its queued slicing task with no slices.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Xunit;

namespace Model;

public class SphereSlicingTests : AppTest
{
    [Fact]
    public void A2To1PhotoIsSlicedIntoItsTiles()
    {
        // red in the top left 512x512 corner of the photo, blue elsewhere
        var photo = new Texture2D(2048, 1024);
        var px = new Color32[2048 * 1024];
        // i % 2048 is the column and i / 2048 the row. Unity fills rows from the bottom, so rows
        // 512 and up are the top half. For example, i = 600*2048 + 100 is red.
        for (int i = 0; i < px.Length; i++) px[i] = i % 2048 < 512 && i / 2048 >= 512 ? new Color32(255, 0, 0, 255) : new Color32(0, 0, 255, 255);
        photo.SetPixels32(px);
        var file = new FileX(Path.Combine(dataPath, "SphereV3_pano", "pano.jpg"), true);
        File.WriteAllBytes(file.path, photo.EncodeToJPG());
        var marker = new MarkerV3 { local360PhotosToUpload = new List<LocalMarkerV3Photo> { new LocalMarkerV3Photo(file) } };

        marker.sliceMarkerV3();

        // Each pack halves the tile counts of the one before.
        Assert.Equal(new[] { "4x2", "2x1", "1x1" }, marker.slices.Select(p => p.dimX + "x" + p.dimY));
        Assert.Equal(4, marker.originalImage.maxDimX);
        var tiles = marker.slices[0].localSources.Select(Load).ToList();
        // 4x2 tiles, each 2048/4 by 1024/2 = 512x512.
        Assert.Equal(8, tiles.Count);
        Assert.All(tiles, t => Assert.Equal((512, 512), (t.width, t.height)));
        // The first tile is the top left one, the only red one. The centre pixel and the 0.8 bound
        // allow for JPEG loss.
        Assert.True(tiles[0].GetPixel(256, 256).r > 0.8f);
        Assert.All(tiles.Skip(1), t => Assert.True(t.GetPixel(256, 256).b > 0.8f));
        var whole = Load(marker.slices[2].localSources.Single());
        Assert.Equal(2, whole.width / whole.height);
        // The one-tile pack is written in the source photo's folder.
        Assert.Equal(file.parentDir, marker.slices[2].localSources[0].parentDir);
    }

    // The tiles and thumbnail are resized with each output pixel weighed by its place between two source pixels.
    [Fact]
    public void ResizingInterpolatesBetweenTheSourcePixels()
    {
        // Five grey pixels, three bytes each, rising by 60. The asserts expect output pixel 1 to
        // be a third of the way from 60 to 120 (80) and pixel 2 two thirds from 120 to 180 (160).
        // The ranges allow for rounding.
        byte[] row = { 0, 0, 0, 60, 60, 60, 120, 120, 120, 180, 180, 180, 240, 240, 240 };
        var resized = JpgHelper.resizeImage(new[] { row, row }, 3, 1);
        Assert.InRange(resized[0][3], 79, 80);
        Assert.InRange(resized[0][6], 159, 160);
    }

    [Fact]
    public void AnUnreadablePhotoEndsItsSlicingTask()
    {
        MainThread.getInstance();
        var file = new FileX(Path.Combine(dataPath, "SphereV3_pano", "broken.jpg"), true);
        File.WriteAllBytes(file.path, new byte[] { 1, 2, 3 });
        var marker = new MarkerV3 { local360PhotosToUpload = new List<LocalMarkerV3Photo> { new LocalMarkerV3Photo(file) } };
        var queue = new FutureQueue<bool>();
        var finished = false;
        queue.OnFinishedLastTask = () => finished = true;

        // True because the marker has a photo to slice and a task was queued.
        Assert.True(marker.addSlicingTasksIfNeeded(queue));
        queue.start();

        // Reaching the queue's last-task callback shows that the decoding failure ended the task.
        Assert.True(RunUntil(() => finished));
        // A failed slicing leaves no packs.
        Assert.Null(marker.slices);
    }

    static Texture2D Load(FileX f)
    {
        // LoadImage resizes the 1x1 texture to the decoded image.
        var t = new Texture2D(1, 1);
        Assert.True(t.LoadImage(f.readAllBytes()));
        return t;
    }
}
