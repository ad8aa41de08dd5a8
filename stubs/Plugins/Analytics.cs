// Stand-in for the reporting plug-ins (Rollbar's Unity API, Stan's Assets Google Analytics, TestFairy): they record in memory and send nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rollbar
{
    public class Person
    {
        public string id, email, username;
    }

    public class RollbarApi
    {
        static RollbarApi s_instance;
        public string accessToken, environment;
        public Person user;

        public static RollbarApi instance(bool createIfNull = true)
        {
            if (s_instance == null && createIfNull) s_instance = new RollbarApi();
            return s_instance;
        }
    }
}

namespace SA.Analytics.Google
{
    public enum HitType { Screenview, Event, Timing, Exception }

    public class GA_Settings
    {
        public static readonly GA_Settings Instance = new GA_Settings();
        public string LevelPrefix = "", LevelPostfix = "";
    }

    // Sent hits (measurement-protocol parameters), kept in memory.
    public static class RequestCache
    {
        public static readonly List<Dictionary<string, string>> Hits = new List<Dictionary<string, string>>();
        public static void Clear() { lock (Hits) Hits.Clear(); }
    }

    public class Client
    {
        static readonly Dictionary<HitType, string> s_types = new Dictionary<HitType, string> { { HitType.Screenview, "screenview" }, { HitType.Event, "event" }, { HitType.Timing, "timing" }, { HitType.Exception, "exception" } };
        Dictionary<string, string> hit;
        HitType type;
        public string AppVersion, AppName, UserId;

        public void SetUserId(string id) { UserId = id; }

        public void CreateHit(HitType t)
        {
            type = t;
            hit = new Dictionary<string, string> { { "t", s_types[t] } };
            if (AppName != null) hit["an"] = AppName;
            if (AppVersion != null) hit["av"] = AppVersion;
            if (UserId != null) hit["uid"] = UserId;
        }

        void Set(string key, object value) { if (hit == null) throw new InvalidOperationException("CreateHit first"); hit[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }

        public void AppendData(string key, string value, string name, int maxLength, HitType[] supportedTypes)
        {
            if (Array.IndexOf(supportedTypes, type) < 0) return;
            Set(key, value != null && value.Length > maxLength ? value.Substring(0, maxLength) : value);
        }

        public void SetScreenName(string name) { Set("cd", name); }
        public void SetCustomDimension(int index, string value) { Set("cd" + index, value); }
        public void SetEventCategory(string v) { Set("ec", v); }
        public void SetEventAction(string v) { Set("ea", v); }
        public void SetEventLabel(string v) { Set("el", v); }
        public void SetEventValue(int v) { Set("ev", v); }
        public void SetUserTimingCategory(string v) { Set("utc", v); }
        public void SetUserTimingVariableName(string v) { Set("utv", v); }
        public void SetUserTimingTime(int ms) { Set("utt", ms); }
        public void SetUserTimingLabel(string v) { Set("utl", v); }
        public void SetExceptionDescription(string v) { Set("exd", v); }
        public void SetIsFatalException(bool v) { Set("exf", v ? 1 : 0); }

        public void Send()
        {
            if (hit == null) return;
            // Only the latest 100 hits stay cached, and adding a 101st drops the oldest, whereas
            // the real client posts each hit to Google Analytics and keeps no list of them.
            lock (RequestCache.Hits) { RequestCache.Hits.Add(hit); if (RequestCache.Hits.Count > 100) RequestCache.Hits.RemoveAt(0); }
            hit = null;
        }
    }

    public class Manager : MonoBehaviour
    {
        public static Client Client { get; private set; } = new Client();
        public static string LoadedLevelName { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

    }
}

namespace TestFairyUnity
{
    public static class TestFairy
    {
        public static string screenName, userId;
        public static Dictionary<string, object> userTraits;

        public static void setScreenName(string name) { screenName = name; }
        public static void identify(string id, Dictionary<string, object> traits) { userId = id; userTraits = traits; }
    }
}
