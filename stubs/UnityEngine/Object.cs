// Stand-in for the Unity engine: the core object model (partial classes; members live in Core/) and Object: null after Destroy, Find, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStub;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_nextId;
        int m_id = System.Threading.Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        internal string m_name = "";
        internal bool m_dontDestroy;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.m_name : m_name; }
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.m_name = value; else m_name = value; }
        }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            Engine.s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so any object is destroyed, unlike Unity,
        /// which refuses to destroy assets loaded from the project unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.OnStubDestroy();
        }
        internal virtual void OnStubDestroy() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The stub marks the root of the object's hierarchy as kept, unlike Unity, which
            // applies DontDestroyOnLoad only to root GameObjects or components on them and logs a
            // warning otherwise.
            if (go != null) go.transform.root.gameObject.m_dontDestroy = true; else if (!IsNull(target)) target.m_dontDestroy = true;
        }

        static IEnumerable<Object> AllActive(Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (var a in Engine.s_assets.ToArray()) if (!a.m_destroyed && type.IsInstanceOfType(a)) yield return a;
            foreach (var go in Engine.s_objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        public static Object FindObjectOfType(Type type) => AllActive(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => AllActive(type).ToArray();
        public static T FindObjectOfType<T>() where T : Object => (T)AllActive(typeof(T)).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => AllActive(typeof(T)).Cast<T>().ToArray();

        public static Object Instantiate(Object original) => Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, Tuple.Create(position, rotation));
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, Tuple.Create(position, rotation));
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, Tuple.Create(position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, Tuple.Create(position, rotation));

        static Object Clone(Object original, Transform parent, bool worldStays, Tuple<Vector3, Quaternion> pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)original.MemberwiseClone();
                copy.ReId();
                copy.m_name = original.m_name + "(Clone)";
                if (copy is ScriptableObject so) { Engine.s_assets.Add(so); so.Created(); }
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var go = CloneTree(srcGo, map);
            go.m_name = srcGo.m_name + "(Clone)";
            foreach (var kv in map) CopyFields(kv.Key, kv.Value, map);
            Transform t = go.transform, st = srcGo.transform;
            if (pose == null && parent != null && !worldStays) { t.m_lp = st.m_lp; t.m_lr = st.m_lr; t.SetParentRaw(parent, false); }
            else
            {
                t.m_lp = pose != null ? pose.Item1 : st.position; t.m_lr = pose != null ? pose.Item2 : st.rotation;
                if (parent != null) { t.SetParentRaw(parent, true); if (pose != null) t.m_ls = st.m_ls; }
            }
            go.ActivateTree(srcGo.m_activeSelf);
            return original is GameObject ? go : map[original];
        }

        void ReId() { m_id = System.Threading.Interlocked.Increment(ref s_nextId); m_destroyed = false; }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_name, false, src.transform.GetType());
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go; map[src.transform] = go.transform;
            foreach (var c in src.m_components.ToArray())
                if (!(c is Transform) && !c.m_destroyed) map[c] = go.CreateComponent(c.GetType());
            foreach (Transform ch in src.transform)
            {
                var cg = CloneTree(ch.gameObject, map);
                cg.m_activeSelf = ch.gameObject.m_activeSelf;
                cg.transform.m_parent = go.transform; go.transform.m_children.Add(cg.transform);
            }
            return go;
        }

        static readonly HashSet<Type> s_core = new HashSet<Type> { typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st) { var dt = (Transform)dst; if (st.m_parent != null && map.ContainsKey(st.m_parent)) { dt.m_lp = st.m_lp; dt.m_lr = st.m_lr; } dt.m_ls = st.m_ls; }
            if (src is Behaviour sb) ((Behaviour)dst).m_enabled = sb.m_enabled;
            for (var ty = src.GetType(); ty != null && !s_core.Contains(ty); ty = ty.BaseType)
            {
                bool engine = ty.Assembly == typeof(Object).Assembly;
                foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public and [SerializeField] fields of any type are copied here, including
                    // types Unity does not serialize, such as Dictionary, which Unity does not
                    // carry over to a clone.
                    if (!engine && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }
        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a) { var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length); for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i); return r; }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            { var r = (IList)Activator.CreateInstance(v.GetType()); foreach (var e in l) r.Add(CopyValue(e, map)); return r; }
            // Any other reference value, such as an instance of a [Serializable] class, is shared
            // between source and clone here, whereas Unity's serialization gives the clone its own
            // copy.
            return v;
        }
    }

    public partial class GameObject : Object { }
    public partial class Component : Object { }
    public partial class Transform : Component { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public partial class ScriptableObject : Object { }
}
