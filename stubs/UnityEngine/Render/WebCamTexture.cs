// Stand-in for the Unity engine: a webcam whose frames come from the image file named by STUB_WEBCAM_IMAGE, else blank frames.
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; set; }
        public bool isFrontFacing { get; set; }
    }

    /// <summary>
    /// didUpdateThisFrame reports true on every frame while playing, because the stub has no frame
    /// timing; Unity gives true only on frames when a new camera image arrived.
    /// </summary>
    public class WebCamTexture : Texture
    {
        static Color32[] image; static int imgW, imgH; static string loadedPath = "\0";
        /// <summary>
        /// Always lists one fixed back-facing device, whatever is attached; Unity lists the cameras
        /// the system actually reports.
        /// </summary>
        public static WebCamDevice[] devices { get { return new[] { new WebCamDevice { name = "Stub Camera", isFrontFacing = false } }; } }

        Color32[] frame;
        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame { get { return isPlaying; } }
        /// <summary>
        /// Rotation is always 0 and the image is never flagged as mirrored, whatever the device,
        /// unlike Unity, which reports the device's values.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        public WebCamTexture() : this("", 0, 0, 0) { }
        public WebCamTexture(string deviceName) : this(deviceName, 0, 0, 0) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 0) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 0) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = string.IsNullOrEmpty(deviceName) ? devices[0].name : deviceName;
            this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; this.requestedFPS = requestedFPS;
            w = 16; h = 16;
        }

        static void LoadImage()
        {
            // Read again when the setting names another file.
            var path = Environment.GetEnvironmentVariable("STUB_WEBCAM_IMAGE");
            if (path == loadedPath) return;
            loadedPath = path; image = null;
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return;
            using (var bmp = Texture2D.Decode(System.IO.File.ReadAllBytes(path)))
                if (bmp != null) { imgW = bmp.Width; imgH = bmp.Height; image = Texture2D.Pixels(bmp); }
        }

        /// <summary>
        /// requestedFPS is never read, and when an image file is loaded the requested size is
        /// ignored too; Unity asks the device for the closest mode it supports.
        /// </summary>
        public void Play()
        {
            LoadImage();
            if (image != null) { w = imgW; h = imgH; frame = image; }
            else
            {
                w = requestedWidth > 0 ? requestedWidth : 640; h = requestedHeight > 0 ? requestedHeight : 480;
                frame = new Color32[w * h];
                for (int i = 0; i < frame.Length; i++) frame[i] = new Color32(0, 0, 0, 255);
            }
            isPlaying = true;
        }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }

        Color32[] Frame { get { return frame ?? new Color32[w * h]; } }
        public Color32[] GetPixels32() { return GetPixels32(null); }
        public Color32[] GetPixels32(Color32[] colors)
        {
            var f = Frame;
            if (colors == null || colors.Length < f.Length) colors = new Color32[f.Length];
            Array.Copy(f, colors, f.Length);
            return colors;
        }
        public Color[] GetPixels()
        {
            var f = Frame; var r = new Color[f.Length];
            for (int i = 0; i < f.Length; i++) r[i] = new Color(f[i].r / 255f, f[i].g / 255f, f[i].b / 255f, f[i].a / 255f);
            return r;
        }
    }
}
