using static Program;
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.Controllers;
using Assets.Scripts.Tiles;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// An arena as the scene holds it: GameControl, the scene's singletons, a row of tiles, a Photon room that the local
/// client created and a remote opponent (PhotonRemoteClient) joined. Create() stops after the scene's objects have woken
/// (SceneControl among them) and before their Start has run;
/// Spawn() runs frames until both wielders exist (the local one spawned by SceneControl/PlayerManager, the opponent's
/// instantiated by the remote client, as the network delivers it).
/// </summary>
public class TestArena
{
    /// <summary>
    /// This one name is both the room's C8 property and the key the scene contents are registered
    /// under, so the loaded scene and the room name the same arena.
    /// </summary>
    public const string ArenaName = "TheCelestialHalls";

    public GameControl Game;
    public SceneControl Scene;
    public TileManager TileManager;
    public List<Tile> Tiles = new List<Tile>();
    public PhotonRemoteClient Opponent;
    public int OpponentWielderView;

    public PlayerControl LocalPlayer { get { return PlayerManager.Instance.LocalPlayer; } }
    public Wielder LocalWielder { get { return LocalPlayer != null ? LocalPlayer.Wielder : null; } }
    public Wielder OpponentWielder
    {
        get
        {
            // Looked up by view id on every call, so this stays null until the opponent's wielder
            // has been instantiated and delivered.
            PhotonView view = PhotonView.Find(OpponentWielderView);
            return view != null ? view.GetComponent<Wielder>() : null;
        }
    }

    /// <summary>Builds the arena with tileCount tiles 3 m apart along z (the first two are the start tiles) and the room with the opponent;
    /// room and opponent add to the properties the room and the opponent have from the Lobby.</summary>
    public static TestArena Create(int tileCount = 4, Hashtable room = null, Hashtable opponent = null)
    {
        var arena = new TestArena();
        arena.Game = BuildGameControl();
        // The room and the opponent exist before the arena scene loads, so the scene's objects
        // wake inside a room.
        arena.JoinRoomWithOpponent(room ?? new Hashtable(), opponent ?? new Hashtable());
        // The prefabs are prepared before the scene is built, because the scene's objects load
        // them by name.
        PreparePrefabs();
        arena.BuildScene(tileCount);
        return arena;
    }

    public static GameControl BuildGameControl()
    {
        // The root stays inactive while its components are set up, so GameControl's Awake runs
        // only at SetActive below, with m_platformHandler already set.
        GameObject root = Inactive("GameControl");
        root.AddComponent<WandsLanguageController>();
        root.AddComponent<AssetHandler>();
        root.AddComponent<AudioListener>();
        PlatformHandler handler = Child(root, "PlatformHandler").AddComponent<PlatformHandler>();
        Child(root, "Leaderboards").AddComponent<WandsLeaderboards>();
        GameControl game = root.AddComponent<GameControl>();
        Set(game, "m_platformHandler", handler);
        root.SetActive(true);
        GameObject fade = Inactive("FadeHandler");
        fade.AddComponent<FadeHandler>();
        Child(fade, "FadeSphere").AddComponent<MeshRenderer>();
        fade.SetActive(true);
        return game;
    }

