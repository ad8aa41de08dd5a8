// Stand-in for LeanTween: tweens of position, scale, alpha and plain values, advanced on the frame loop.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only four ease types exist in this stub, while the real LeanTweenType has many more, such as
/// easeInQuad, easeOutBack and punch.
/// </summary>
public enum LeanTweenType { linear, easeOutQuad, easeInOutQuad, easeSpring }

public class LTDescr
{
    readonly UnityEngine.Object owner;
    readonly Func<Action<float>> begin;
    Action<float> apply;
    readonly float time;
    float delay, passed;
    LeanTweenType ease = LeanTweenType.linear;
    Action onComplete;
    internal LTDescr(UnityEngine.Object owner, float time, Func<Action<float>> begin)
    {
        this.owner = owner; this.time = time; this.begin = begin;
        PluginTicker.Add(Tick);
    }

    public LTDescr setEase(LeanTweenType e) { ease = e; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setOnComplete(Action a) { onComplete = a; return this; }

    bool Tick(float dt)
    {
        if (owner == null) return false;
        if (delay > 0) { delay -= dt; return true; }
        if (apply == null) apply = begin();
        passed += dt;
        float r = time <= 0 ? 1 : Math.Min(1f, passed / time);
        apply(Ease(ease, r));
        if (r < 1) return true;
        if (onComplete != null) onComplete();
        return false;
    }

    static float Ease(LeanTweenType e, float t)
    {
        switch (e)
        {
            case LeanTweenType.easeOutQuad: return t * (2 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
            case LeanTweenType.easeSpring: return 1 - (1 - t) * (1 - t) * (float)Math.Cos(3 * Math.PI * t);
            default: return t;
        }
    }
}

public static class LeanTween
{
    static Vector3 Lerp(Vector3 a, Vector3 b, float r) { return a + (b - a) * r; }

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        return new LTDescr(go, time, () => { var from = go.transform.position; return r => go.transform.position = Lerp(from, to, r); });
    }

    public static LTDescr move(RectTransform rt, Vector3 to, float time)
    {
        return new LTDescr(rt, time, () => { var from = rt.anchoredPosition3D; return r => rt.anchoredPosition3D = Lerp(from, to, r); });
    }

    public static LTDescr moveY(GameObject go, float to, float time)
    {
        return new LTDescr(go, time, () =>
        {
            float from = go.transform.position.y;
            return r => { var p = go.transform.position; p.y = from + (to - from) * r; go.transform.position = p; };
        });
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        return new LTDescr(go, time, () => { var from = go.transform.localScale; return r => go.transform.localScale = Lerp(from, to, r); });
    }

    public static LTDescr value(GameObject go, Action<float> onUpdate, float from, float to, float time)
    {
        return new LTDescr(go, time, () => r => onUpdate(from + (to - from) * r));
    }

    // UI: the alpha of the Graphic on the RectTransform.
    public static LTDescr alpha(RectTransform rt, float to, float time)
    {
        return new LTDescr(rt, time, () =>
        {
            var g = rt.GetComponent<Graphic>();
            if (g == null) return r => { };
            float from = g.color.a;
            return r => { var c = g.color; c.a = from + (to - from) * r; g.color = c; };
        });
    }

    // 3D: the alpha of the renderer's material colour.
    public static LTDescr alpha(GameObject go, float to, float time)
    {
        return new LTDescr(go, time, () =>
        {
            var ren = go.GetComponent<Renderer>();
            if (ren == null) return r => { };
            var m = ren.material;
            float from = m.color.a;
            return r => { var c = m.color; c.a = from + (to - from) * r; m.color = c; };
        });
    }
}
