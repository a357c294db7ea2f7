/*
 * Drives the engine layer beneath the game's own components. Each test builds objects through
 * TestGame or by hand and advances time only with EngineLoop.RunFrames and EngineLoop.RunUntil.
 * Its assertions come after the frames whose Update, coroutines, Invoke calls or end-of-frame
 * destruction they depend on. The timings below match about 1/60 s per frame: 60 frames per 1 s
 * step, and 16 frames landing near the middle of a 0.5 s fade. Two static helpers build pieces the
 * tests share: a timed decal, and a fade handler whose sphere child exists before the handler
 * wakes.
 */
using System;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;
using Assets.Scripts.Sound;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The behaviours of the stand-in engine, each family through the project's own scripts that rest on it.
public class EngineTests : WandsTest
{
    [Fact]
    public void Objects_PlatformPrefabIsInstantiatedUnderItsHandler_AndALaterFadeHandlerDestroysTheFormer()
    {
        MainMenuScene scene = TestGame.BuildMainMenu();
        EngineLoop.RunFrames(1); // MainMenu loads: AssetHandler asks GameControl for the platform

        SteamPlatform platform = scene.PlatformHandler.GetComponentInChildren<SteamPlatform>();
        Assert.Same(platform, scene.PlatformHandler.Bridge);
        Assert.Equal("SteamPlatform(Clone)", platform.name);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<SteamPlatform>()); // the prefab itself is not in the scene
        Assert.NotNull(platform.GetComponent<SteamManager>());

