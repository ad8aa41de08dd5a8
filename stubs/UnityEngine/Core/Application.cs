// Stand-in for the Unity engine: Application (paths, platform (STUB_PLATFORM), quit, URLs, log events) and Time (follows the frame loop).
using System;
using System.Collections.Generic;
using System.IO;
using UnityStub;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Danish = 7, Dutch = 8, English = 10, Finnish = 13, French = 14, German = 15, Italian = 21, Norwegian = 27, Polish = 28, Portuguese = 29, Russian = 30, Spanish = 34, Swedish = 35, Unknown = 42 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived, logMessageReceivedThreaded;
        public static event Action quitting;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; private set; }

        static string Data
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("STUB_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "unitystub-data");
                Directory.CreateDirectory(p);
                return Path.GetFullPath(p);
            }
        }
        public static string persistentDataPath => Data;
        public static string temporaryCachePath { get { var p = Path.Combine(Data, "cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => Path.Combine(Engine.RepoRoot, "src");
        public static string streamingAssetsPath => Path.Combine(Engine.RepoRoot, "src", "StreamingAssets");
        // STUB_PLATFORM (e.g. Android) makes the player that device; default a Linux desktop player.
        public static RuntimePlatform platform
        {
            get { RuntimePlatform p; return Enum.TryParse(Environment.GetEnvironmentVariable("STUB_PLATFORM"), true, out p) ? p : RuntimePlatform.LinuxPlayer; }
        }
        /// <summary>
        /// isEditor is fixed to false and isPlaying to true, as in a built player; in the Unity
        /// Editor isEditor is true and isPlaying is false outside Play mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string version => "1.0";
        public static string identifier => "com.zenterio.holobuilder";
        public static string productName => "Holobuilder";
        public static string companyName => "Zenterio";
        public static string unityVersion => "2018.4.0f1";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// In Unity, Quit closes the player; here it only records the request, raises quitting and
        /// sends OnApplicationQuit to awoken scripts, and a second call does nothing.
        /// </summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Engine.Safe(quitting);
            foreach (var b in Engine.s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_awoken) b.AppMessage(b.cb.OnApplicationQuit, null);
        }
        /// <summary>
        /// Unity opens the URL in the system browser; here it is only printed and added to
        /// OpenedUrls.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            lock (OpenedUrls) OpenedUrls.Add(url);
        }
        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            var t = logMessageReceivedThreaded;
            if (t != null) try { t(condition, stack, type); } catch { }
            if (!Engine.IsMainThread) { var h = logMessageReceived; if (h != null) Engine.RunOnMainThread(() => Raise(condition, stack, type)); return; }
            Raise(condition, stack, type);
        }
        [ThreadStatic] static bool s_inLog;
        static void Raise(string condition, string stack, LogType type)
        {
            var h = logMessageReceived;
            if (h == null || s_inLog) return;
            s_inLog = true;
            try { h(condition, stack, type); } catch { } finally { s_inLog = false; }
        }
        internal static void ResetState()
        {
            QuitRequested = false; targetFrameRate = -1;
            lock (OpenedUrls) OpenedUrls.Clear();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Advances by the same dt as unscaledTime here, while in Unity it follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float dt)
        {
            if (dt < 0) dt = 0;
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt; realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime; timeSinceLevelLoad += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }
        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = smoothDeltaTime = 0;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
        internal static void LevelLoaded() { timeSinceLevelLoad = 0; }
    }
}
