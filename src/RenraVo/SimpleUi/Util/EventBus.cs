/*
 * Listeners live in one locked list. Each Broadcast packs its arguments into an array, and send
 * drops destroyed owners, picks the listeners of that event whose delegate fits the runtime
 * arguments, and hands a loop over that snapshot to MainThread.Invoke. Matching uses parameter
 * count and runtime types, not the generic types used at Broadcast, so several signatures can
 * share one event name. A listener added during a broadcast is not in that broadcast's snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;

// String-keyed events with up to three typed arguments. Listeners belong to an owner (removed with it,
// and skipped once a Unity owner is destroyed) and run on the main thread.
public static class EventBus {
    private class Listener {
        public object owner;
        public string evt;
        public Delegate action;
    }

    /// <summary>
    /// Listeners are called in the order they were added.
    /// </summary>
    private static readonly List<Listener> listeners = new List<Listener>();

    private static void add(object owner, string evt, Delegate action) {
        // A null action is ignored; duplicates are not checked, so an action added twice runs
        // twice.
        if (action == null) return;
        lock (listeners) listeners.Add(new Listener { owner = owner, evt = evt, action = action });
    }

    public static void AddEventListener(object owner, string evt, Action action) { add(owner, evt, action); }
    public static void AddEventListener<T>(object owner, string evt, Action<T> action) { add(owner, evt, action); }
    public static void AddEventListener<T1, T2>(object owner, string evt, Action<T1, T2> action) { add(owner, evt, action); }
    public static void AddEventListener<T1, T2, T3>(object owner, string evt, Action<T1, T2, T3> action) { add(owner, evt, action); }

    public static void RemoveEventListener(object owner, string evt) {
        // Owners are compared with Equals, so a null owner matches listeners added with null.
        lock (listeners) listeners.RemoveAll(l => Equals(l.owner, owner) && l.evt == evt);
    }

    public static void RemoveAllEventListeners(object owner) {
        lock (listeners) listeners.RemoveAll(l => Equals(l.owner, owner));
    }

    public static void RemoveAllEventListenersForEvent(string evt) {
        lock (listeners) listeners.RemoveAll(l => l.evt == evt);
    }

    public static bool Broadcast(string evt) { return send(evt); }
    public static bool Broadcast<T>(string evt, T a) { return send(evt, a); }
    public static bool Broadcast<T1, T2>(string evt, T1 a, T2 b) { return send(evt, a, b); }
    public static bool Broadcast<T1, T2, T3>(string evt, T1 a, T2 b, T3 c) { return send(evt, a, b, c); }

    private static bool isGone(object owner) {
        var o = owner as UnityEngine.Object;
        // Only a Unity object whose native side is destroyed counts as gone; plain objects and
        // null owners never do.
        return !ReferenceEquals(o, null) && o == null;
    }

    // Whether the listener takes these arguments (a null fits any reference type).
    private static bool fits(Delegate d, object[] args) {
        // The parameters of the delegate's Invoke method are the ones it takes.
        var ps = d.GetType().GetMethod("Invoke").GetParameters();
        if (ps.Length != args.Length) return false;
        for (int i = 0; i < ps.Length; i++) {
            var t = ps[i].ParameterType;
            // Action<int> refuses null, Action<int?> and Action<string> take it; a boxed int does
            // not fit Action<long>, since the type must match at runtime.
            if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    // True when at least one listener takes the event; off the main thread they run on the next frame.
    private static bool send(string evt, params object[] args) {
        List<Listener> targets;
        lock (listeners) {
            // Destroyed owners are pruned on every send, whatever the event.
            listeners.RemoveAll(l => isGone(l.owner));
            targets = listeners.Where(l => l.evt == evt && fits(l.action, args)).ToList();
        }
        // With no match nothing runs and false is returned.
        if (targets.Count == 0) return false;
        Action run = () => {
            foreach (var l in targets) {
                // Checked again because an owner can be destroyed before a deferred run or by an
                // earlier listener in this loop.
                if (isGone(l.owner)) continue;
                try {
                    // DynamicInvoke wraps a listener's exception, so its inner exception is
                    // logged, and one failing listener does not stop the rest.
                    l.action.DynamicInvoke(args);
                } catch (Exception e) {
                    Log.e("EventBus listener for '" + evt + "' failed", e.InnerException ?? e);
                }
            }
        };
        MainThread.Invoke(run);
        // true means listeners matched, even when they have not run yet.
        return true;
    }
}