        FadeHandler former = FadeHandler.Instance;
        // Adding a second handler is what retires the first: FadeHandler.Instance moves to the new
        // one and the former is destroyed.
        FadeHandler later = new GameObject("Fade").AddComponent<FadeHandler>();
        Assert.False(former == null); // Destroy takes effect at the end of the frame
        EngineLoop.RunFrames(1);
        // former == null goes through UnityEngine.Object's overloaded equality, which reports a
        // destroyed object as null while the C# reference still exists; Assert.Null would not see
        // that.
        Assert.True(former == null);
        Assert.Same(later, FadeHandler.Instance);
    }

    [Fact]
    public void PlayerLoop_FadeAndLoadSoundChangeOverFrames_LavaSoundStartsByInvoke()
    {
        FadeHandler fade = FadeWithSphere();
        GameObject sphereObject = fade.transform.GetChild(0).gameObject;
        Material sphere = sphereObject.GetComponent<Renderer>().material;
        fade.FadeIn(0.5f); // from opaque to clear over half a second, in Update
        EngineLoop.RunFrames(16);
        // 16 frames are about 0.27 s of the 0.5 s fade, so a linear fade would leave alpha near
        // 0.47; the 0.3 to 0.7 range leaves room for easing and frame rounding.
        Assert.InRange(sphere.color.a, 0.3f, 0.7f);
        // RunUntil yields false if the condition still fails after 30 more frames; at the end the
        // fade must also switch the sphere object off.
        Assert.True(EngineLoop.RunUntil(() => !fade.IsFading, 30));
        Assert.Equal(0f, sphere.color.a);
        Assert.False(sphereObject.activeSelf);

        LoadSfx sfx = new GameObject("LoadSfx").AddComponent<LoadSfx>();
        AudioSource source = sfx.gameObject.AddComponent<AudioSource>();
        source.clip = Resources.Load<AudioClip>("Sfx/Loading");
        Program.Set(sfx, "m_loadAudioSource", source);
        // A ceiling of 1 makes the volume checks below read directly as the fraction of the fade
        // done.
        Program.Set(sfx, "m_maxVolume", 1f);
        sfx.ToggleLoadSource(true); // the "FadeSound" coroutine, started by name
        EngineLoop.RunFrames(15);
        Assert.True(source.isPlaying);
        // After 15 frames (0.25 s) the volume is partway up to the 1.0 ceiling.
        Assert.InRange(source.volume, 0.3f, 0.7f);
        sfx.ToggleLoadSource(false); // stops it, fades down and stops the sound
        EngineLoop.RunFrames(40);
        // 40 frames (about 0.67 s) leave room for the fade down before the source is stopped.
        Assert.False(source.isPlaying);

        // Both lava objects are made in the same frame, so both schedule the same delayed start;
        // only the one never switched off should play.
        AudioSource lava = new GameObject("Lava").AddComponent<Lava>().GetComponent<AudioSource>();
        AudioSource cooled = new GameObject("Lava").AddComponent<Lava>().GetComponent<AudioSource>();
        lava.clip = cooled.clip = Resources.Load<AudioClip>("Sfx/Lava");
        EngineLoop.RunFrames(60);
        // At 1 s, cooled is switched off and on again within one frame.
        cooled.gameObject.SetActive(false); // OnDisable cancels the pending Invoke
        cooled.gameObject.SetActive(true);
        EngineLoop.RunFrames(140); // 3.33 s
        // 200 frames since creation and still silent, so the delayed start falls after 3.33 s.
        Assert.False(lava.isPlaying);
        EngineLoop.RunFrames(15);
        // By 215 frames (about 3.58 s) lava's Invoke has fired, but cooled, whose Invoke was
        // cancelled at 1 s, stays silent.
        Assert.True(lava.isPlaying);
        Assert.False(cooled.isPlaying);
    }

    [Fact]
    public void Scenes_LevelLoaderLoadsAfterItsDelayAndFade_KeepingOnlyWhatIsNotDestroyedOnLoad()
    {
        GameControl game = TestGame.Boot().GameControl;
        FadeHandler fade = FadeWithSphere();
        fade.GetComponentInChildren<Renderer>().material.color = Color.clear; // the Workshop is in view

        Assert.True(LevelLoader.Instance.LoadLevel("Basement", 0.5f));
        EngineLoop.RunFrames(60); // 0.25 s before the load starts, the 0.5 s delay, then a 0.5 s fade
        // At 1 s the 0.25 + 0.5 + 0.5 = 1.25 s schedule is not done: the fade runs and the
        // Workshop is still the active scene.
        Assert.True(fade.IsFading);
        Assert.Equal("Workshop", SceneManager.GetActiveScene().name);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Basement", 30));
        Assert.True(GameControl.InBasement); // GameControl.SceneLoaded ran on sceneLoaded
        // The fade handler belonged to the Workshop and went with it, while GameControl survives
        // the load.
        Assert.True(fade == null);
        Assert.False(game == null);
        // The search follows one more frame, so any destroy issued during the load has taken
        // effect; FindObjectOfType gives null when no LevelLoader is left.
        EngineLoop.RunFrames(1);
        Assert.Null(UnityEngine.Object.FindObjectOfType<LevelLoader>());
    }

    [Fact]
    public void Resources_BuildSettingsComeFromTheSettingsFile_AndBundleAssetsArePlaceholders()
    {
        MainMenuScene scene = TestGame.BuildMainMenu();
        EngineLoop.RunFrames(1);

        GameControl game = scene.GameControl;
        // All four values come from the settings file read at startup, one frame after the menu is
        // built.
        Assert.Equal(PlatformType.Steam, game.BuildSettings.Platform);
        Assert.Equal(ConnectionType.Debug, game.ConnectionType);
        Assert.Equal(new Version(1, 1, 0), game.GameVersion);
        Assert.Equal("1.1.02", game.NetworkVersion);
        Assert.True(AssetHandler.Instance.HasLoaded); // the PC bundles ship as placeholder files

        var material = new Material(Shader.Find("Standard")) { name = "M_Stone (Instance)" };
        // A material instance named M_Stone (Instance) comes back as a new object named PC_Stone,
        // not as the one passed in.
        Material replaced = AssetHandler.Instance.ReplaceMaterial(material);
        Assert.NotSame(material, replaced);
        Assert.Equal("PC_Stone", replaced.name);
    }

    [Fact]
    public void PlayerPrefs_OptionsAreSavedToThePrefsFile()
    {
        GameControl game = TestGame.BuildMainMenu().GameControl;
        game.ToggleMusic(false);
        GameControl.CharacterIndex = 5;

        Assert.False(game.MusicEnabled);
        Assert.Equal(2, GameControl.CharacterIndex); // clamped to the three characters
        // The file is read right after the setters, with no frame run and no save call, so both
        // values reach disk within ToggleMusic and the CharacterIndex setter.
        JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
        // Music off is stored under MO as 0.
        Assert.Equal(0, (int)saved["MO"]);
        Assert.Equal(2, (int)saved["CI"]);
    }

    [Fact]
    public void Physics_DecalsStickToTheWallTheyAreAimedAt()
    {
        // Primitive cubes are 1 unit wide, so the wall at x = 0 and the player at x = 3 each span
        // only 0.5 either side of their centres.
        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = new Vector3(0f, 0f, 5f);
        GameObject player = GameObject.CreatePrimitive(PrimitiveType.Cube);
        player.transform.position = new Vector3(3f, 0f, 5f);
        player.tag = "Player";

        // Each decal keeps the identity rotation, so its forward is +z: from x = 0 it meets the
        // wall, from x = 3 the player cube, from x = -3 nothing.
        DecalHandler onWall = Decal(Vector3.zero);
        DecalHandler onPlayer = Decal(new Vector3(3f, 0f, 0f));
        DecalHandler inAir = Decal(new Vector3(-3f, 0f, 0f));
        EngineLoop.RunFrames(1);

        // One frame settles them: a wall hit parents the decal to the wall, a hit on the
        // Player-tagged cube destroys it, and a miss leaves it unparented.
        Assert.Same(wall.transform, onWall.transform.parent);
        Assert.True(onPlayer == null);
        Assert.Null(inAir.transform.parent);
        EngineLoop.RunFrames(150); // FadeOutTime + time = 2 s
        // The wall decal is gone after its 2 s lifetime, but the unparented one with the same
        // times is still there, so the timed removal follows only a wall hit.
        Assert.True(onWall == null);
        Assert.False(inAir == null);
    }

    /// <summary>
    /// Both durations are 1 s; their sum is the 2 s that the decal test waits out with 150 frames
    /// (2.5 s).
    /// </summary>
    static DecalHandler Decal(Vector3 position)
    {
        var go = new GameObject("Decal");
        go.transform.position = position;
        go.AddComponent<Projector>().material = new Material(Shader.Find("Projector"));
        DecalHandler decal = go.AddComponent<DecalHandler>();
        decal.time = 1f;
        decal.FadeOutTime = 1f;
        return decal;
    }

    // A FadeHandler with its fade sphere, as a scene holds it.
    static FadeHandler FadeWithSphere()
    {
        var fadeObject = new GameObject("Fade");
        // Kept inactive until the sphere and the handler are both in place; Unity holds back Awake
        // and OnEnable of components on an inactive object, so FadeHandler starts only once its
        // child exists.
        fadeObject.SetActive(false);
        var sphereObject = new GameObject("FadeSphere");
        // With worldPositionStays false, the sphere's local transform is kept at identity under
        // the fade object.
        sphereObject.transform.SetParent(fadeObject.transform, false);
        sphereObject.AddComponent<MeshRenderer>();
        FadeHandler fade = fadeObject.AddComponent<FadeHandler>();
        fadeObject.SetActive(true);
        return fade;
    }
}
