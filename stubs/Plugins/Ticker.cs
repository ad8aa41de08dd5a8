// Stand-in helper for the tween plug-ins (LeanTween, GoKit): one hidden object that advances their tweens each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginTicker : MonoBehaviour
{
    static PluginTicker s_inst;
    static readonly List<Func<float, bool>> s_ticks = new List<Func<float, bool>>();

    internal static void Add(Func<float, bool> tick)
    {
        if (s_inst == null)
        {
            s_ticks.Clear();
            var go = new GameObject("~PluginTicker");
            DontDestroyOnLoad(go);
            s_inst = go.AddComponent<PluginTicker>();
        }
        s_ticks.Add(tick);
    }

    public void Update()
    {
        float dt = Time.deltaTime;
        foreach (var t in s_ticks.ToArray())
        {
            bool keep = false;
            try { keep = t(dt); }
            catch (Exception e) { Debug.LogException(e); }
            if (!keep) s_ticks.Remove(t);
        }
    }
}
