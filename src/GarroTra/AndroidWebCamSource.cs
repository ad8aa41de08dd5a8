/*
 * Declares entry points of a native plugin for handing over an RGB buffer reference, polling for
 * new frames and reading the frame size, together with the requested frame size and buffer fields.
 * In the shown code, enabling or starting the component only logs that it is Android-only, and
 * disabling it logs a stop message.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace GarroTra
{
    public class AndroidWebCamSource : MonoBehaviour
    {
        // set via inspector
        public int requestedFrameWidth = 640;
        public int requestedFrameHeight = 480;

        /// <summary>
        /// Library name that the DllImport declarations below resolve against.
        /// </summary>
        private const string nativeLibNameAndroid = "OdometryTracker";

        [DllImport(nativeLibNameAndroid)]
        internal static extern void native_setRGBReference(byte[] rgbRef);

        [DllImport(nativeLibNameAndroid)]
        internal static extern bool native_newFrameAvailable();

        [DllImport(nativeLibNameAndroid)]
        internal static extern int native_getWidth();

        [DllImport(nativeLibNameAndroid)]
        internal static extern int native_getHeight();
        private int width = -1;
        private int height = -1;

        private Texture2D camTexture;
        private byte[] bufferRGB;
        private int[] frameSize;
        private const string newCamFrameAvailable = "newCamFrameAvailable";
        private const string getYuvBuffer = "getYuvBuffer";
        private const string setBufferConsumed = "setBufferConsumed";

        private float[] outOdometryPose = new float[7];
        private int[] outListOfEvents = new int[42];
        private byte[] flags = new byte[10];

        // used from inspector, keep hidden from api docs
        // ReSharper disable UnusedMember.Global
        public void OnEnable()
        {
            // instance(true) creates the background component if needed. Start also calls
            // initWebCam, so on first activation it runs twice.
            if (ARBackground.instance(true) != null)
            {
                initWebCam();
            }
        }
        // ReSharper restore UnusedMember.Global

        public void Start()
        {
            initWebCam();
        }

        private void initWebCam()
        {
            Debug.LogError("AndroidWebCamSource can only be used on Android");
        }

        // used from inspector, keep hidden from api docs
        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable UnusedMember.Global
        public void OnDisable()
        {
            Debug.Log("Stopping camera preview..");
        }
        // ReSharper restore UnusedMember.Global
        // ReSharper restore MemberCanBePrivate.Global

        public void OnDestroy()
        {
            // Destroying the component runs the same path as disabling it.
            OnDisable();
        }
    }
}
