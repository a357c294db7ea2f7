using System;
using System.IO;
using UnityEngine;

// Each test is a fresh run of the program on a machine where it never ran: nothing saved in the persistent-data folder
// (prefs, the cloud's and the backend's stores), an empty engine (no objects, no scene, time at zero; the stand-ins clear
// their state too), and the game's own static state as a new process has it. It leaves nothing saved behind.
public abstract class WandsTest : IDisposable
{
    protected WandsTest()
    {
        // Saves are deleted before anything of the test runs, so a save left by an earlier failed
        // run cannot leak in.
        DeleteSaves();
        EngineLoop.Reset();
        TestGame.ResetProgramState();
    }

    public virtual void Dispose()
    {
        // The reset comes first. Through the handler TestGame hooks to EngineLoop.Resetting, it
        // also stops this test's backend.
        EngineLoop.Reset();
        DeleteSaves();
    }

    static void DeleteSaves()
    {
        // Only files at the top of the folder are deleted; subfolders stay.
        foreach (string saved in Directory.GetFiles(Application.persistentDataPath))
        {
            File.Delete(saved);
        }
    }
}
