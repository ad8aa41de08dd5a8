using System.Collections.Generic;
using UnityEngine;

// Named singleton GameObjects and singleton components, kept across scene loads.
public static class Singleton {
    private const string MASTER_GO_NAME = "Singletons";
    private static readonly object lockObj = new object();
    private static readonly Dictionary<string, GameObject> namedGos = new Dictionary<string, GameObject>();
    private static readonly Dictionary<System.Type, Component> components = new Dictionary<System.Type, Component>();
    private static GameObject masterGo;
    private static bool shuttingDown;

    private class QuitListener : MonoBehaviour {
        private void OnApplicationQuit() { shuttingDown = true; }
    }

    // The parent of the singleton components.
    public static GameObject getSingletonsMasterGo() {
        lock (lockObj) {
            if (masterGo == null) {
                masterGo = GameObject.Find(MASTER_GO_NAME) ?? new GameObject(MASTER_GO_NAME);
                Object.DontDestroyOnLoad(masterGo);
                if (masterGo.GetComponent<QuitListener>() == null) masterGo.AddComponent<QuitListener>();
                shuttingDown = false;
            }
            return masterGo;
        }
    }

    public static bool isShuttingDownOrNotYetReady() {
        return shuttingDown || (masterGo == null && !RenraVo.SimpleUi.Util.MainThread.isMainThread);
    }

    // The component of type T in the scene, else (if createIfNull) a new one on its own child of the master object.
    public static T instance<T>(bool createIfNull = true) where T : Component {
        lock (lockObj) {
            Component c;
            if (components.TryGetValue(typeof(T), out c) && c != null) return (T)c;
            var found = Object.FindObjectOfType<T>();
            if (found == null && createIfNull) {
                var go = new GameObject(typeof(T).Name);
                go.transform.SetParent(getSingletonsMasterGo().transform, false);
                found = go.AddComponent<T>();
            }
            if (found != null) components[typeof(T)] = found;
            return found;
        }
    }

    // The root object of this name, created when missing.
    public static GameObject aEx_GetOrAddGOSingleton(this string name) {
        lock (lockObj) {
            var go = aEx_GetGOSingleton(name);
            if (go == null) {
                go = new GameObject(name);
                Object.DontDestroyOnLoad(go);
                namedGos[name] = go;
            }
            return go;
        }
    }

    // The root object of this name, or null.
    public static GameObject aEx_GetGOSingleton(this string name) {
        lock (lockObj) {
            GameObject go;
            if (namedGos.TryGetValue(name, out go) && go != null) return go;
            go = GameObject.Find(name);
            if (go != null) namedGos[name] = go; else namedGos.Remove(name);
            return go;
        }
    }
}
