// Stand-in for the Unity engine: input (mouse, keys, touches, sensors) fed by the player and tests through UnityStub.InputFeed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 1f / 60f;
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 rotationRate { get; set; }
        public Vector3 rotationRateUnbiased { get; set; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float trueHeading { get; set; }
    }

    public class LocationService
    {
        /// <summary>
        /// Start and Stop do nothing here, while Unity starts and stops location updates.
        /// </summary>
        public void Start() { }
        public void Stop() { }
    }

    public static class Input
    {
        static UnityStub.InputFeed.State S { get { return UnityStub.InputFeed.S; } }
        public static Vector3 mousePosition { get { return new Vector3(S.mouse.x, S.mouse.y, 0f); } }
        public static bool GetMouseButton(int button) { return S.held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return S.down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return S.up.Contains(KeyCode.Mouse0 + button); }
        public static bool GetKey(KeyCode key) { return S.held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return S.down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return S.up.Contains(key); }

        public static float GetAxis(string axisName)
        {
            // Horizontal and Vertical jump straight to -1, 0 or 1 with no smoothing, unlike
            // Unity's default axes, which ramp by gravity and sensitivity; other default Unity
            // axes such as Jump or Fire1 are not known here and throw below.
            switch (axisName)
            {
                case "Mouse X": return (S.mouse.x - S.prevMouse.x) * 0.1f;
                case "Mouse Y": return (S.mouse.y - S.prevMouse.y) * 0.1f;
                case "Mouse ScrollWheel": return S.scroll * 0.1f;
                case "Horizontal": return Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S);
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }
        static float Dir(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        public static int touchCount { get { return S.touches.Count; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= S.touches.Count) throw new ArgumentException("Index out of bounds.");
            return S.touches[index];
        }

        public static Gyroscope gyro { get { return S.gyro; } }
        public static Compass compass { get { return S.compass; } }
        public static LocationService location { get { return S.location; } }
        public static Vector3 acceleration { get { return S.acceleration; } }
        public static DeviceOrientation deviceOrientation { get { return S.orientation; } }
    }

}

namespace UnityStub
{
    using UnityEngine;

    // The feed for Input: the player and tests set what the devices report. Down/Up flags last until the end of the next frame.
    public static class InputFeed
    {
        internal class State
        {
            public Vector2 mouse, prevMouse;
            public float scroll;
            public readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
            public List<Touch> touches = new List<Touch>();
            public Gyroscope gyro = new Gyroscope();
            public Compass compass = new Compass();
            public LocationService location = new LocationService();
            public Vector3 acceleration = new Vector3(0f, 0f, -1f);
            public DeviceOrientation orientation = DeviceOrientation.LandscapeLeft;
        }
        internal static State S = new State();
        static readonly object gate = new object();

        static InputFeed() { Engine.FrameEnded += EndFrame; }

        public static void SetMouse(Vector2 pos) { S.mouse = pos; }
        public static void MouseButton(int button, bool down) { Key(KeyCode.Mouse0 + button, down); }
        public static void Key(KeyCode key, bool down)
        {
            lock (gate)
            {
                if (down) { if (S.held.Add(key)) S.down.Add(key); }
                else if (S.held.Remove(key)) S.up.Add(key);
            }
        }
        public static void Scroll(float delta) { S.scroll += delta; }
        public static void SetTouches(params Touch[] touches) { S.touches = new List<Touch>(touches); }
        public static void SetGyro(Quaternion attitude) { S.gyro.attitude = attitude; }
        public static void SetCompass(float trueHeading) { S.compass.trueHeading = trueHeading; }
        public static void SetAcceleration(Vector3 a) { S.acceleration = a; }
        public static void SetDeviceOrientation(DeviceOrientation o) { S.orientation = o; }

        // Ends one frame of input: Down/Up flags and scroll clear; touches move on to Stationary or go away.
        public static void EndFrame()
        {
            lock (gate)
            {
                S.down.Clear(); S.up.Clear(); S.scroll = 0f; S.prevMouse = S.mouse;
                var next = new List<Touch>();
                foreach (var t in S.touches)
                {
                    if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                    var u = t; u.phase = TouchPhase.Stationary; u.deltaPosition = Vector2.zero; next.Add(u);
                }
                S.touches = next;
            }
        }
        public static void Reset() { lock (gate) S = new State(); }
    }
}
