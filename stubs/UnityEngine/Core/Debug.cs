// Stand-in for the Unity engine: Debug (log to standard error, raise Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// isDebugBuild is fixed to false; in Unity it is true in the Editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;
        static readonly object s_lock = new object();

        static void Write(LogType type, object message, Exception e = null)
        {
            string msg = message == null ? "Null" : message.ToString();
            string stack = e != null ? e.StackTrace ?? "" : "";
            lock (s_lock) Console.Error.WriteLine(type == LogType.Log ? msg : "[" + type + "] " + (e != null ? e.ToString() : msg));
            Application.RaiseLog(msg, stack, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.GetType().Name + ": " + exception?.Message, exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// Draw calls do nothing here; Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() => Write(LogType.Log, "Debug.Break");
    }
}
