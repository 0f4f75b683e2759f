using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene and drives it frame by frame through the engine stand-in.
public abstract class EngineTest
{
    protected EngineTest()
    {
        Engine.Reset();
    }

    // A new object under parent, inactive while the script's fields are wired when wired is given.
    protected static T Make<T>(string name, Transform parent = null, Action<T> wire = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent);
        var c = go.AddComponent<T>();
        if (wire != null) wire(c);
        go.SetActive(true);
        return c;
    }

    protected static void Frames(float seconds, float step = 0.1f)
    {
        for (float t = 0; t < seconds - 1e-4f; t += step) Engine.RunFrame(step);
    }
}
