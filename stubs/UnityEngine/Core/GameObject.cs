// Stand-in for the Unity engine: GameObject (components, activation, tags, find, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStub;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public partial class GameObject
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, typeof(Transform)) { }
        public GameObject(string name, params Type[] components)
            : this(name, true, components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform))
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool active, Type transformType)
        {
            m_name = name ?? ""; m_activeSelf = active;
            m_transform = (Transform)CreateComponent(transformType);
            Engine.s_objects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws a UnityException when a tag that is
        /// not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        /// <summary>
        /// Every object not marked DontDestroyOnLoad reports the currently active scene here. Unity
        /// returns the scene the object actually belongs to.
        /// </summary>
        public Scene scene => m_dontDestroy ? new Scene("DontDestroyOnLoad", -1) : SceneManager.GetActiveScene();
        /// <summary>
        /// This is a plain string comparison. Unity also logs an error when the tag being compared
        /// is not defined in the project.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (m_transform?.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) SyncTree();
        }
        internal void ActivateTree(bool value) { SetActive(value); }
        internal void SyncTree()
        {
            foreach (var c in m_components.ToArray()) if (c is MonoBehaviour mb) mb.Sync();
            foreach (var ch in m_transform.m_children.ToArray()) if (ch.gameObject.m_activeSelf) ch.gameObject.SyncTree();
        }

        internal Component CreateComponent(Type t)
        {
            var prev = Component.s_pending;
            Component.s_pending = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { Component.s_pending = prev; }
            c.m_go = this;
            SceneFields.Apply(c);
            m_components.Add(c);
            if (c is MonoBehaviour mb) { Engine.s_behaviours.Add(mb); mb.Sync(); }
            return c;
        }

        public Component AddComponent(Type t)
        {
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) { Debug.LogError("AddComponent: invalid type " + t); return null; }
            if (m_destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(t))
                return t != m_transform.GetType() && m_transform.GetType().IsAssignableFrom(t) ? ReplaceTransform(t) : null;
            if (t.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(t) != null) { Debug.LogWarning("Can't add component " + t.Name + " because it is already added."); return null; }
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            return CreateComponent(t);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Transform ReplaceTransform(Type t)
        {
            var old = m_transform;
            var prev = Component.s_pending; Component.s_pending = this;
            Transform n;
            try { n = (Transform)Activator.CreateInstance(t, true); } finally { Component.s_pending = prev; }
            n.m_go = this; n.m_lp = old.m_lp; n.m_lr = old.m_lr; n.m_ls = old.m_ls;
            n.m_parent = old.m_parent; n.m_children.AddRange(old.m_children);
            foreach (var ch in n.m_children) ch.m_parent = n;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = n;
            m_components[m_components.IndexOf(old)] = n;
            m_transform = n; old.m_destroyed = true;
            return n;
        }

        public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => m_components.Where(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(m_components.OfType<T>()); }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_transform.m_children.ToArray())
                foreach (var g in ch.gameObject.Descendants(includeInactive)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Descendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Descendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => Ancestors(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool abs = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var g in Engine.s_objects.ToArray())
            {
                if (g.m_destroyed || !g.activeInHierarchy) continue;
                var t = g.m_transform; int i = parts.Length - 1;
                while (i >= 0 && t != null && t.gameObject.m_name == parts[i]) { t = t.m_parent; i--; }
                if (i < 0 && (!abs || t == null)) return g;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from FindWithTag. Unity
        /// throws a UnityException for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.s_objects.Where(g => !g.m_destroyed && g.activeInHierarchy && g.tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Primitives.Create(type, go);
            return go;
        }

        internal bool Deliver(string method, object value)
        {
            bool any = false;
            foreach (var c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                var m = Callbacks.FindMessage(mb.GetType(), method);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                if (ps.Length == 1 && value == null && ps[0].ParameterType.IsValueType) value = Activator.CreateInstance(ps[0].ParameterType);
                mb.Call(m, ps.Length == 1 ? new[] { value } : null);
            }
            return any;
        }
        void Message(IEnumerable<GameObject> targets, string method, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in targets.ToArray()) if (g.activeInHierarchy) any |= g.Deliver(method, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
        }
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Message(new[] { this }, methodName, value, options);
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Message(Descendants(false), methodName, parameter, options);
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => Message(Ancestors(false), methodName, value, options);

        internal void DestroyNow()
        {
            if (m_destroyed) return;
            var all = Descendants(true).ToList();
            foreach (var g in all) foreach (var c in g.m_components.ToArray()) if (c is MonoBehaviour mb) mb.Teardown(false);
            foreach (var g in all) foreach (var c in g.m_components.ToArray()) if (c is MonoBehaviour mb) mb.Teardown(true);
            var p = m_transform.m_parent;
            if (p != null) p.m_children.Remove(m_transform);
            m_transform.m_parent = null;
            foreach (var g in all) { foreach (var c in g.m_components) c.m_destroyed = true; g.m_destroyed = true; }
            if (p != null && !p.m_destroyed) Callbacks.Notify(new[] { p.gameObject }, "OnTransformChildrenChanged");
        }
    }
}
