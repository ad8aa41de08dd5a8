// Stand-in for the Unity engine: textures with real pixels (SkiaSharp decode/encode), render and movie textures.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        protected int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    // Pixels are kept as Color32, row 0 = bottom (Unity's order).
    public class Texture2D : Texture
    {
        internal Color32[] px;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Alloc(width, height); this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }

        void Alloc(int width, int height) { w = Math.Max(1, width); h = Math.Max(1, height); px = new Color32[w * h]; }


        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            SKBitmap bmp = Decode(data);
            if (bmp == null) return false;
            using (bmp) { FromBitmap(bmp); }
            if (format != TextureFormat.RGB24 && format != TextureFormat.ARGB32) format = TextureFormat.RGBA32;
            return true;
        }

        internal static SKBitmap Decode(byte[] data)
        {
            try
            {
                using (var codec = SKCodec.Create(new SKMemoryStream(data)))
                {
                    if (codec == null) return null;
                    return SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
                }
            }
            catch { return null; }
        }

        internal void FromBitmap(SKBitmap bmp)
        {
            Alloc(bmp.Width, bmp.Height);
            px = Pixels(bmp);
        }
        internal static Color32[] Pixels(SKBitmap bmp)
        {
            int w = bmp.Width, h = bmp.Height, stride = bmp.RowBytes;
            var px = new Color32[w * h];
            byte[] b = bmp.Bytes;
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * stride, o = y * w;
                for (int x = 0; x < w; x++) { int i = row + x * 4; px[o + x] = new Color32(b[i], b[i + 1], b[i + 2], b[i + 3]); }
            }
            return px;
        }

        internal SKBitmap ToBitmap()
        {
            var bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            var b = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4, o = y * w;
                for (int x = 0; x < w; x++) { var c = px[o + x]; int i = row + x * 4; b[i] = c.r; b[i + 1] = c.g; b[i + 2] = c.b; b[i + 3] = c.a; }
            }
            System.Runtime.InteropServices.Marshal.Copy(b, 0, bmp.GetPixels(), b.Length);
            return bmp;
        }

        byte[] Encode(SKEncodedImageFormat f, int q)
        {
            using (var bmp = ToBitmap())
            using (var img = SKImage.FromBitmap(bmp))
            using (var d = img.Encode(f, q)) return d.ToArray();
        }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality) { return Encode(SKEncodedImageFormat.Jpeg, Math.Max(1, Math.Min(100, quality))); }
        public byte[] EncodeToPNG() { return Encode(SKEncodedImageFormat.Png, 100); }

        static Color ToColor(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        static byte B(float f) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f); }
        static Color32 ToC32(Color c) { return new Color32(B(c.r), B(c.g), B(c.b), B(c.a)); }

        public Color[] GetPixels() { return GetPixels(0, 0, w, h); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = ToColor(px[(y + j) * w + x + i]);
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) px[(y + j) * w + x + i] = ToC32(colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() { return (Color32[])px.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, px, Math.Min(colors.Length, px.Length)); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, px, (y + j) * w + x, blockWidth);
        }

        int Wrap(int v, int n) { if (wrapMode == TextureWrapMode.Repeat) { v %= n; return v < 0 ? v + n : v; } return v < 0 ? 0 : v >= n ? n - 1 : v; }
        public Color GetPixel(int x, int y) { return ToColor(px[Wrap(y, h) * w + Wrap(x, w)]); }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = ToC32(color); }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            Func<float, float, float, float, float> m = (p, q, r, s) => (p * (1 - tx) + q * tx) * (1 - ty) + (r * (1 - tx) + s * tx) * ty;
            return new Color(m(a.r, b.r, c.r, d.r), m(a.g, b.g, c.g, d.g), m(a.b, b.b, c.b, d.b), m(a.a, b.a, c.a, d.a));
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        // Unity's Resize reallocates without keeping the content.
        public bool Resize(int width, int height) { Alloc(width, height); return true; }

        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, false); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int dx = destX + i, dy = destY + j, sx = (int)source.x + i, sy = (int)source.y + j;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    px[dy * w + dx] = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.Pixel(sx, sy) : new Color32(0, 0, 0, 255);
                }
        }

        int Bpp { get { return format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4; } }
        public byte[] GetRawTextureData()
        {
            int n = Bpp; var r = new byte[px.Length * n];
            for (int i = 0; i < px.Length; i++)
            {
                var c = px[i]; int o = i * n;
                if (n == 1) r[o] = c.a;
                else if (n == 3) { r[o] = c.r; r[o + 1] = c.g; r[o + 2] = c.b; }
                else if (format == TextureFormat.ARGB32) { r[o] = c.a; r[o + 1] = c.r; r[o + 2] = c.g; r[o + 3] = c.b; }
                else if (format == TextureFormat.BGRA32) { r[o] = c.b; r[o + 1] = c.g; r[o + 2] = c.r; r[o + 3] = c.a; }
                else { r[o] = c.r; r[o + 1] = c.g; r[o + 2] = c.b; r[o + 3] = c.a; }
            }
            return r;
        }
        public void LoadRawTextureData(byte[] data)
        {
            int n = Bpp;
            if (data.Length < px.Length * n) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < px.Length; i++)
            {
                int o = i * n;
                if (n == 1) px[i] = new Color32(255, 255, 255, data[o]);
                else if (n == 3) px[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                else if (format == TextureFormat.ARGB32) px[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                else if (format == TextureFormat.BGRA32) px[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                else px[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        Color32[] px;
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
        public bool Create() { if (px == null) px = new Color32[w * h]; return true; }
        internal Color32 Pixel(int x, int y) { return px == null ? new Color32(0, 0, 0, 255) : px[y * w + x]; }
    }

    public class MovieTexture : Texture
    {
        public bool isPlaying { get; private set; }
        public bool isReadyToPlay { get { return true; } }
        public bool loop { get; set; }
        public AudioClip audioClip { get; set; }
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
    }
}
