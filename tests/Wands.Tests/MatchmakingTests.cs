/*
 * Drives the Workshop mirror and the Lobby through a frame-stepped engine loop, with each test run
 * as a sequence of player actions and polled conditions. A test registers scene builders in
 * EngineLoop.SceneContents, boots into the Workshop, turns the mirror handle and presses buttons
 * by name. It then waits with EngineLoop.RunUntil for a scene change, a menu or a room property.
 * Other players are PhotonRemoteClient instances that create or join rooms, set properties, spawn
 * wielders and send RPCs to the lobby's view. The fields are filled by BuildWorkshop and
 * BuildLobby only when those scenes load, so OpenMirror, Press and the lobby assertions work only
 * after EnterWorkshop or EnterLobbyWithOpponent.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.Vanity;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils.Tweeners;
using ExitGames.Client.Photon;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Matchmaking from the Workshop mirror and the Lobby, on the Photon stand-in with other clients in this process.
public class MatchmakingTests : WandsTest
{
    /// <summary>
    /// Every room HostRoom creates is placed in this one SQL-typed lobby. Photon's SQL lobbies
    /// filter only on custom properties named C0 to C9, and the room keys used here follow that
    /// naming.
    /// </summary>
    static readonly TypedLobby SqlLobby = new TypedLobby("lobby", LobbyType.SqlLobby);

    /// <summary>
    /// Assigned in BuildWorkshop when the Workshop scene is built, and null before that. Press and
    /// OpenMirror search its children for buttons.
    /// </summary>
    UI_Mirus m_mirus;
    /// <summary>
    /// The handle's InteractableGameObject; OpenMirror calls Interact on it to spin the mirror.
    /// </summary>
    InteractableGameObject m_mirrorHandle;
    /// <summary>
    /// The Localize on the mirror's Info child. The failure tests read its Term to learn which
    /// message the mirror is showing.
    /// </summary>
    Localize m_mirrorMessage;

    // ---- matchmaking and the Lobby ----

    [Fact]
    public void QuickRankedDuelJoinsTheOpenCompetitiveRoomWithTheClosestRating()
    {
        EnterWorkshop();
        // The local player's rating, read from the "EL" player property; each hosted room below is
        // placed relative to it.
        int rating = (int)PlayerProperty.GetPlayerProperty("EL");
        // Five rooms are hosted, and only "far" and "close" are open competitive rooms. "over" has
        // gameOver set, and the other two have a different match type. With rating R, "far" is
        // R+300 and "close" is R+40, so the closest open one is "close".
        HostRoom("far", MatchType.Competitive, rating + 300);
        HostRoom("close", MatchType.Competitive, rating + 40);
        HostRoom("over", MatchType.Competitive, rating, gameOver: true);
        HostRoom("exhibition", MatchType.Exhibition, rating);
        HostRoom("casual", MatchType.Public, rating);

        OpenMirror();
        Press("StartDuel");

        // The result of RunUntil is asserted, so a condition that never holds fails the test
        // instead of hanging it.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 1200));
        Assert.Equal("close", PhotonNetwork.room.name);
        // Two players: the remote host of "close" and the local player who joined it.
        Assert.Equal(2, PhotonNetwork.room.playerCount);
    }

    [Fact]
    public void QuickRankedDuelWithoutAnOpenRoomCreatesACompetitiveRoomThatALowLevelDuelTurnsIntoAnExhibition()
    {
        EnterWorkshop();
        // Registering BuildLobby lets the Lobby scene get its managers, tiles and UI when this
        // test's own room loads it.
        TestArena.PreparePrefabs();
        EngineLoop.SceneContents["Lobby"] = BuildLobby;
        int rating = (int)PlayerProperty.GetPlayerProperty("EL");

        OpenMirror();
        Press("StartDuel");

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 1200));
        Room room = PhotonNetwork.room;
        // No room matched, so the local player created one and is its master.
        Assert.True(PhotonNetwork.isMasterClient);
        // The room stores the match type as an int under "C3" and the creator's rating under "C0".
        Assert.Equal((int)MatchType.Competitive, room.customProperties["C3"]);
        Assert.Equal(rating, room.customProperties["C0"]);
        // "C8" holds an Arena name as a string; it must parse back to an Arena that the platform
        // reports as playable.
        Assert.Contains((Arena)System.Enum.Parse(typeof(Arena), (string)room.customProperties["C8"]), GameControl.Instance.Platform.GetPlayableLevels());
        // "C8" must be listed in the lobby so that other clients searching can see the arena
        // without joining.
        Assert.Contains("C8", room.propertiesListedInLobby);
        Assert.Equal(true, PhotonNetwork.player.customProperties["WI"]);

        // The opponent is level 12, the player a new level 1 wizard: the master makes it an unrated exhibition.
        PhotonRemoteClient.Join(null, "Opponent", new Hashtable { { "WI", true }, { "EL", rating }, { "PL", 12 } });
        // The same Room object taken before the join is polled, so the test sees the master's
        // update to "C3" in place.
        Assert.True(EngineLoop.RunUntil(() => (int)room.customProperties["C3"] == (int)MatchType.Exhibition, 60));
    }

    [Theory]
    [InlineData(PlatformType.Steam, MatchType.Public)]
    [InlineData(PlatformType.Rift, MatchType.InviteOnly)]
    public void HostingARoomForAFriendCreatesItOnTheChosenArena(PlatformType platform, MatchType expected)
    {
        // The platform is chosen at boot; the Steam case expects a Public room and the Rift case
        // an InviteOnly one.
        EnterWorkshop(platform: platform);
        OpenMirror();
        Press("DuelFriend");
        Press("Host");
        if (platform == PlatformType.Rift)
        {
            Press("InviteOnly");        // only the Rift mirror asks who may join; elsewhere the room is public
        }
        // Choosing the arena is the final press; it creates the room and leads to the Lobby.
        Press("TempleOfOphidian");

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 1200));
        Assert.Equal((int)expected, PhotonNetwork.room.customProperties["C3"]);
        Assert.Equal("TempleOfOphidian", PhotonNetwork.room.customProperties["C8"]);
        Assert.True(PhotonNetwork.isMasterClient);
    }

    [Fact]
    public void JoiningAFriendPicksTheRoomFromTheOpenRoomsList()
    {
        EnterWorkshop();
        // Three rooms differ in match type: Public, Exploration and InviteOnly. Only the public
        // one is expected in the list.
        HostRoom("friend-room", MatchType.Public, 1500, "OrtusStation", "Friend");
        HostRoom("hidden", MatchType.Exploration, 1500, "AspisPrison", "Explorer");
        HostRoom("invite-only", MatchType.InviteOnly, 1500, "AspisPrison", "Inviter");

        OpenMirror();
        Press("DuelFriend");
        Press("Join");
        // The match list fills after a delay, so the test polls until the mirror has switched to
        // the MatchSelect menu.
        Assert.True(EngineLoop.RunUntil(() => m_mirus.m_currentMenuType == MirusMenuType.MatchSelect, 600));
        // The Friends keys are host names ("Friend"), not room names ("friend-room"). The
        // Exploration and InviteOnly hosts must be absent.
        Assert.Equal(new[] { "Friend" }, m_mirus.Friends.Keys.ToArray());
        // The tooltip is built from the arena, the region HostRoom passes (us) and "Casual", which
        // the mirror shows for MatchType.Public.
        Assert.Equal("OrtusStation / us (Casual)", m_mirus.transform.Find("MatchSelect/Match0/Tooltip").GetComponent<TMPro.TextMeshPro>().text);
        // Match0 is the first of the three match slots BuildWorkshop creates under MatchSelect.
        Press("Match0");

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 1200));
        Assert.Equal("friend-room", PhotonNetwork.room.name);
        // A joining player never becomes master while the host stays in the room.
        Assert.False(PhotonNetwork.isMasterClient);
    }

    [Fact]
    public void ExploringAnArenaAloneCreatesAHiddenRoomAndLoadsTheArena()
    {
        EnterWorkshop();
        OpenMirror();
        Press("DuelFriend");
        Press("Explore");
        Press("DeadMastersVale");

        // Exploring skips the Lobby and loads the chosen arena scene directly.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "DeadMastersVale", 1200));
        Assert.Equal((int)MatchType.Exploration, PhotonNetwork.room.customProperties["C3"]);
        // The hidden room holds only the local player; no remote client is added.
        Assert.Equal(1, PhotonNetwork.room.playerCount);
    }

    [Fact]
    public void LobbyReadyUpWarmUpAndCountdownStartTheMatchInTheArenaOfTheRoom()
    {
        PhotonRemoteClient opponent = EnterLobbyWithOpponent();
        // Warm-up starts once both wielders are present, and the ready button is shown during it.
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsWarmupActive, 600));
        Assert.True(m_readyButton.activeSelf);

        // The countdown needs both readies: the local one through ToggleReady and the opponent's
        // PunPingReady RPC, sent with the arguments true and false.
        LobbyManager.Instance.ToggleReady();
        opponent.Rpc(LobbyView, "PunPingReady", PhotonTargets.Others, true, false);
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsCountdownActive, 60));
        Assert.False(m_readyButton.activeSelf);
        // Once the countdown runs, the room carries a float under "L4". The guest test below
        // starts a countdown by setting "L4" to network time plus 3.
        Assert.IsType<float>(PhotonNetwork.room.customProperties["L4"]);

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "TempleOfOphidian", 1200));
        // The opponent receives the local player's ready ping and then the RPC that loads the
        // arena stored in the room.
        Assert.Contains(opponent.ReceivedRpcs, r => r.Method == "PunPingReady" && (bool)r.Args[0]);
        Assert.Contains(opponent.ReceivedRpcs, r => r.Method == "PunLoadRematchLevel" && (string)r.Args[0] == "TempleOfOphidian");
    }

    [Fact]
    public void LobbyRematchAfterAMatchResetsTheRoomForTheNextMatch()
    {
        PhotonRemoteClient opponent = EnterLobbyWithOpponent(afterMatch: true);
        // EnterLobbyWithOpponent(afterMatch: true) marks the room as finished, so the Lobby opens
        // in its post-match state.
        Assert.False(LobbyManager.Instance.IsPreMatchActive);

        // A rematch needs both sides: the local request and the opponent's PunPingRematch.
        m_lobby.RequestRematch();
        opponent.Rpc(LobbyView, "PunPingRematch", PhotonTargets.Others, false);
        Assert.True(EngineLoop.RunUntil(() => LobbyManager.Instance.IsPreMatchActive, 600));

        // The rematch clears "C5" and picks an arena other than the one just played.
        Assert.Equal(false, PhotonNetwork.room.customProperties["C5"]);
        Assert.NotEqual("TempleOfOphidian", PhotonNetwork.room.customProperties["C8"]);
        Assert.Contains(opponent.ReceivedRpcs, r => r.Method == "ShowLobbyScenery");
        Assert.Contains(opponent.ReceivedRpcs, r => r.Method == "PunPingRematch");
    }

    [Fact]
    public void AnOpponentLeavingDuringTheCountdownCancelsIt()
    {
        PhotonRemoteClient opponent = EnterLobbyWithOpponent();
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsWarmupActive, 600));
        LobbyManager.Instance.ToggleReady();
        opponent.Rpc(LobbyView, "PunPingReady", PhotonTargets.Others, true, false);
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsCountdownActive, 60));

        // The opponent leaves after both have readied and the countdown has begun.
        opponent.Leave();
        Assert.True(EngineLoop.RunUntil(() => !CountdownHandler.Instance.IsCountdownActive, 60));
        // The extra 600 frames let any pending scene load show itself. The player must still be
        // alone in the Lobby afterwards.
        EngineLoop.RunFrames(600);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        Assert.Equal(1, PlayerManager.Instance.PlayerCount);
    }

    [Fact]
    public void AnOpponentWhoRangTheBellAndLeftDoesNotReadyTheNextOne()
    {
        PhotonRemoteClient opponent = EnterLobbyWithOpponent();
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsWarmupActive, 600));
        // Two frames after the ready ping, the opponent leaves; that ping must not carry over to
        // the next opponent.
        opponent.Rpc(LobbyView, "PunPingReady", PhotonTargets.Others, true, false);
        EngineLoop.RunFrames(2);
        opponent.Leave();
        Assert.True(EngineLoop.RunUntil(() => PlayerManager.Instance.WielderCount == 1, 300));

        // a new opponent comes in; the player rings the bell, the newcomer hasn't yet
        var next = PhotonRemoteClient.Join(null, "Next", new Hashtable { { "WI", true }, { "C0", (int)CharacterType.Inquisitor }, { "EL", 1500 }, { "PL", 12 }, { "SC", 0 } });
        next.Instantiate("LobbyWielder", Vector3.forward * 3f, Quaternion.identity);
        Assert.True(EngineLoop.RunUntil(() => PlayerManager.Instance.WielderCount == 2, 300));
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsWarmupActive, 600));
        // Only the local player has rung for the new opponent. Sixty frames later no countdown may
        // have started.
        LobbyManager.Instance.ToggleReady();
        EngineLoop.RunFrames(60);
        Assert.False(CountdownHandler.Instance.IsCountdownActive);

        // The countdown begins only after the newcomer's own ready ping.
        next.Rpc(LobbyView, "PunPingReady", PhotonTargets.Others, true, false);
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsCountdownActive, 60));
    }

    [Fact]
    public void AGuestInTheLobbyCountsDownWithTheHostAndFollowsItIntoTheArena()
    {
        EnterWorkshop();
        TestArena.PreparePrefabs();
        EngineLoop.SceneContents["Lobby"] = BuildLobby;
        PhotonRemoteClient host = HostRoom("friend-room", MatchType.Public, 1500, "OrtusStation", "Friend");
        // The host's player properties are set before the local player joins, as
        // EnterLobbyWithOpponent gives its opponent.
        host.SetProperties(new Hashtable { { "C0", (int)CharacterType.Inquisitor }, { "PL", 12 }, { "SC", 0 } });
        OpenMirror();
        Press("DuelFriend");
        Press("Join");
        Assert.True(EngineLoop.RunUntil(() => m_mirus.m_currentMenuType == MirusMenuType.MatchSelect, 600));
        Press("Match0");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 1200));
        // The host sets "C4" to 2 before spawning its wielder.
        host.SetRoomProperties(new Hashtable { { "C4", 2 } });
        host.Instantiate("LobbyWielder", Vector3.zero, Quaternion.identity);
        // Both wielders and the local player's own must exist before the ready button is checked.
        Assert.True(EngineLoop.RunUntil(() => PlayerManager.Instance.WielderCount == 2 && PlayerManager.Instance.LocalPlayer != null, 300));
        Assert.True(m_readyButton.activeSelf);

        // The guest sends no ready of its own. The host starts the countdown by writing "L4" three
        // seconds ahead of the current network time, and the guest picks it up from the room.
        host.SetRoomProperties(new Hashtable { { "L4", (float)PhotonNetwork.time + 3f } });
        Assert.True(EngineLoop.RunUntil(() => CountdownHandler.Instance.IsCountdownActive, 60));
        Assert.False(m_readyButton.activeSelf);
        // The guest leaves the Lobby only when the host's load RPC arrives. AllViaServer sends it
        // to the host as well.
        host.Rpc(LobbyView, "PunLoadRematchLevel", PhotonTargets.AllViaServer, "OrtusStation");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "OrtusStation", 1200));
    }

    // ---- failure paths ----

    [Fact]
    public void PickingARoomThatClosedMeanwhileShowsTheJoinErrorAndStaysInTheWorkshop()
    {
        EnterWorkshop();
        // The host is kept so that its room can be closed after the list has been shown.
        PhotonRemoteClient host = HostRoom("friend-room", MatchType.Public, 1500, "OrtusStation", "Friend");
        OpenMirror();
        Press("DuelFriend");
        Press("Join");
        Assert.True(EngineLoop.RunUntil(() => m_mirus.m_currentMenuType == MirusMenuType.MatchSelect, 600));

        // The room vanishes after Match0 was filled, so the press targets a room that no longer
        // exists.
        host.Leave();
        Press("Match0");

        Assert.True(EngineLoop.RunUntil(() => m_mirrorMessage.Term == "Workshop/Mirus/Error/JoinFailSimple", 600));
        // The 30 extra frames give any late scene change time to happen before the checks.
        EngineLoop.RunFrames(30);
        Assert.Equal("Workshop", SceneManager.GetActiveScene().name);
        Assert.False(PhotonNetwork.inRoom);
        // After the failed join, interaction must be unlocked again so that the player can keep
        // using the Workshop.
        Assert.False(Interactable.LockAllInteraction);
    }

    [Fact]
    public void AnIncompleteLoadoutKeepsThePlayerOutOfMatchmaking()
    {
        // Without a saved loadout the player has no complete wand.
        EnterWorkshop(completeLoadout: false);
        OpenMirror();
        Press("StartDuel");
        EngineLoop.RunFrames(60);

        Assert.Equal("Workshop/Mirus/Error/SelectionWarning2", m_mirrorMessage.Term);
        // The mirror refuses before connecting, so the client is never online.
        Assert.False(PhotonNetwork.connected);
    }

    // ---- the Workshop as the scene holds it ----

    // Boots the game on the platform into the Workshop; the player has placed the default relics on the wand unless told otherwise.
    void EnterWorkshop(bool completeLoadout = true, PlatformType platform = PlatformType.Steam)
    {
        // The builder must be registered before boot, because the Workshop scene calls it when it
        // loads.
        EngineLoop.SceneContents["Workshop"] = BuildWorkshop;
        MainMenuScene scene = TestGame.BuildMainMenu();
        // The platform object is created before the run so that the game boots with the chosen
        // platform.
        scene.PlatformHandler.InstantiatePlatformObject(platform);
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit), "the game did not reach the Workshop");
        // Two more frames let the Workshop's objects finish starting before the loadout is saved.
        EngineLoop.RunFrames(2);
        if (completeLoadout)
        {
            // Saves the default spells as the loadout, which the mirror checks before matchmaking.
            WandManager.SaveLoadout(Constants.DefaultSpells.ToArray(), true);
        }
    }

    /// <summary>
    /// Every root object is created inactive and wired by assigning its fields by name through
    /// Program.Set. All are activated together at the end, so their Awake and OnEnable already see
    /// the references they need.
    /// </summary>
    void BuildWorkshop()
    {
        GameObject network = Program.Inactive("Network");
        network.AddComponent<NetworkCrib>();
        GameObject fade = Program.Inactive("FadeHandler");
        fade.AddComponent<FadeHandler>();
        Program.Child(fade, "FadeSphere").AddComponent<MeshRenderer>();
        GameObject debug = Program.Inactive("WorkshopDebug");
        debug.AddComponent<UI_WorkshopDebug>();
        GameObject sound = Program.Inactive("Sound");
        // The SoundManager gets one music source, an AudioSource on the same object.
        sound.AddComponent<SoundManager>().m_musicSources = new[] { sound.AddComponent<AudioSource>() };

        GameObject mirror = Program.Inactive("Mirror");
        // The Mirror gets an empty array of renderers to disintegrate.
        mirror.AddComponent<Mirror>().m_mirrorDisintegrateAssets = new Renderer[0];
        GameObject handle = Program.Child(mirror, "Handle");
        handle.AddComponent<BoxCollider>();
        // Kept so that OpenMirror can interact with the handle directly.
        m_mirrorHandle = handle.AddComponent<InteractableGameObject>();
        Program.Set(m_mirrorHandle, "m_meshMaterials", new List<RendererMaterialPair>());
        handle.AddComponent<MirrorHandle>();

        GameObject mirus = Program.Inactive("Mirus");
        GameObject info = Program.Child(mirus, "Info");
        m_mirrorMessage = info.AddComponent<Localize>();
        // The list's order is the order of the names array below, so indexes 0 to 4 are Start,
        // DuelFriend, HostFriend, Level and MatchSelect. The later menus[i] lookups depend on
        // this.
        var menus = new List<GameObject>();
        // "Level" shows for LevelSelect and ExplorationSelectLevel (a menu shows when the open menu's name contains its own)
        foreach (string name in new[] { "Start", "DuelFriend", "HostFriend", "Level", "MatchSelect" })
        {
            menus.Add(Program.Child(mirus, name));
        }
        // The start menu holds only two buttons, named by the enum, so Press("StartDuel") and
        // Press("DuelFriend") find them.
        foreach (MirusMenuType pointer in new[] { MirusMenuType.StartDuel, MirusMenuType.DuelFriend })
        {
            GameObject button = Program.Child(menus[0], pointer.ToString());
            button.AddComponent<BoxCollider>();
            button.AddComponent<BtnMirusStart>().m_btnPointer = pointer;
            // InteractableText is read after BtnMirusStart is added, not added here itself. Its
            // text field is pointed at a new TextMeshPro.
            Program.Set(button.GetComponent<InteractableText>(), "m_textComponent", button.AddComponent<TMPro.TextMeshPro>());
        }
        // The three DuelFriend choices call JoinFriend, HostFriend and ListLevels on their
        // BtnMirusDuelFriend.
        MenuButton<BtnMirusDuelFriend>(menus[1], "Join", b => b.JoinFriend);
        MenuButton<BtnMirusDuelFriend>(menus[1], "Host", b => b.HostFriend);
        MenuButton<BtnMirusDuelFriend>(menus[1], "Explore", b => b.ListLevels);
        MenuButton<BtnMirusHostFriend>(menus[2], "Public", b => b.Public);
        MenuButton<BtnMirusHostFriend>(menus[2], "InviteOnly", b => b.InviteOnly);
        // Five arena buttons, each named after its Arena so that Press("TempleOfOphidian") and
        // similar calls find them.
        foreach (Arena arena in new[] { Arena.AspisPrison, Arena.TempleOfOphidian, Arena.TheCelestialHalls, Arena.OrtusStation, Arena.DeadMastersVale })
        {
            GameObject button = Program.Child(menus[3], arena.ToString());
            button.AddComponent<BoxCollider>();
            Program.Set(button.AddComponent<BtnLevelSelect>(), "m_textComponent", button.AddComponent<TMPro.TextMeshPro>());
            button.GetComponent<BtnLevelSelect>().m_level = arena;
        }
        // Three match slots, Match0 to Match2, each with a Tooltip child whose TextMeshPro the
        // join test reads.
        for (int i = 0; i < 3; i++)
        {
            GameObject button = Program.Child(menus[4], "Match" + i);
            button.AddComponent<BoxCollider>();
            BtnMatchSelect match = button.AddComponent<BtnMatchSelect>();
            Program.Set(match, "m_textComponent", button.AddComponent<TMPro.TextMeshPro>());
            Program.Set(match, "m_toolTip", Program.Child(button, "Tooltip").AddComponent<TMPro.TextMeshPro>());
        }
        // The mirror's vanity view gets a character object with a Base child and a roller with
        // Cache and Wand children.
        UI_Vanity vanity = mirus.AddComponent<UI_Vanity>();
        GameObject character = Program.Child(mirus, "Character");
        Program.Child(character, "Base");
        Program.Set(vanity, "m_characterBase", character);
        GameObject roller = Program.Child(mirus, "Roller");
        Program.Set(roller.AddComponent<VanityRoller>(), "m_cacheObject", Program.Child(roller, "Cache"));
        Program.Set(roller.GetComponent<VanityRoller>(), "m_wandHandlerObject", Program.Child(roller, "Wand"));
        Program.Set(vanity, "m_vanityRoller", roller.GetComponent<VanityRoller>());
        // UI_Mirus is added after the menus and the Info message exist, and its fields are set
        // while the object is still inactive.
        m_mirus = mirus.AddComponent<UI_Mirus>();
        Program.Set(m_mirus, "m_mirusOptionMenus", menus.ToArray());
        Program.Set(m_mirus, "m_mirrorInfoObj", info);
        Program.Set(m_mirus, "m_mirrorInfoLocalize", m_mirrorMessage);

        GameObject board = Program.Inactive("Blackboard");
        // Six boards, named by casting 0 to 5 to BlackboardState.
        var boards = new GameObject[6];
        for (int i = 0; i < boards.Length; i++)
        {
            boards[i] = Program.Child(board, ((BlackboardState)i).ToString());
        }
        BlackboardUI blackboard = board.AddComponent<BlackboardUI>();
        Program.Set(blackboard, "m_blackboardMenus", boards);
        Program.Set(blackboard, "m_holders", new GameObject[0]);
        Program.Set(blackboard, "m_lineParents", new Transform[0]);

        // The wand bench: the spell selection the mirror checks before a match, with the wand it saves.
        GameObject spells = Program.Inactive("SpellSelect");
        Program.Child(spells, "Relics");
        spells.AddComponent<SpellSelectUI>();
        GameObject wand = Program.Inactive("WorkshopWand");
        wand.AddComponent<BoxCollider>();
        WorkshopWand workshopWand = wand.AddComponent<WorkshopWand>();
        Program.Set(workshopWand, "m_meshMaterials", new List<RendererMaterialPair>());
        workshopWand.m_iconActiveMaterials = new Material[0];
        workshopWand.m_iconInActiveMaterials = new Material[0];
        GameObject wandHandle = Program.Child(wand, "classic");
        wandHandle.AddComponent<BoxCollider>();
        Program.Set(wandHandle.AddComponent<InteractableGameObject>(), "m_meshMaterials", new List<RendererMaterialPair>());
        Program.Set(wandHandle.AddComponent<WandHandle>(), "m_workshopWand", workshopWand);
        workshopWand.m_wandHandle = wandHandle.AddComponent<MeshRenderer>();
        // The handle gets two colliders: the one added first and a second one.
        workshopWand.m_handleCol = new[] { wandHandle.GetComponent<BoxCollider>(), wandHandle.AddComponent<BoxCollider>() };
        GameObject projector = Program.Inactive("Projector");
        UI_ProjectorScreen screen = projector.AddComponent<UI_ProjectorScreen>();
        screen.m_infoObj = Program.Child(projector, "Info");
        // The projector's info panel starts hidden.
        screen.m_infoObj.SetActive(false);
        screen.m_spellInfoObj = Program.Child(projector, "SpellInfo");
        Program.Set(screen, "m_buyBtn", Program.Child(projector, "Buy"));
        Program.Set(screen, "m_screens", new Texture[1]);

        // Activation order: fade, debug, sound, board, spells, wand, projector, network, mirror,
        // and mirus last.
        foreach (GameObject go in new[] { fade, debug, sound, board, spells, wand, projector, network, mirror, mirus })
        {
            go.SetActive(true);
        }
    }

    // ---- the Lobby as the scene holds it ----

    const int LobbyView = 4;
    /// <summary>
    /// Assigned in BuildLobby; the rematch test calls RequestRematch on it.
    /// </summary>
    LobbyUI m_lobby;
    /// <summary>
    /// The child named m_readyBtn, found after it has been assigned to LobbyUI; its activeSelf
    /// shows whether readying is offered.
    /// </summary>
    GameObject m_readyButton;

    // The player hosts a public room on TempleOfOphidian from the Workshop; in the Lobby an opponent joins and spawns.
    PhotonRemoteClient EnterLobbyWithOpponent(bool afterMatch = false)
    {
        // The player hosts through the mirror; Public is chosen by default, since only the Rift
        // mirror asks.
        EnterWorkshop();
        TestArena.PreparePrefabs();
        EngineLoop.SceneContents["Lobby"] = BuildLobby;
        OpenMirror();
        Press("DuelFriend");
        Press("Host");
        Press("TempleOfOphidian");
        if (afterMatch)
        {
            // The room as a finished match leaves it when the players come back to the Lobby.
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 600));
            // "C5" and "C6" are both set true; the rematch test expects "C5" to be false again
            // afterwards.
            RoomProperty.SetRoomProperty("C5", true);
            RoomProperty.SetRoomProperty("C6", true);
        }
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 1200));
        Assert.True(EngineLoop.RunUntil(() => PlayerManager.Instance.LocalPlayer != null, 300));
        // In player properties "C0" holds a character type, unlike the room's "C0", which holds a
        // rating.
        var opponent = PhotonRemoteClient.Join(null, "Opponent", new Hashtable { { "WI", true }, { "C0", (int)CharacterType.Inquisitor }, { "EL", 1500 }, { "PL", 12 }, { "SC", 0 } });
        // The opponent's wielder spawns at z = 3, the position of the second lobby tile; the first
        // tile is at z = 0.
        opponent.Instantiate("LobbyWielder", Vector3.forward * 3f, Quaternion.identity);
        // Waiting for two wielders confirms the spawn reached the local PlayerManager.
        Assert.True(EngineLoop.RunUntil(() => PlayerManager.Instance.WielderCount == 2, 300));
        return opponent;
    }

    /// <summary>
    /// Like BuildWorkshop, everything is built inactive and activated at the end. The Managers,
    /// Tiles, Lobby and tile objects get fixed, distinct view IDs (3, 2, LobbyView = 4, 10 and 11),
    /// so that remote RPCs sent to LobbyView reach the LobbyManager.
    /// </summary>
    void BuildLobby()
    {
        GameObject fade = Program.Inactive("FadeHandler");
        fade.AddComponent<FadeHandler>();
        Program.Child(fade, "FadeSphere").AddComponent<MeshRenderer>();
        GameObject network = Program.Inactive("Network");
        network.AddComponent<NetworkScene>();

        GameObject managers = Program.Inactive("Managers");
        managers.AddComponent<PhotonView>().viewID = 3;
        managers.AddComponent<TimeManager>();
        managers.AddComponent<SoundManager>().m_musicSources = new[] { Program.Child(managers, "Music").AddComponent<AudioSource>() };
        managers.AddComponent<CountdownHandler>();

        GameObject tiles = Program.Inactive("Tiles");
        tiles.AddComponent<PhotonView>().viewID = 2;
        // TileManager gets four tint colours, all white.
        Program.Set(tiles.AddComponent<TileManager>(), "m_materialTints", new[] { Color.white, Color.white, Color.white, Color.white });
        tiles.AddComponent<TileControl>();
        tiles.AddComponent<TileAreaController>();
        // Two tiles, 3 units apart along z, each on the "Tile" layer with a "Collider" child on
        // the "Teleport" layer.
        for (int i = 0; i < 2; i++)
        {
            GameObject go = Program.Child(tiles, "Tile" + i);
            go.transform.position = new Vector3(0f, 0f, i * 3f);
            go.layer = LayerMask.NameToLayer("Tile");
            go.AddComponent<BoxCollider>();
            go.AddComponent<PhotonView>().viewID = 10 + i;
            Program.Set(go.AddComponent<Tile>(), "m_displayEffect", Program.Child(go, "Display"));
            GameObject teleport = Program.Child(go, "Collider");
            teleport.layer = LayerMask.NameToLayer("Teleport");
            teleport.AddComponent<BoxCollider>();
        }

        GameObject lobby = Program.Inactive("Lobby");
        lobby.AddComponent<PhotonView>().viewID = LobbyView;
        lobby.AddComponent<LobbyManager>();

        GameObject ui = Program.Inactive("LobbyUI");
        m_lobby = ui.AddComponent<LobbyUI>();
        Program.Set(m_lobby, "m_frameTweener", Program.Child(ui, "Frame").AddComponent<ScaleTweener>());
        // Each child is named exactly after the field it fills, which is why m_readyButton can be
        // found afterwards by the name "m_readyBtn".
        foreach (string field in new[] { "m_preMatchGo", "m_postMatchGo", "m_menuGo", "m_optionGo", "m_waitingGo", "m_pausedGo", "m_exhibitionMessageGo",
            "m_readyBtn", "m_rematchBtn", "m_socialRoomLeaveBtn", "m_inviteFriendBtn", "m_continueBtn" })
        {
            Program.Set(m_lobby, field, Program.Child(ui, field));
        }
        // Text fields get a TextMeshPro on a child of the same name.
        foreach (string field in new[] { "m_scoreText", "m_timerText", "m_levelText", "m_rematchText", "m_activeLoadoutText" })
        {
            Program.Set(m_lobby, field, Program.Child(ui, field).AddComponent<TMPro.TextMeshPro>());
        }
        Program.Set(m_lobby, "m_menusParent", Program.Child(ui, "Menus").transform);
        Program.Set(m_lobby, "m_infoTweenControl", Program.Child(ui, "Info").AddComponent<WandsTweenerController>());
        m_readyButton = ui.transform.Find("m_readyBtn").gameObject;

        // Activation order: fade, network, managers, tiles, lobby, ui.
        foreach (GameObject go in new[] { fade, network, managers, tiles, lobby, ui })
        {
            go.SetActive(true);
        }
    }

    // ---- steps and other clients ----

    // A button of the mirror's menus: the collider the player aims at, and the handler its press calls.
    static void MenuButton<T>(GameObject menu, string name, System.Func<T, UnityEngine.Events.UnityAction> handler) where T : Component
    {
        // The handler function picks which method of the new component becomes the button's click,
        // for example b => b.JoinFriend.
        GameObject button = Program.Child(menu, name);
        button.AddComponent<BoxCollider>();
        T component = button.AddComponent<T>();
        // The InteractableButton is read after T is added, and the listener is stored in its
        // "_onClick" field.
        Program.Set(button.GetComponent<InteractableButton>(), "_onClick", Program.Listener(handler(component)));
    }

    // The player turns the mirror's handle; once the mirror has spun, its start menu fades in and its buttons unlock.
    void OpenMirror()
    {
        // Interact starts the spin. The wait ends once at least one start button is no longer
        // interaction-locked, and fails after 300.
        m_mirrorHandle.Interact();
        Assert.True(EngineLoop.RunUntil(() => m_mirus.GetComponentsInChildren<BtnMirusStart>().Any(b => !b.GetComponent<InteractableText>().InteractionLocked), 300));
    }

    // The player presses the button of that name among those the mirror shows.
    void Press(string name)
    {
        // GetComponentsInChildren skips inactive objects, so only buttons in menus currently shown
        // are candidates. Single throws if no shown Interactable has that name, or if more than
        // one does. Menu objects such as "DuelFriend" carry no Interactable, so they do not clash
        // with the button of the same name.
        m_mirus.GetComponentsInChildren<Interactable>().Single(b => b.name == name).Interact();
    }

    // Another player's game hosting a room as NetworkMain.CreateRoom makes it (the lobby-listed match properties, the SQL lobby).
    static PhotonRemoteClient HostRoom(string name, MatchType type, int rating, string arena = "AspisPrison", string host = "Host", bool gameOver = false)
    {
        // The host's room carries its rating under "C0", the match type under "C3", gameOver under
        // "C6", the Steam platform under "C7", the arena under "C8", and the host name plus "/"
        // under "P1".
        var props = new Hashtable
        {
            { "C0", rating }, { "C1", 10 }, { "C2", 1 }, { "C3", (int)type }, { "C4", 1 }, { "C6", gameOver }, { "C7", (int)PlatformType.Steam },
            { "C8", arena }, { "P1", host + "/" }
        };
        // All nine keys are listed for the lobby, so clients that have not joined can see them in
        // the room list.
        var options = new RoomOptions { CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "C0", "C1", "C2", "C3", "C4", "C6", "C7", "C8", "P1" } };
        // The host's player properties repeat the rating under "EL". The region us is what appears
        // in the match tooltip.
        return PhotonRemoteClient.CreateRoom(name, options, SqlLobby, host, new Hashtable { { "WI", true }, { "EL", rating }, { "PL", 10 } }, CloudRegionCode.us);
    }
}
