using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine.Events;

// Cuts an equirectangular (2:1) photo into the tile pyramid a MarkerV3 shows: packs of dimX x dimY tiles, largest first, each next pack halving the tile count down to a single 1x1 image. Tiles are ordered row by row from the top left, as Photosphere.createPhotosphereSlice lays them out.
public static class SphereSlicingUtils
{
    // The largest pack gets as many columns (a power of two) as keep its tiles at least this wide.
    private const int MIN_TILE_SIZE = 512;
    // Tiles of the smaller packs are scaled down so that no side is longer than this.
    private const int MAX_TILE_SIZE = 1024;
    private const int THUMBNAIL_WIDTH = 512;

    // Runs synchronously. Fills target with the photo size and the largest pack's dimensions, writes the tiles as JPEGs into outputDir and hands the packs (with localSources) to onDone, or null when the photo could not be read.
    public static void sliceImageWithoutUpload(OriginalImage target, FileX sourceImage, FileX outputDir, UnityAction<List<SlicePack>> onDone = null)
    {
        List<SlicePack> packs = null;
        try
        {
            byte[][] img = null;
            sourceImage.loadImageFile(rows => img = rows);
            int height = img.Length, width = img[0].Length / 3;
            target.width = width;
            target.height = height;
            target.maxDimX = 1;
            while (target.maxDimX * 2 * MIN_TILE_SIZE <= width) target.maxDimX *= 2;
            target.maxDimY = Math.Max(1, target.maxDimX / 2);
            outputDir.createDirIfNeeded();
            var baseName = sourceImage.GetFileNameWithoutExtension();
            packs = new List<SlicePack>();
            for (int dimX = target.maxDimX, dimY = target.maxDimY; dimX >= 1; dimX /= 2, dimY = Math.Max(1, dimY / 2))
            {
                var pack = new SlicePack { dimX = dimX, dimY = dimY, localSources = new List<FileX>() };
                for (int row = 0; row < dimY; row++)
                {
                    for (int col = 0; col < dimX; col++)
                    {
                        int x = col * width / dimX, y = row * height / dimY;
                        int w = (col + 1) * width / dimX - x, h = (row + 1) * height / dimY - y;
                        var tile = JpgHelper.getImageArea(img, x, y, w, h);
                        float scale = Math.Min(1f, (float)MAX_TILE_SIZE / Math.Max(w, h));
                        if (scale < 1f) tile = JpgHelper.resizeImage(tile, Math.Max(1, (int)(w * scale)), Math.Max(1, (int)(h * scale)));
                        var tileFile = outputDir.getChild(baseName + "_" + dimX + "x" + dimY + "_" + (row * dimX + col) + ".jpg");
                        JpgHelper.saveImageFile(tileFile, tile);
                        pack.localSources.Add(tileFile);
                    }
                }
                packs.Add(pack);
            }
        }
        catch (Exception e)
        {
            Log.e("Could not slice " + sourceImage, e);
            packs = null;
        }
        if (onDone != null) onDone(packs);
    }

    // Writes a small copy of the photo as folder/<name>_thumbnail.jpg and hands it to onDone, or null when the photo could not be read.
    public static void createThumbnail(FileX photo, FileX folder, Action<FileX> onDone)
    {
        FileX thumb = null;
        try
        {
            byte[][] img = null;
            photo.loadImageFile(rows => img = rows);
            int width = img[0].Length / 3;
            if (width > THUMBNAIL_WIDTH) img = JpgHelper.resizeImage(img, THUMBNAIL_WIDTH, Math.Max(1, img.Length * THUMBNAIL_WIDTH / width));
            thumb = folder.createDirIfNeeded().getChild(photo.GetFileNameWithoutExtension() + "_thumbnail.jpg");
            JpgHelper.saveImageFile(thumb, img);
        }
        catch (Exception e)
        {
            Log.e("Could not create a thumbnail of " + photo, e);
            thumb = null;
        }
        onDone(thumb);
    }
}
