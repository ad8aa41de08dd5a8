// Stand-in for BitMiracle.LibJpeg (the Jpeg row API that JpgHelper uses), decoding and encoding through SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace BitMiracle.LibJpeg
{
    public enum Colorspace { Grayscale, RGB }

    public class LoadedImageAttributes
    {
        public int Width, Height, ComponentsPerPixel;
        public Colorspace Colorspace;
    }

    public interface IDecompressDestination
    {
        Stream Output { get; }
        void SetImageAttributes(LoadedImageAttributes parameters);
        void BeginWrite();
        void ProcessPixelsRow(byte[] row);
        void EndWrite();
    }

    public interface IRawImage
    {
        int Width { get; }
        int Height { get; }
        Colorspace Colorspace { get; }
        int ComponentsPerPixel { get; }
        void BeginRead();
        byte[] GetPixelRow();
        void EndRead();
    }

    public class DecompressorInfo
    {
        public int Output_width, Output_height;
    }

    // One sample row: 8-bit components, packed.
    public class SampleRow
    {
        internal readonly byte[] bytes;
        /// <summary>
        /// columnCount, bitsPerComponent and componentsPerSample are ignored, and the array is kept
        /// as packed 8-bit samples. BitMiracle's SampleRow unpacks the row according to these
        /// arguments.
        /// </summary>
        public SampleRow(byte[] row, int columnCount, byte bitsPerComponent, byte componentsPerSample) { bytes = row; }
    }

    public class JpegImage
    {
        readonly SampleRow[] rows;
        readonly Colorspace colorspace;
        public JpegImage(SampleRow[] sampleData, Colorspace colorspace) { rows = sampleData; this.colorspace = colorspace; }

        public void WriteJpeg(Stream output)
        {
            int c = colorspace == Colorspace.Grayscale ? 1 : 3;
            Jpeg.Encode(rows[0].bytes.Length / c, rows.Length, c, i => rows[i].bytes, output);
        }
    }

    // Decompress gives the image as 8-bit RGB (or grey) rows, top to bottom; Compress writes rows as JPEG (quality 75).
    public class Jpeg : IDisposable
    {
        public DecompressorInfo ClassicDecompressor { get; private set; }

        public Jpeg() { ClassicDecompressor = new DecompressorInfo(); }

        public void Decompress(Stream jpeg, IDecompressDestination destination)
        {
            SKBitmap bmp;
            try
            {
                var ms = new MemoryStream();
                jpeg.CopyTo(ms);
                bmp = SKBitmap.Decode(ms.ToArray());
            }
            catch (Exception e) { throw new InvalidDataException("Not a JPEG image", e); }
            if (bmp == null) throw new InvalidDataException("Not a JPEG image");
            byte[][] rows;
            int w = bmp.Width, h = bmp.Height;
            using (bmp)
            using (var rgba = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
            {
                bmp.CopyTo(rgba, SKColorType.Rgba8888);
                byte[] px = rgba.Bytes;
                int stride = rgba.RowBytes;
                rows = new byte[h][];
                for (int y = 0; y < h; y++)
                {
                    var row = rows[y] = new byte[w * 3];
                    for (int x = 0, s = y * stride; x < w; x++, s += 4) { row[x * 3] = px[s]; row[x * 3 + 1] = px[s + 1]; row[x * 3 + 2] = px[s + 2]; }
                }
            }
            ClassicDecompressor = new DecompressorInfo { Output_width = w, Output_height = h };
            // A greyscale JPEG is also reported here as three RGB components. BitMiracle.LibJpeg
            // delivers a greyscale image with one component.
            destination.SetImageAttributes(new LoadedImageAttributes { Width = w, Height = h, ComponentsPerPixel = 3, Colorspace = Colorspace.RGB });
            destination.BeginWrite();
            foreach (var row in rows) destination.ProcessPixelsRow(row);
            destination.EndWrite();
        }

        public void Compress(IRawImage source, Stream output)
        {
            source.BeginRead();
            int c = source.Colorspace == Colorspace.Grayscale ? 1 : source.ComponentsPerPixel;
            var rows = new byte[source.Height][];
            for (int y = 0; y < rows.Length; y++) rows[y] = source.GetPixelRow();
            source.EndRead();
            Encode(source.Width, source.Height, c, y => rows[y], output);
        }

        internal static void Encode(int w, int h, int components, Func<int, byte[]> row, Stream output)
        {
            var px = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                var r = row(y);
                for (int x = 0; x < w; x++)
                {
                    int d = (y * w + x) * 4, s = x * components;
                    px[d] = r[s];
                    px[d + 1] = components >= 3 ? r[s + 1] : r[s];
                    px[d + 2] = components >= 3 ? r[s + 2] : r[s];
                    px[d + 3] = 255;
                }
            }
            using (var bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Opaque)))
            {
                Marshal.Copy(px, 0, bmp.GetPixels(), px.Length);
                using (var img = SKImage.FromBitmap(bmp))
                using (var data = img.Encode(SKEncodedImageFormat.Jpeg, 75))
                    data.SaveTo(output);
            }
        }

        public void Dispose() { }
    }
}
