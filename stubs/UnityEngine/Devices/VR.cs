// Stand-in for the Unity engine: VR settings (no device), XR namespace, assertions.
namespace UnityEngine.VR
{
    public enum VRDeviceType { None, Stereo, Split, Oculus, PlayStationVR, Morpheus = 4 }

    public static class VRSettings
    {
        public static VRDeviceType loadedDevice { get; set; }
        public static bool enabled { get; set; }
        public static bool showDeviceView { get; set; } = true;
        /// <summary>
        /// Derived from the screen size here, while Unity reports the loaded device's eye texture
        /// size.
        /// </summary>
        public static int eyeTextureWidth { get { return Screen.width / 2; } }
        public static int eyeTextureHeight { get { return Screen.height; } }
    }
}

namespace UnityEngine.Experimental.XR
{
    public enum TrackingState { Unknown, Tracking, Unavailable }
}

namespace UnityEngine.Assertions
{
    using System;

    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        static void Fail(string m, string u) { throw new AssertionException(m, u); }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
    }
}
