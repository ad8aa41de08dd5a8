// Stand-in for the Unity engine: Random, JsonUtility (public and [SerializeField] fields), scenes and their field values (STUB_SCENE_FIELDS), and the UnityEditor namespace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityStub;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();
        static int s_seed;
        public static int seed { get { return s_seed; } set { InitState(value); } }
        public static void InitState(int seed) { s_seed = seed; s_rng = new System.Random(seed); }
        /// <summary>
        /// NextDouble never returns 1, so value lies in [0, 1) and the float Range never yields
        /// max. Unity's Random.value and float Random.Range include both ends.
        /// </summary>
        public static float value => (float)s_rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : s_rng.Next(min, max);
    }

    public static class JsonUtility
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static IEnumerable<FieldInfo> Fields(Type t) => t.GetFields(Inst).Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType));
        static bool IsList(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        static Type Elem(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        static bool Supported(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (IsList(t) && !IsList(Elem(t)) && Supported(Elem(t))) || (!IsList(t) && !t.IsAbstract && !t.IsGenericType && (t.IsValueType && t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false)));

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, obj.GetType(), 0);
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
        static void WriteObject(Utf8JsonWriter w, object obj, Type t, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
                foreach (var f in Fields(t)) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1); }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
            else if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject(); }
            else if (IsList(t)) { w.WriteStartArray(); if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, Elem(t), depth); w.WriteEndArray(); }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true), t, depth);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var obj = Activator.CreateInstance(type, true);
            using (var d = JsonDocument.Parse(json)) return Read(d.RootElement, type, obj);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var d = JsonDocument.Parse(json)) Read(d.RootElement, objectToOverwrite.GetType(), objectToOverwrite);
        }
        static object Read(JsonElement e, Type t, object existing)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0);
            if (t.IsPrimitive) return e.ValueKind == JsonValueKind.Number ? Convert.ChangeType(e.GetDouble(), t) : Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (IsList(t))
            {
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, Elem(t), Elem(t).IsValueType || Elem(t) == typeof(string) ? null : Activator.CreateInstance(Elem(t), true))).ToList() : new List<object>();
                if (t.IsArray) { var a = Array.CreateInstance(Elem(t), items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); return l;
            }
            var obj = existing ?? Activator.CreateInstance(t, true);
            if (e.ValueKind != JsonValueKind.Object) return obj;
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType, f.GetValue(obj)));
            return obj;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        /// <summary>
        /// This is always true here, even for a default Scene whose IsValid is false. Unity reports
        /// false for scenes that are not loaded or not valid.
        /// </summary>
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects()
        {
            var n = name;
            return Engine.s_objects.Where(g => !g.m_destroyed && g.transform.parent == null && g.scene.name == n).ToArray();
        }
    }
    public static class SceneManager
    {
        static Scene s_active = new Scene("Main", 0);
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => s_active;
        /// <summary>
        /// The name is built as "Scene" plus the index, and LoadScene by name always records build
        /// index 0. Unity takes both from the build settings and logs an error for a scene that is
        /// not listed there.
        /// </summary>
        public static void LoadScene(int index) => LoadScene("Scene" + index, index);
        public static void LoadScene(string name) => LoadScene(name, 0);
        static void LoadScene(string name, int index)
        {
            foreach (var g in s_active.GetRootGameObjects()) Object.Destroy(g);
            Engine.RunOnMainThread(() =>
            {
                s_active = new Scene(name, index);
                Time.LevelLoaded();
                sceneLoaded?.Invoke(s_active, LoadSceneMode.Single);
            });
        }
    }
}

namespace UnityStub
{
    // The field values a loaded scene gives its components: STUB_SCENE_FIELDS holds `Namespace.Class.field=value` entries,
    // separated by ';', set on each component of that class as it is added, before its Awake.
    internal static class SceneFields
    {
        internal static void Apply(UnityEngine.Component c)
        {
            var all = Environment.GetEnvironmentVariable("STUB_SCENE_FIELDS");
            if (string.IsNullOrEmpty(all)) return;
            var t = c.GetType();
            foreach (var entry in all.Split(';'))
            {
                int eq = entry.IndexOf('='), dot = eq < 0 ? -1 : entry.LastIndexOf('.', eq);
                if (dot < 0 || entry.Substring(0, dot).Trim() != t.FullName) continue;
                var f = t.GetField(entry.Substring(dot + 1, eq - dot - 1).Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var v = entry.Substring(eq + 1).Trim();
                if (f == null) UnityEngine.Debug.LogError("STUB_SCENE_FIELDS: " + t.FullName + " has no field " + entry.Substring(dot + 1, eq - dot - 1));
                else f.SetValue(c, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, v, true) : Convert.ChangeType(v, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}

namespace UnityEditor { public static class EditorApplication { } }
