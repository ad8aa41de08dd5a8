/*
 * Checks the JPEG helpers on a 40 by 20 image whose left half is red and right half blue.
 * loadImageFile yields rows of RGB bytes, resizeImage halves the image, and saveImageFileAsync
 * writes the result. RotateImage writes a quarter-turned copy of the same rows. Red uses loose
 * thresholds, because JPEG compression shifts colours.
 */
using System.IO;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Xunit;

public class FileTests : AppTest
{
    static FileX HalfRedHalfBlue(string path, int w, int h)
    {
        var t = new Texture2D(w, h);
        var px = new Color32[w * h];
        // Columns below w / 2 are red: with a width of 40, columns 0 to 19 are red and 20 to 39
        // blue.
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) px[y * w + x] = x < w / 2 ? new Color32(255, 0, 0, 255) : new Color32(0, 0, 255, 255);
        t.SetPixels32(px);
        File.WriteAllBytes(path, t.EncodeToJPG(95));
        return new FileX(path);
    }

    static Texture2D Load(FileX f)
    {
        var t = new Texture2D(1, 1);
        Assert.True(t.LoadImage(f.readAllBytes()));
        return t;
    }

    static bool Red(Color c) => c.r > 0.7f && c.b < 0.3f;

    [Fact]
    public void JpgHelperResizesAndRotatesAJpeg()
    {
        RenraVo.SimpleUi.Util.MainThread.getInstance();
        var source = HalfRedHalfBlue(Path.Combine(dataPath, "plan.jpg"), 40, 20);
        byte[][] img = null;
        source.loadImageFile(rows => img = rows);
        Assert.Equal(20, img.Length);
        // Each row holds 40 pixels of 3 bytes, so 120 bytes, and there are 20 rows.
        Assert.Equal(40 * 3, img[0].Length);

        var resized = JpgHelper.resizeImage(img, 20, 10);
        FileX saved = null;
        new FileX(dataPath).getChild("small.jpg").saveImageFileAsync(resized, f => saved = f);
        Assert.True(RunUntil(() => saved != null));
        var small = Load(saved);
        Assert.Equal(20, small.width);
        Assert.Equal(10, small.height);
        // In the 20 pixel wide copy, x = 2 lies in the red half and x = 17 in the blue half.
        Assert.True(Red(small.GetPixel(2, 5)));
        Assert.False(Red(small.GetPixel(17, 5)));

        var rotatedFile = new FileX(dataPath).getChild("rotated.jpg");
        JpgHelper.RotateImage(img, rotatedFile);
        var rotated = Load(rotatedFile);
        Assert.Equal(20, rotated.width);
        Assert.Equal(40, rotated.height);
        // After the turn the image is 20 wide and 40 tall, so the colour split runs across the
        // height: two points on row 10 share a colour, while points at heights 5 and 35 in column
        // 10 differ.
        Assert.Equal(Red(rotated.GetPixel(3, 10)), Red(rotated.GetPixel(16, 10)));
        Assert.NotEqual(Red(rotated.GetPixel(10, 5)), Red(rotated.GetPixel(10, 35)));
    }
}
