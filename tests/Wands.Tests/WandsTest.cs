using System;
using UnityEngine;

// Each test is a fresh run of the program: an empty engine (no objects, no scene, time at zero, empty prefs; the stand-ins
// clear their state too), and the game's own static state as a new process has it.
public abstract class WandsTest : IDisposable
{
    protected WandsTest()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        TestGame.ResetProgramState();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
    }
}
