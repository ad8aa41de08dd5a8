// Stand-in for the Unity engine: Component (forwards to its GameObject) and Behaviour (enabled).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component
    {
        [ThreadStatic] internal static GameObject s_pending;
        internal GameObject m_go;
        /// <summary>
        /// Unity attaches components only through AddComponent, but here the constructor takes
        /// whatever GameObject the thread's s_pending holds, so a plain new with nothing pending
        /// gives a component whose gameObject is null.
        /// </summary>
        public Component() { m_go = s_pending; }

        public GameObject gameObject => m_go;
        public Transform transform => m_go?.m_transform;
        public string tag { get { return m_go.tag; } set { m_go.tag = value; } }
        public bool CompareTag(string t) => m_go.tag == t;

        public Component GetComponent(Type type) => m_go.GetComponent(type);
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component[] GetComponents(Type type) => m_go.GetComponents(type);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_go.GetComponents(results);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => m_go.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_go.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_go.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => m_go.GetComponentsInChildren(results);
        public Component GetComponentInParent(Type t, bool includeInactive = false) => m_go.GetComponentInParent(t, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_go.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) => m_go.GetComponentsInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => m_go.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => m_go.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_go.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_go.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName) => m_go.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, object value) => m_go.SendMessageUpwards(methodName, value);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_go.SendMessageUpwards(methodName, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_go.SendMessageUpwards(methodName, value, options);

        internal void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (this is MonoBehaviour mb) { mb.Teardown(false); mb.Teardown(true); }
            m_go?.m_components.Remove(this);
            m_destroyed = true;
        }
    }

    public partial class Behaviour
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; if (this is MonoBehaviour mb) mb.Sync(); }
        }
        public bool isActiveAndEnabled => m_enabled && !m_destroyed && m_go != null && m_go.activeInHierarchy && (!(this is MonoBehaviour mb) || mb.m_live);
    }
}
