using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Platform;
using Assets.Scripts.Tiles;
using Backend;
using UnityEngine;
using Xunit;

// Starts the game as the host does: a fresh backend stand-in (stopped at the next EngineLoop.Reset, i.e. when the test ends),
// MainMenu's objects from Program.BuildMainMenu, and frames until the game has loaded the Workshop.
public static class TestGame
{
    /// <summary>
    /// The backend of the running test. It is null before the first BuildMainMenu and after
    /// StopBackend.
    /// </summary>
    static BackendServer s_backend;

    static TestGame()
    {
        // This is hooked once per process. Every EngineLoop.Reset then stops the backend of the
        // test that is ending, so no test has to stop it itself.
        EngineLoop.Resetting += StopBackend;
    }

    /// <summary>The backend stand-in of the running test (EULA records, texts, match posts).</summary>
    public static BackendServer Backend { get { return s_backend; } }

    /// <summary>Starts the backend and builds MainMenu; nothing has run yet (MainMenu loads at the first frame).</summary>
    public static MainMenuScene BuildMainMenu()
    {
        // A second BuildMainMenu in the same test first stops the backend the earlier one started,
        // so only one runs at a time.
        StopBackend();
        s_backend = BackendServer.Start();
        // This runs before MainMenu is built. Clearing static events afterwards could also drop
        // handlers that MainMenu's new objects add.
        ResetProgramState();
        return Program.BuildMainMenu();
    }

    /// <summary>Boots to the Workshop: platform signed in, EULA accepted, PlayFab login, player data loaded.</summary>
    public static MainMenuScene Boot()
    {
        MainMenuScene scene = BuildMainMenu();
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit), "the game did not reach the Workshop");
        return scene;
    }

    /// <summary>The game's own static state as a new process has it: each boot is a fresh start of the program.</summary>
    public static void ResetProgramState()
    {
        // These statics are reached by reflection because they are not public. Each is put back to
        // the value a new process starts with.
        typeof(AssetHandler).GetField("sm_assetBundleManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(GameControl).GetProperty("InWorkshop").SetValue(null, false);
        TileManager.sm_freeTiles.Clear();
        // no handlers left in the game's static events by the objects of an earlier run
        foreach (System.Type type in typeof(GameControl).Assembly.GetTypes())
        {
            // Every static field of every type in the game's assembly, public or not.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Open generic types are skipped because their statics cannot be set without a
                // type argument. Readonly delegate fields are left as they are.
                if (!type.ContainsGenericParameters && typeof(System.Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly)
                {
                    field.SetValue(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no backend runs. Clearing the field keeps Backend from handing out a
    /// stopped server.
    /// </summary>
    static void StopBackend()
    {
        if (s_backend != null)
        {
            s_backend.Stop();
            s_backend = null;
        }
    }
}
