/*
 * Plays whole matches through the game's scripts, with the opponent's RPCs, property writes and
 * leaving sent by hand through PhotonRemoteClient. Each test waits on frames with
 * EngineLoop.RunUntil. It then checks the outcome in room properties, player properties, match
 * counters and the active scene. Scene contents come from builders registered in
 * EngineLoop.SceneContents before the scene of that name loads. The duel tests create and spawn
 * the arena before waiting for MatchStarted. StartSurvival prepares the spell and enemy prefabs
 * first and activates the spawn manager last.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.UI.Basement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The duel's flow in an arena, the local client being the master and the opponent a remote client;
// the Basement's training dummy; survival waves; spectating.
public class MatchFlowTests : WandsTest
{
    /// <summary>
    /// The Photon view ID the opponent's scene RPCs (PunEndMatch, PunMasterEndMatch) are addressed
    /// to; the tests depend on the arena's scene-level receiver holding view 1.
    /// </summary>
    const int SceneControlView = 1;

    [Fact]
    public void DuelResetsCountsDownGoesToSuddenDeathEndsInADrawAndReturnsToLobby()
    {
        TestArena arena = TestArena.Create();
        bool suddenDeath = false;
        EndState? result = null;
        // The handlers are attached before Spawn, so no event raised while the match starts or
        // ends is missed; result stays null until OnMatchEndResult fires.
        arena.Scene.OnSuddenDeath += () => suddenDeath = true;
        arena.Scene.OnMatchEndResult += s => result = s;
        // Read before the match, so the +1 check at the end counts this match alone.
        int played = arena.Game.Player.Data.MatchData.MatchesPlayed;
        arena.Spawn();

        // 600 frames give a 10 s ceiling at 60 frames per second for the reset and countdown.
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.MatchStarted, 600));
        Assert.Contains(arena.Opponent.ReceivedRpcs, r => r.Method == "OnReset");
        // C6 is false while the match runs and is checked as true once it has ended.
        Assert.False((bool)RoomProperty.GetRoomProperty("C6"));

        // 150 s into the match: sudden death, on both clients
        Assert.True(EngineLoop.RunUntil(() => suddenDeath, 200, 1f));
        // The third RunUntil argument makes each frame a 1 s step, going by the 150 s reached
        // within 200 frames; the match time lands at most a step or two past 150.
        Assert.InRange(TimeManager.Instance.CurrentMatchTime, 150f, 152f);
        // PunSuddenDeath reaching the opponent shows that the master broadcast sudden death rather
        // than only raising it locally.
        Assert.Contains(arena.Opponent.ReceivedRpcs, r => r.Method == "PunSuddenDeath");

        // 210 s: time is up, a draw; the opponent's client writes its stats and tells the master
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.GameOver, 100, 1f));
        // The master has asked the opponent for its stats; the opponent's reply is sent by hand on
        // the next line.
        Assert.Contains(arena.Opponent.ReceivedRpcs, r => r.Method == "PunSetWielderStats");
        arena.Opponent.Rpc(SceneControlView, "PunMasterEndMatch", PhotonTargets.MasterClient);
        // The result is awaited only after the reply goes to the master client alone.
        Assert.True(EngineLoop.RunUntil(() => result != null, 60));

        Assert.Equal(EndState.Draw, result);
        Assert.True((bool)RoomProperty.GetRoomProperty("C6"));
        Assert.False((bool)RoomProperty.GetRoomProperty("C5"));
        // L1 holds the match time at the end, within 209 to 212 for a 210 s match run in 1 s
        // steps.
        Assert.InRange((float)RoomProperty.GetRoomProperty("L1"), 209f, 212f);
        Assert.Equal(played + 1, arena.Game.Player.Data.MatchData.MatchesPlayed);
        // By the end, MA is written on the local player's properties and DD on the opponent's.
        Assert.True(PhotonNetwork.player.customProperties.ContainsKey("MA"));
        Assert.True(arena.Opponent.Player.customProperties.ContainsKey("DD"));
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 600));
    }

    [Fact]
    public void OpponentsDeathOnItsClientWinsTheMatchForTheLocalWielder()
    {
        TestArena arena = TestArena.Create();
        EndState? result = null;
        arena.Scene.OnMatchEndResult += s => result = s;
        arena.Spawn();
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.MatchStarted, 600));
        // The counter and view ID are read once the match has started, so the +1 check below
        // counts this win alone.
        int won = arena.Game.Player.Data.MatchData.MatchesWon;
        int localView = arena.LocalWielder.ViewID;

        // the opponent dies on its own client, which names the local wielder the winner to the master,
        // then writes its stats (no HP left) when the master asks for them
        arena.Opponent.Rpc(SceneControlView, "PunEndMatch", PhotonTargets.MasterClient, localView);
        // Waiting for the stats request makes sure the master has handled PunEndMatch before the
        // opponent's properties change.
        Assert.True(EngineLoop.RunUntil(() => arena.Opponent.ReceivedRpcs.Any(r => r.Method == "PunSetWielderStats"), 60));
        // HP 0 and MA 40 are in place before PunMasterEndMatch tells the master to end the match.
        arena.Opponent.SetProperties(new ExitGames.Client.Photon.Hashtable { { "HP", 0 }, { "MA", 40 } });
        arena.Opponent.Rpc(SceneControlView, "PunMasterEndMatch", PhotonTargets.MasterClient);
        Assert.True(EngineLoop.RunUntil(() => result != null, 60));
        Assert.Equal(EndState.Won, result);
        Assert.Equal(won + 1, arena.Game.Player.Data.MatchData.MatchesWon);
        // The local player's SC goes to 1 for the one win.
        Assert.Equal(1, (int)PlayerProperty.GetPlayerProperty("SC", PhotonNetwork.player));
    }

    [Fact]
    public void OpponentLeavingDuringTheMatchMakesTheLocalWielderTheWinnerAndReturnsToLobby()
    {
        TestArena arena = TestArena.Create();
        EndState? result = null;
        arena.Scene.OnMatchEndResult += s => result = s;
        arena.Spawn();
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.MatchStarted, 600));

        // Leaving mid-match instead of dying sends no RPC from the opponent, so the master settles
        // the match alone; 120 frames bound the wait.
        arena.Opponent.Leave();
        Assert.True(EngineLoop.RunUntil(() => result != null, 120));
        Assert.Equal(EndState.Won, result);
        // G1 holds the winner's view ID, here the local wielder's.
        Assert.Equal(arena.LocalWielder.ViewID, (int)RoomProperty.GetRoomProperty("G1"));
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 600));
    }

    [Fact]
    public void BasementEnteredFromTheWorkshopHasATrainingDummyThatBreaksCountsTheAchievementAndComesBack()
    {
        // on Rift, where the platform keeps achievements
        Resources.Load<Assets.Scripts.Settings.WandsBuildSettings>("WandsBuildSettings").Platform = PlatformType.Rift;
        // Set before Boot, so the platform's startup already sees the entitlement.
        Oculus.Platform.Entitlements.StandInEntitled = true;
        // Filled in by the Workshop builder when Boot loads the Workshop; Interact below needs it.
        InteractableGameObject entrance = null;
        // Builders are keyed by scene name; this one adds to what Program.BuildWorkshop makes.
        EngineLoop.SceneContents["Workshop"] = () =>
        {
            Program.BuildWorkshop();
            GameObject fade = Program.Inactive("FadeHandler");
            fade.AddComponent<FadeHandler>();
            Program.Child(fade, "FadeSphere").AddComponent<MeshRenderer>();
            // the wand bench, whose spell selection the entrance closes, and the projector it clears
            GameObject select = Program.Inactive("SpellSelect");
            Program.Child(select, "Relics");
            select.AddComponent<SpellSelectUI>();
            GameObject wand = Program.Inactive("WorkshopWand");
            WorkshopWand workshopWand = wand.AddComponent<WorkshopWand>();
            Program.Set(workshopWand, "m_meshMaterials", new List<RendererMaterialPair>());
            workshopWand.m_iconActiveMaterials = workshopWand.m_iconInActiveMaterials = new Material[0];
            GameObject handle = Program.Child(wand, "classic");
            Program.Set(handle.AddComponent<InteractableGameObject>(), "m_meshMaterials", new List<RendererMaterialPair>());
            Program.Set(handle.AddComponent<WandHandle>(), "m_workshopWand", workshopWand);
            workshopWand.m_wandHandle = handle.AddComponent<MeshRenderer>();
            GameObject projector = Program.Inactive("Projector");
            var screen = projector.AddComponent<Assets.Scripts.UI.Workshop.UI_ProjectorScreen>();
            screen.m_infoObj = Program.Child(projector, "Info");
            screen.m_spellInfoObj = Program.Child(projector, "SpellInfo");
            Program.Set(screen, "m_buyBtn", Program.Child(projector, "Buy"));
            // One screen slot, left null.
            Program.Set(screen, "m_screens", new Texture[1]);
            GameObject door = Program.Inactive("TutorialEntrance");
            door.AddComponent<BoxCollider>();
            entrance = door.AddComponent<InteractableGameObject>();
            Program.Set(entrance, "m_meshMaterials", new List<RendererMaterialPair>());
            door.AddComponent<TutorialEntrance>();
            // All five are activated together only after every field is set, so no component
            // starts with a reference still missing.
            foreach (GameObject go in new[] { fade, select, wand, projector, door })
            {
                go.SetActive(true);
            }
        };
        // Captured by the Basement builder when that scene loads, and read only after the scene
        // switch below.
        CanvasGroup bar = null;
        Image hp = null;
        TrainingDummy dummy = null;
        EngineLoop.SceneContents["Basement"] = () =>
        {
            GameObject ui = Program.Inactive("UI_Basement");
            bar = Program.Child(ui, "Bar").AddComponent<CanvasGroup>();
            hp = Program.Child(ui, "HP").AddComponent<Image>();
            // The UI gets one bar and one HP image, the same ones the assertions watch.
            Program.Set(ui.AddComponent<UI_Basement>(), "m_bars", new[] { bar });
            Program.Set(ui.GetComponent<UI_Basement>(), "m_hp", new[] { hp });
            GameObject dummyObject = Program.Inactive("TrainingDummy");
            dummy = dummyObject.AddComponent<TrainingDummy>();
            Program.Set(dummy, "m_collider", dummyObject.AddComponent<CapsuleCollider>());
            Program.Set(dummy, "m_soundHandler", Program.Child(dummyObject, "Sfx").AddComponent<SoundHandler>());
            ui.SetActive(true);
            dummyObject.SetActive(true);
        };
        // Boot comes after both builders are registered, since it loads the Workshop at once.
        TestGame.Boot();

        // the player steps through the Workshop's tutorial entrance: a private room, then the Basement
        entrance.Interact();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Basement", 600));
        Assert.True(PhotonNetwork.inRoom);
        // C3 holds the match type as an int, here InviteOnly.
        Assert.Equal((int)MatchType.InviteOnly, (int)RoomProperty.GetRoomProperty("C3"));
        // Two frames let the Basement's objects start before any damage is dealt.
        EngineLoop.RunFrames(2);

        // spells hit it as a projectile's DealDamage does in the Basement
        Assert.True(dummy.TakeDamage(40f));
        // From 100 HP, 40 damage leaves 60, a fill of 0.6 compared to three decimals.
        Assert.Equal(0.6f, hp.fillAmount, 3);
        // 70 more would reach -10: the fill stops at 0, the bar fades out, the collider turns off,
        // and TakeDamage returns false while broken.
        Assert.True(dummy.TakeDamage(70f));
        Assert.Equal(0f, hp.fillAmount);
        Assert.Equal(0f, bar.alpha);
        Assert.False(dummy.GetComponent<CapsuleCollider>().enabled);
        Assert.False(dummy.TakeDamage(10f));
        Oculus.Platform.Models.AchievementProgressList progress = null;
        // Progress comes back through OnComplete a few frames later; TrainingForDummies counts 1
        // for the one break.
        Oculus.Platform.Achievements.GetAllProgress().OnComplete(m => progress = m.Data);
        EngineLoop.RunFrames(3);
        Assert.Equal(1UL, progress.Single(p => p.Name == "TrainingForDummies").Count);

        // it rises again after 5 s with full health
        EngineLoop.RunFrames(5 * 60 + 5);
        // The 305 frames give a 5 frame margin past 5 s; after the reset, damage is taken again.
        Assert.Equal(1f, bar.alpha);
        Assert.Equal(1f, hp.fillAmount);
        Assert.Equal(100f, dummy.CurrentHP);
        Assert.True(dummy.TakeDamage(10f));
    }

    [Fact]
    public void SurvivalSpawnsEnemiesAtFreeSpawnPointsAndMagicMissilesKillThem()
    {
        // With three points, the spawns at 0 s and 2 s leave one point free at 3 s.
        TestArena arena = StartSurvival(3);

        // an enemy at once, then one every 2 s, each at a spawn point nobody holds
        EngineLoop.RunFrames(3 * 60);
        Lobby.Enemy[] enemies = Object.FindObjectsOfType<Lobby.Enemy>();
        // 180 frames cover the spawns at 0 s and 2 s but not the one at 4 s.
        Assert.Equal(2, enemies.Length);
        Lobby.SurvivalSpawnPoint[] held = Object.FindObjectsOfType<Lobby.SurvivalSpawnPoint>().Where(p => p.m_occupied).ToArray();
        Assert.Equal(2, held.Length);
        // Positions are compared with Vector3 ==, which accepts a squared difference under 1e-10,
        // so each enemy stands on the point that holds it.
        Assert.All(enemies, e => Assert.Contains(held, p => p.m_enemy == e && p.transform.position == e.transform.position));

        // magic missiles (30 damage) cast at an enemy: the second kills it (50 health) and frees its spawn point
        Lobby.Enemy target = enemies[0];
        // The point holding the target, kept to check that it is freed.
        Lobby.SurvivalSpawnPoint targetPoint = held.Single(p => p.m_enemy == target);
        // 30 + 30 = 60 passes the 50 health on the second hit; the first RunUntil is expected to
        // time out after 120 frames, so its result is not asserted.
        for (int shot = 0; shot < 2; shot++)
        {
            Assert.True(target != null);
            arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
            arena.AimAt(target.transform.position);
            arena.PressPrimary();
            EngineLoop.RunUntil(() => target == null, 120);
        }
        Assert.True(target == null);
        // Killing the enemy releases its spawn point.
        Assert.False(targetPoint.m_occupied);
    }

    [Fact]
    public void SpectatorListsRoomsJoinsADuelWithoutAWielderFollowsTheWieldersAndSwitchesCameras()
    {
        // The Spectator platform makes this client watch rather than play, as the WI check below
        // shows.
        Resources.Load<Assets.Scripts.Settings.WandsBuildSettings>("WandsBuildSettings").Platform = PlatformType.Spectator;
        // a duel between two other clients, listed in the lobby the game's rooms use
        var props = new ExitGames.Client.Photon.Hashtable { { "C3", 1 }, { "C4", 2 }, { "C6", false }, { "C8", TestArena.ArenaName },
            { "P1", "ann/bob" }, { "P2", "3-Elm/5-Oak" }, { "P5", "3/5" }, { "L2", 0.0 } };
        // Every key is listed for the lobby, so the room list entry carries all of them to the
        // menu.
        var options = new RoomOptions { IsVisible = true, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "C3", "C4", "C6", "C8", "P1", "P2", "P5", "L2" } };
        // ann makes the room in the SQL lobby named lobby and bob joins; both are remote clients,
        // so the local client is in no room yet.
        PhotonRemoteClient ann = PhotonRemoteClient.CreateRoom("duel", options, new TypedLobby("lobby", LobbyType.SqlLobby), "ann", TestArena.WielderProperties());
        PhotonRemoteClient bob = PhotonRemoteClient.Join("duel", "bob", TestArena.WielderProperties());
        int annView = ann.Instantiate("Wielder", Vector3.zero, Quaternion.identity);
        int bobView = bob.Instantiate("Wielder", new Vector3(0f, 0f, 3f), Quaternion.identity);
        // Each wand gets its owner's Wielder view ID as instantiation data.
        ann.Instantiate("Wand", Vector3.zero, Quaternion.identity, new object[] { annView });
        bob.Instantiate("Wand", new Vector3(0f, 0f, 3f), Quaternion.identity, new object[] { bobView });
        // the arena as its scene holds it, and the spectator's prefab with its two cameras
        TestArena.PreparePrefabs();
        var arena = new TestArena();
        // Runs when the spectator's join loads the arena: an AssetHandler plus what
        // BuildSceneObjects(4) makes.
        EngineLoop.SceneContents[TestArena.ArenaName] = () =>
        {
            Program.Inactive("AssetHandler").AddComponent<Assets.Scripts.Platform.AssetHandler>().gameObject.SetActive(true);
            arena.BuildSceneObjects(4);
        };
        GameObject spectatorPrefab = Resources.Load<GameObject>("Spectators/Spectator");
        // Cam1 is added before Cam2, so GetComponentsInChildren lists Cam2 at index 1 below.
        Program.Child(spectatorPrefab, "Cam1").AddComponent<Camera>();
        Program.Child(spectatorPrefab, "Cam2").AddComponent<Camera>();

        // the Spectator build's first scene as the host builds it, with what the menu shows of a duel and in the arena
        SpectatorMenuUI ui = Program.BuildSpectatorMenu();
        GameObject menu = ui.gameObject;
        ui.m_menuMaster = Program.Child(menu, "Menu").AddComponent<CanvasGroup>();
        ui.m_gameMaster = Program.Child(menu, "Game").AddComponent<CanvasGroup>();
        ui.m_fadePanels = new[] { Program.Child(menu, "Fade0").AddComponent<CanvasGroup>(), Program.Child(menu, "Fade1").AddComponent<CanvasGroup>() };
        ui.m_levelName = Program.Child(menu, "LevelName").AddComponent<Text>();
        // Eight-slot arrays with null entries, so lookups by level or character index stay in
        // range.
        ui.m_levels = new Texture[8];
        ui.m_outfitPortraits = new Texture[8];
        ui.m_musicButton = Program.Child(menu, "Music").AddComponent<Button>();
        ui.m_musicButton.gameObject.AddComponent<Image>();
        ui.m_optionsToggleIcons = new Sprite[2];
        // Two panels each, one per duel player.
        ui.m_playerMenuInfo = new SpectatorPlayerInfo[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject info = Program.Child(menu, "Player" + i);
            ui.m_playerMenuInfo[i] = info.AddComponent<SpectatorPlayerInfo>();
            ui.m_playerMenuInfo[i].m_characterImg = info.AddComponent<RawImage>();
            ui.m_playerMenuInfo[i].m_name = Program.Child(info, "Name").AddComponent<Text>();
            ui.m_playerMenuInfo[i].m_loadout = Program.Child(info, "Loadout").AddComponent<Text>();
        }
        ui.m_playerInfo = new SpectatorPlayerInfo[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject info = Program.Child(menu, "InGame" + i);
            ui.m_playerInfo[i] = info.AddComponent<SpectatorPlayerInfo>();
            // The in-game panels get character indexes 1 and 2.
            ui.m_playerInfo[i].m_characterIndex = i + 1;
            ui.m_playerInfo[i].m_characterImg = info.AddComponent<RawImage>();
            ui.m_playerInfo[i].m_name = Program.Child(info, "Name").AddComponent<Text>();
            ui.m_playerInfo[i].m_loadout = Program.Child(info, "Loadout").AddComponent<Text>();
        }
        var splitButton = Program.Child(ui.m_gameMaster.gameObject, "SplitScreen").AddComponent<SpectatorHUDBtn>();
        splitButton.gameObject.AddComponent<RawImage>();
        splitButton.m_btnControlType = CameraModes.SplitScreen;
        var roomButton = menu.GetComponentInChildren<BtnRoomInfo>(true);
        GameObject button = roomButton.gameObject;

        // the menu connects, joins the lobby and lists the duel on a room button
        Assert.True(EngineLoop.RunUntil(() => button.activeSelf && roomButton.m_roomInfo != null, 600));
        // The names come from P1, ann/bob, shown capitalised, each with its number from the room's
        // entries (3 and 5).
        Assert.Equal("Ann (3) vs. Bob (5)", roomButton.m_info[0].text);
        // C8's arena name shows as the level's display title.
        Assert.Equal("The Celestial Halls", roomButton.m_info[1].text);

        // choosing it shows the players, and joining takes the spectator into the duel's arena, not as a wielder
        roomButton.OnPointerClick(null);
        // The player panel keeps the name as stored, bob, unlike the capitalised button text.
        Assert.Equal("bob", ui.m_playerMenuInfo[1].m_name.text);
        ui.JoinMatch();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == TestArena.ArenaName, 600));
        Assert.Equal("duel", PhotonNetwork.room.name);
        // WI false: the client joined as a watcher, not as a wielder.
        Assert.False((bool)PlayerProperty.GetPlayerProperty("WI", PhotonNetwork.player));

        // in the arena the spectator spawns once both wielders are there and looks through the first one's eyes
        Assert.True(EngineLoop.RunUntil(() => PlayerManager.Instance.LocalSpectator != null && PlayerManager.Instance.WielderCount == 2, 600));
        Spectator spectator = PlayerManager.Instance.LocalSpectator;
        // Five frames for the spectator to take its starting camera.
        EngineLoop.RunFrames(5);
        Assert.Equal(CameraModes.FirstPerson, spectator.m_cameraMode);
        Assert.Equal("ann", ui.m_playerInfo[0].m_name.text);
        Wielder followed = PlayerManager.Instance.AllWielders[0];
        // Assert.Equal uses Vector3.Equals, an exact comparison without the tolerance of ==, so
        // the camera must sit exactly 1.7 above the dummy.
        Assert.Equal(followed.Dummy.transform.position + Vector3.up * 1.7f, spectator.Cam01.transform.position);

        // the split-screen button of the spectator HUD: each camera follows one wielder
        splitButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        // Two frames for the second camera to switch on.
        EngineLoop.RunFrames(2);
        Camera second = spectator.GetComponentsInChildren<Camera>(true)[1];
        Assert.True(second.gameObject.activeSelf);
        // In split screen, each camera takes half the screen width.
        Assert.Equal(0.5f, spectator.Cam01.rect.width);
        Assert.Equal(PlayerManager.Instance.AllWielders[1].Dummy.transform.position + Vector3.up * 1.7f, second.transform.position);
    }

    [Fact]
    public void SurvivalKeepsSpawningWhenAllSpawnPointsWereHeldAndOneIsFreed()
    {
        // With two points, the spawns at 0 s and 2 s fill both, and the spawn at 4 s finds none
        // free.
        TestArena arena = StartSurvival(2);

        // both spawn points are held after 2 s; the third spawn at 4 s finds none free
        EngineLoop.RunFrames(5 * 60);
        Lobby.Enemy target = Object.FindObjectsOfType<Lobby.Enemy>().First();
        // target != null ends the loop early if one shot already killed.
        for (int shot = 0; shot < 2 && target != null; shot++)
        {
            arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
            arena.AimAt(target.transform.position);
            arena.PressPrimary();
            EngineLoop.RunUntil(() => target == null, 120);
        }
        // One enemy remains, so the wait below for two enemies passes only if spawning goes on
        // after a spawn found both points held.
        Assert.True(target == null);

        // the freed point gets a new enemy at a later spawn
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<Lobby.Enemy>().Length == 2, 5 * 60));
    }

    // Survival with magic missiles (30 damage), enemies of 50 health that don't shoot, and a spawn every 2 s.
    private static TestArena StartSurvival(int spawnPoints)
    {
        // The missile prefab is changed in place before the arena is made, so every cast in the
        // test flies straight and deals 30 damage.
        SpellBase_Projectile missile = TestArena.SpellPrefab<SpellBase_Projectile>(Spell.Spell_MagicMissile);
        missile.m_projectileBehaviour = ProjectileBehaviour.Straight;
        missile.m_spellDmg = 30;
        // survival is played alone: the local wielder only
        TestArena arena = TestArena.Create();
        arena.Spawn();
        // The opponent leaves before StartMatch, so the match starts with the local wielder alone.
        arena.Opponent.Leave();
        arena.StartMatch();
        var data = ScriptableObject.CreateInstance<Lobby.EnemyData>();
        data.m_movementType = Lobby.MovementType.Stationary;
        data.m_health = 50;
        data.m_fireRate = 1000f;
        GameObject prefab = Resources.Load<GameObject>("Enemies/SurvivalEnemy");
        // The prefab is edited in place, so each spawned copy carries the tagged collider and the
        // enemy data.
        prefab.AddComponent<SphereCollider>().tag = "Destructable";
        Program.Set(prefab.AddComponent<Lobby.Enemy>(), "m_enemyData", data);
        // Kept inactive until its fields are set, so SurvivalManager starts with its spawn points,
        // prefab and rate in place.
        GameObject manager = Program.Inactive("Survival");
        GameObject points = Program.Child(manager, "SpawnPoints");
        for (int i = 0; i < spawnPoints; i++)
        {
            // Points at x = 0, 4, 8, each 2 up and 20 along z.
            Program.Child(points, "Point" + i).AddComponent<Lobby.SurvivalSpawnPoint>().transform.position = new Vector3(i * 4f, 2f, 20f);
        }
        var survival = manager.AddComponent<Lobby.SurvivalManager>();
        Program.Set(survival, "m_spawnPointsRoot", points.transform);
        Program.Set(survival, "m_enemyPrefab", prefab.GetComponent<Lobby.Enemy>());
        // One spawn every 2 s, the timing both survival tests count frames by.
        Program.Set(survival, "m_spawnRate", 2f);
        manager.SetActive(true);
        return arena;
    }
}
