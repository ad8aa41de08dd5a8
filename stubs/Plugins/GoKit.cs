// Stand-in for GoKit (src holds its enums): float-property tweens (by reflection) and tween flows, advanced on the frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;

public abstract class AbstractGoTween
{
    public int id;
    public float duration { get; protected set; }
}

public class GoTweenConfig
{
    internal readonly List<KeyValuePair<string, float>> props = new List<KeyValuePair<string, float>>();
    internal readonly List<bool> relative = new List<bool>();
    internal Action<AbstractGoTween> begin;

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        props.Add(new KeyValuePair<string, float>(propertyName, endValue));
        relative.Add(isRelative);
        return this;
    }

    public GoTweenConfig onBegin(Action<AbstractGoTween> onBegin) { begin = onBegin; return this; }
}

public class GoTween : AbstractGoTween
{
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    readonly object target;
    readonly GoTweenConfig config;
    readonly List<Action<float>> setters = new List<Action<float>>();

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target; this.duration = duration; this.config = config;
    }

    // Called when the tween starts: takes the start values and runs onBegin.
    internal void Begin()
    {
        setters.Clear();
        var t = target.GetType();
        for (int i = 0; i < config.props.Count; i++)
        {
            var name = config.props[i].Key;
            var p = t.GetProperty(name, All);
            var f = p == null ? t.GetField(name, All) : null;
            if (p == null && f == null) continue;
            float from = Convert.ToSingle(p != null ? p.GetValue(target) : f.GetValue(target));
            float to = config.relative[i] ? from + config.props[i].Value : config.props[i].Value;
            setters.Add(r =>
            {
                float v = from + (to - from) * r;
                if (p != null) p.SetValue(target, v); else f.SetValue(target, v);
            });
        }
        if (config.begin != null) config.begin(this);
    }

    internal void GoTo(float ratio)
    {
        foreach (var s in setters) s(ratio);
    }
}

public class GoTweenCollectionConfig
{
    internal int iterations = 1, id;
    public GoTweenCollectionConfig setIterations(int iterations) { this.iterations = iterations; return this; }
    public GoTweenCollectionConfig setId(int id) { this.id = id; return this; }
}

// A timeline of tweens, each starting at its inserted time; iterations -1 repeats forever.
public class GoTweenFlow : AbstractGoTween
{
    readonly List<KeyValuePair<float, GoTween>> items = new List<KeyValuePair<float, GoTween>>();
    readonly HashSet<GoTween> begun = new HashSet<GoTween>();
    readonly int iterations;
    int iteration;
    float time;
    bool ticking, stopped;

    public GoTweenFlow(GoTweenCollectionConfig config) { iterations = config.iterations; id = config.id; }

    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        // Only a GoTween can be inserted: a nested GoTweenFlow fails this cast with an
        // InvalidCastException, unlike GoKit, where a flow can hold other flows.
        var t = (GoTween)tween;
        int i = items.FindIndex(x => x.Key > startTime);
        items.Insert(i < 0 ? items.Count : i, new KeyValuePair<float, GoTween>(startTime, t));
        duration = Math.Max(duration, startTime + t.duration);
        return this;
    }

    public void play()
    {
        stopped = false;
        if (!ticking) { ticking = true; PluginTicker.Add(Tick); }
    }

    public void destroy() { stopped = true; }

    bool Tick(float dt)
    {
        if (stopped) { ticking = false; return false; }
        time += dt;
        while (true)
        {
            foreach (var it in items)
            {
                if (time < it.Key) break;
                if (begun.Add(it.Value)) it.Value.Begin();
                it.Value.GoTo(it.Value.duration <= 0 ? 1 : Math.Min(1f, (time - it.Key) / it.Value.duration));
            }
            if (time < duration) return true;
            iteration++;
            if ((iterations >= 0 && iteration >= iterations) || duration <= 0) { stopped = true; ticking = false; return false; }
            time -= duration;
            begun.Clear();
        }
    }
}
