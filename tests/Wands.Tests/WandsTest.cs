using System;
using UnityEngine;

// Each test starts on an empty engine: no objects, no scene, time at zero, empty prefs (the stand-ins clear their state too).
public abstract class WandsTest : IDisposable
{
    protected WandsTest()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
    }
}