    void JoinRoomWithOpponent(Hashtable room, Hashtable opponent)
    {
        PhotonNetwork.ConnectUsingSettings("1.1.02");
        EngineLoop.RunUntil(() => PhotonNetwork.connectedAndReady, 120);
        SceneManager.LoadScene("Lobby");
        EngineLoop.RunFrames(1);
        new GameObject("LobbyNetwork").AddComponent<NetworkScene>(); // the Lobby's NetworkMain follows who is in the room
        // Set before the room is created, so the local player enters the room already carrying a
        // wielder's properties.
        PhotonNetwork.player.SetCustomProperties(WielderProperties());
        var props = new Hashtable { { "C4", 2 }, { "C5", false }, { "C8", ArenaName }, { "G0", 0 } };
        // Caller entries replace the defaults key by key; keys the caller leaves out keep their
        // default values.
        foreach (var property in room)
        {
            props[property.Key] = property.Value;
        }
        // Two places: the local client and the opponent.
        PhotonNetwork.CreateRoom("arena", new RoomOptions { MaxPlayers = 2, CustomRoomProperties = props }, null);
        EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 120);
        Hashtable opponentProps = WielderProperties();
        foreach (var property in opponent)
        {
            opponentProps[property.Key] = property.Value;
        }
        // The opponent joins only once the local client is in the room, so the local client is the
        // room's creator.
        Opponent = PhotonRemoteClient.Join(null, "Opponent", opponentProps);
        EngineLoop.RunFrames(2);
    }

    /// <summary>The player properties a duellist has when the match loads (set in the Lobby): a wielder, the Inquisitor
    /// outfit with the first wand, head aim, full stats, no armour, curse or invincibility.</summary>
    public static Hashtable WielderProperties()
    {
        return new Hashtable { { "WI", true }, { "C0", (int)CharacterType.Inquisitor }, { "C1", 0 }, { "C2", 0 }, { "C3", 0 }, { "C4", 0 },
            { "P0", (int)AimInput.Head }, { "HP", 100 }, { "G0", false }, { "G1", 1 }, { "G2", false }, { "G3", false } };
    }

    void BuildScene(int tileCount)
    {
        // Registered before the load, so the scene's objects are built when the arena scene loads.
        EngineLoop.SceneContents[ArenaName] = () => BuildSceneObjects(tileCount);
        SceneManager.LoadScene(ArenaName);
        EngineLoop.RunFrames(1);
    }

    /// <summary>The objects the arena scene holds, awake at the scene's load.</summary>
    public void BuildSceneObjects(int tileCount)
    {
        // Each root is built inactive, so private fields set through Set are in place before the
        // components' Awake runs at activation.
        GameObject sceneRoot = Inactive("SceneControl");
        // View ids are 1, 2 and 3 for the roots and 10 onward for tiles, so they never collide at
        // any tile count.
        SceneView(sceneRoot, 1);
        Scene = sceneRoot.AddComponent<SceneControl>();
        GameObject tiles = Inactive("Tiles");
        SceneView(tiles, 2);
        TileManager = tiles.AddComponent<TileManager>();
        Set(TileManager, "m_materialTints", new[] { Color.white, Color.white, Color.white, Color.white });
        tiles.AddComponent<TileControl>();
        tiles.AddComponent<TileAreaController>();
        for (int i = 0; i < tileCount; i++)
        {
            GameObject go = Child(tiles, "Tile" + i);
            // Tile i stands at z = 3i; with four tiles that is z = 0, 3, 6 and 9.
            go.transform.position = new Vector3(0f, 0f, i * 3f);
            // Tile 1 is turned 180°, so the two start tiles, at z = 0 and z = 3, face each other.
            go.transform.rotation = i == 1 ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
            go.layer = LayerMask.NameToLayer("Tile");
            go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 0.1f, 1.5f);
            SceneView(go, 10 + i);
            Tile tile = go.AddComponent<Tile>();
            Set(tile, "m_displayEffect", Child(go, "Display"));
            GameObject teleport = Child(go, "Collider");
            teleport.layer = LayerMask.NameToLayer("Teleport");
            // This collider is on the Teleport layer, the layer that PlayerControl's
            // m_teleportMask selects.
            teleport.AddComponent<BoxCollider>().size = new Vector3(1.5f, 0.2f, 1.5f);
            Tiles.Add(tile);
        }
        GameObject managers = Inactive("Managers");
        SceneView(managers, 3);
        managers.AddComponent<TimeManager>();
        SoundManager sound = managers.AddComponent<SoundManager>();
        sound.m_musicSources = new[] { Child(managers, "Music").AddComponent<AudioSource>(), Child(managers, "SuddenDeathMusic").AddComponent<AudioSource>() };
        sound.m_musicSources[0].clip = sound.m_musicSources[1].clip = Resources.Load<AudioClip>("Music/Battle");
        sound.m_master = Resources.Load<UnityEngine.Audio.AudioMixer>("Mixer");
        sound.m_matchMusic = new[] { sound.m_musicSources[0].clip, sound.m_musicSources[0].clip };
        managers.AddComponent<PauseController>();
        managers.AddComponent<NetworkMain>();
        managers.AddComponent<CountdownHandler>();
        Child(sceneRoot, "TeleportShimmer").AddComponent<TeleportShimmer>();
        GameObject icons = Child(sceneRoot, "Relic_Icons");
        // An icon name is formed by removing "Spell_" and lowercasing: "Spell_MagicMissile" gives
        // "relic_magicmissile".
        foreach (string spell in Enum.GetNames(typeof(Spell)))
        {
            Child(icons, "relic_" + spell.Replace("Spell_", string.Empty).ToLower());
        }
        GameObject hudObject = Inactive("HUD");
        var hud = hudObject.AddComponent<Assets.Scripts.UI.HUD.HUD>();
        var menu = Child(hudObject, "Menu").AddComponent<Assets.Scripts.UI.HUD.HUDMenu>();
        Set(menu, "m_menuParent", Child(menu.gameObject, "MenuParent"));
        Set(menu, "m_optionsParent", Child(menu.gameObject, "Options"));
        Set(menu, "m_rotatingRingsParent", Child(menu.gameObject, "Rings"));
        Set(menu, "m_resumeBtn", Child(menu.gameObject, "Resume").AddComponent<Assets.Scripts.InteractObjects.InteractableButton>());
        Set(hud, "m_menu", menu);
        GameObject notification = Child(hudObject, "Notification");
        Set(hud, "m_notificationParent", notification.transform);
        Set(hud, "m_notificationLocalize", notification.AddComponent<I2.Loc.Localize>());
        Set(hud, "m_notificationParams", notification.AddComponent<I2.Loc.LocalizationParamsManager>());
        Set(hud, "m_endMenuBtnParent", Child(hudObject, "EndButtons"));
        // Activation wakes the roots in this order: SceneControl, then HUD, then Managers, then
        // the tiles.
        sceneRoot.SetActive(true);
        hudObject.SetActive(true);
        managers.SetActive(true);
        tiles.SetActive(true);
    }

    /// <summary>Lets the opponent instantiate its wielder and runs frames (SceneControl's Start spawns the local wielder)
    /// until both wielders have their wands.</summary>
    public void Spawn()
    {
        // The opponent's wielder stands on start tile 1.
        OpponentWielderView = Opponent.Instantiate("Wielder", Tiles[1].transform.position, Quaternion.identity);
        Opponent.SetProperties(new Hashtable { { "TI", Tiles[1].photonView.viewID } });
        // The tile property and the buffered RPC both name tile 1's view id. Because the RPC is
        // buffered, clients that join later also receive it.
        Opponent.Rpc(OpponentWielderView, "PunSetDummyTile", PhotonTargets.OthersBuffered, Tiles[1].photonView.viewID);
        EngineLoop.RunUntil(() => LocalPlayer != null && LocalPlayer.Wand != null && OpponentWielder != null, 600);
    }

    /// <summary>The prefabs the arena loads by name (Resources templates), filled as the project's prefabs hold them.</summary>
    public static void PreparePrefabs()
    {
        GameObject player = Resources.Load<GameObject>("PlayerController");
        // Resources prefabs are shared across tests, so components are added only the first time;
        // later calls would otherwise add duplicate components.
        if (player.GetComponent<PlayerControl>() == null)
        {
            Child(player, "CameraRig");
            GameObject collider = Child(player, "Collider");
            collider.AddComponent<CapsuleCollider>();
            collider.tag = "Player";
            GameObject hurt = Child(player, "HurtSfx");
            var hurtSfx = hurt.AddComponent<Assets.Scripts.Sound.HurtSfxHandler>();
            Set(hurtSfx, "m_audioSources", new[] { hurt.AddComponent<AudioSource>(), hurt.AddComponent<AudioSource>() });
            AudioClip clip = Resources.Load<AudioClip>("Sfx/Hit");
            hurtSfx.m_heartBeatSounds = new[] { clip, clip };
            hurtSfx.m_hitSoundsFemale = new[] { clip };
            hurtSfx.m_hitSoundsMale = new[] { clip };
            PlayerControl control = player.AddComponent<PlayerControl>();
            // The mask has one bit for the Teleport layer; if that layer were 9, the mask would be
            // 512.
            control.m_teleportMask = 1 << LayerMask.NameToLayer("Teleport");
            Set(control, "m_colliderTf", collider.transform);
            var stats = Child(player, "Stats").AddComponent<Assets.Scripts.UI.StatsHandler>();
            stats.m_bars = new[] { Child(stats.gameObject, "HP"), Child(stats.gameObject, "Mana") };
            foreach (GameObject bar in stats.m_bars)
            {
                bar.AddComponent<MeshRenderer>();
            }
            stats.m_player = control;
            stats.m_hpStartColors = new[] { Color.red, Color.red, Color.red };
            Set(control, "m_statsHandler", stats);
            var hand = Child(player, "StatsController").AddComponent<Assets.Scripts.UI.StatsHandlerController>();
            foreach (string bar in new[] { "m_totalMana", "m_manaSpent", "m_manaCost", "m_healthTotal", "m_healthSpent" })
            {
                Set(hand, bar, Child(hand.gameObject, bar).AddComponent<MeshRenderer>());
            }
            hand.gameObject.SetActive(false);       // switched on in a match by PlayerControl.UpdateStatsInput
            Set(control, "m_statsHandlerController", hand);
            player.AddComponent<PlayerMovement>();
            PlayerAim aim = player.AddComponent<PlayerAim>();
            // ~0 sets every bit, so aim rays hit all layers.
            aim.m_aimHitMask = ~0;
            Set(aim, "m_aimReticles", new[] { Resources.Load<Texture>("Reticles/Default") });
            player.AddComponent<TeleportHandler>();
        }
        foreach (string character in Enum.GetNames(typeof(CharacterType)))
        {
            GameObject dummy = Resources.Load<GameObject>("Dummies/" + character);      // shipped with its body, masks and movement
            // Guarded like the player prefab, so each dummy is filled only once.
            if (dummy.GetComponent<Dummy>() == null)
            {
                GameObject body = dummy.transform.Find("Body").gameObject;
                body.AddComponent<CapsuleCollider>();
                body.tag = "Dummy";
                Child(Child(dummy, "Head"), "HeadIK");
                dummy.AddComponent<RootMotion.FinalIK.VRIK>();
                dummy.AddComponent<Dummy>();
            }
        }
        Wielder wielder = Resources.Load<Wielder>("Wielder");
        // Set on every call, outside the guards. Each of these spells has its prefab prepared
        // below.
        wielder.m_currentSpells = new[] { Spell.Spell_MagicMissile, Spell.Spell_ArmorOfTheSun, Spell.Spell_SoilSpikes, Spell.Spell_StoneDemon };
        // Teleport is prepared even though it is not among the wielder's current spells.
        SpellPrefab<Tile_Teleport>(Spell.Spell_Teleport);
        SpellPrefab<Assets.Scripts.Spells.SpellBase_Projectile>(Spell.Spell_MagicMissile);
        GameObject missile = Resources.Load<GameObject>("MagicMissile");
        if (missile.GetComponent<ProjectileMover>() == null)
        {
            missile.AddComponent<ProjectileMover>();
        }
        SpellPrefab<Tile_AreaEffect>(Spell.Spell_SoilSpikes);
        SpellPrefab<SpellBase_Summon>(Spell.Spell_StoneDemon);
        SpellPrefab<Assets.Scripts.Spells.Defense.Spell_ArmorOfTheSun>(Spell.Spell_ArmorOfTheSun);
        GameObject wand = Resources.Load<GameObject>("Wand");
        if (wand.GetComponent<Assets.Scripts.Wand.WandController>() == null)
        {
            wand.AddComponent<Assets.Scripts.Wand.WandController>().m_hitMask = ~0;
            wand.AddComponent<Assets.Scripts.Wand.WandUI>();
            wand.AddComponent<Assets.Scripts.Wand.WandMovement>();
            GameObject radial = Child(wand, "Radial" + WandInput.Stick);
            Child(radial, "spellselection");
            GameObject elements = Child(radial, "Radial_Elements");
            // The radial gets five spell slots.
            for (int i = 0; i < 5; i++)
            {
                GameObject slot = Child(elements, "Slot" + i);
                Child(slot, "Icon");
                Child(slot, "Ring");
                slot.AddComponent<Assets.Scripts.UI.SpellSelection.RadialElement_Spell>().m_radialParent = slot.transform;
            }
        }
        GameObject rig = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/pc_platform").LoadAsset<GameObject>("SteamCameraRig");
        // A rig that already has children was filled on an earlier call and is left alone.
        if (rig != null && rig.transform.childCount == 0)
        {
            GameObject eye = Child(rig, "CenterEyeAnchor");
            // The camera eye sits 1.6 m above the rig.
            eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            eye.AddComponent<Camera>();
            eye.AddComponent<AudioListener>();
            eye.tag = "MainCamera";
            GameObject pivot = Child(eye, "AimPivot");
            Child(pivot, "Aim").AddComponent<MeshRenderer>();
        }
    }

    /// <summary>The prefab of a spell (Resources name as WandController spawns it, e.g. "Spell_MagicMissile") holding just its script.</summary>
    public static T SpellPrefab<T>(Spell spell) where T : Component
    {
        GameObject prefab = Resources.Load<GameObject>(spell.ToString());
        // Every spell script of another type is removed, so the prefab holds only T.
        // DestroyImmediate is used so that the GetComponent below no longer sees them.
        foreach (Assets.Scripts.Spells.SpellBase other in prefab.GetComponents<Assets.Scripts.Spells.SpellBase>())
        {
            if (other.GetType() != typeof(T))
            {
                UnityEngine.Object.DestroyImmediate(other);
            }
        }
        T script = prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
        // m_type is set on every call, so a reused script always carries this spell.
        Set(script, "m_type", spell);
        return script;
    }

    /// <summary>The opponent's client instantiates its wand and a spell in slot 1 on it (as its WandController.SpawnRelics does);
    /// returns the spell's view id. The spell's prefab must be prepared with SpellPrefab first.</summary>
    public int OpponentSpell(Spell spell)
    {
        // The wand's instantiation data carries the wielder's view id. The spell's data below
        // carries the wand's view id and slot 1.
        int wand = Opponent.Instantiate("Wand", Tiles[1].transform.position, Quaternion.identity, new object[] { OpponentWielderView });
        int view = Opponent.Instantiate(spell.ToString(), Vector3.zero, Quaternion.identity, new object[] { wand, 1 });
        EngineLoop.RunFrames(2);
        return view;
    }

    /// <summary>The opponent fires a projectile of that spell from one point to another (its CreateProjectile RPC to all).</summary>
    public void OpponentFires(int spellView, Vector3 from, Vector3 to, int damage)
    {
        // The path has three points: start, midpoint and end. From (0,1,0) to (0,1,6), the
        // midpoint is (0,1,3).
        Vector3[] path = { from, (from + to) * 0.5f, to };
        // AllBufferedViaServer sends the RPC through the server to every client, including the
        // sender, and keeps it buffered for clients that join later.
        Opponent.Rpc(spellView, "CreateProjectile", PhotonTargets.AllBufferedViaServer, path, 0.5f, damage, 0f, -1);
    }

    /// <summary>Runs the match flow (SceneControl waits for both wielders, resets, counts down) until the match has started.</summary>
    public void StartMatch()
    {
        EngineLoop.RunUntil(() => Scene.MatchStarted, 1200);
    }

    /// <summary>The match input listener the local player's input controller calls.</summary>
    public Assets.Scripts.Player.Input.MatchInputListener Input
    {
        get
        {
            // The field is private and read by reflection; if m_inputListener is renamed, f is
            // null and GetValue throws.
            FieldInfo f = typeof(PlayerControl).GetField("m_inputListener", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Assets.Scripts.Player.Input.MatchInputListener)f.GetValue(LocalPlayer);
        }
    }

    /// <summary>Presses, holds and releases the wand's primary button, as the input controller reports it.</summary>
    public void PressPrimary()
    {
        // The three states are sent in the order a real press produces them: down, hold, up.
        Input.OnPrimaryInput(InputState.Down);
        Input.OnPrimaryInput(InputState.Hold);
        Input.OnPrimaryInput(InputState.Up);
    }

    /// <summary>Points the local player's aim at a position.</summary>
    public void AimAt(Vector3 target)
    {
        Transform pivot = LocalPlayer.Aim.AimPivotTransform;
        pivot.rotation = Quaternion.LookRotation(target - pivot.position);
    }

    // ---- small scene-building helpers ----

    static void SceneView(GameObject go, int id)
    {
        go.AddComponent<PhotonView>().viewID = id;
    }
}
