/*
 * Drives the game's VR platform layer end to end inside the engine loop, covering sign-in, licence
 * checks, voice chat, input, haptics, invites, account merging and achievements. Each test builds
 * the main menu scene, has its PlatformHandler create a platform object of one PlatformType, then
 * steps frames with EngineLoop until a sign-in, room join or input effect is seen or a frame limit
 * runs out. Library flags such as Entitlements.StandInEntitled, connected devices and launch
 * details are set before booting because startup reads them while frames run. Private fields are
 * filled through Program.Set or read by reflection. EngineLoop.Reset lets one test boot a second
 * platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.UI;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.WandsInput;
using Assets.Scripts.WandsInput.Haptics;
using ExitGames.Client.Photon;
using Oculus.Platform;
using Oculus.Platform.Models;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// VR platforms: sign-in, licence/entitlement, voice chat, input and haptics, invites, achievements.
public class PlatformTests : WandsTest
{
    /// <summary>The start (MainMenu as the host builds it), with the platform of the given type made by the PlatformHandler
    /// before GameControl.Start runs (as the GameControl.Platform getter does for the build's platform).</summary>
    static GameControl Boot(PlatformType type)
    {
        // Boot runs no frames itself, so sign-in only proceeds once the caller steps EngineLoop.
        MainMenuScene scene = TestGame.BuildMainMenu();
        scene.PlatformHandler.InstantiatePlatformObject(type);
        return scene.GameControl;
    }

    static bool SignedIn(GameControl game)
    {
        // Player is checked before LogInObject so the predicate can be polled from the first frame
        // without a null dereference.
        return game.Player != null && game.Player.LogInObject != null;
    }

    /// <summary>
    /// Each case pairs a platform type with the user-name prefix its account is expected to get;
    /// Rift and GearVr share "OC_".
    /// </summary>
    [Theory]
    [InlineData(PlatformType.Rift, "OC_")]
    [InlineData(PlatformType.GearVr, "OC_")]
    [InlineData(PlatformType.Steam, "S_")]
    [InlineData(PlatformType.Daydream, "G_")]
    public void SignInOnEachPlatformGivesThePlatformAccount(PlatformType type, string prefix)
    {
        // Both flags are set whatever the case, so one body serves every platform type in the
        // data.
        Entitlements.StandInEntitled = true;
        Steamworks.SteamUser.StandInOwnsApp = true;
        GameControl game = Boot(type);

        // The result of RunUntil is asserted, so a sign-in that does not finish within 120 frames
        // fails the test instead of letting later lines read a null LogInObject.
        Assert.True(EngineLoop.RunUntil(() => SignedIn(game), 120));

        Assert.Equal(type, game.Platform.Type);
        // Together with the next line this accepts a name such as "S_123" for a Steam AccountID of
        // "123".
        Assert.StartsWith(prefix, game.Player.LogInObject.UserName);
        Assert.EndsWith(game.Platform.AccountID, game.Player.LogInObject.UserName);
        // UserId comes from EncryptionID rather than AccountID, so the two ids are checked
        // separately.
        Assert.Equal(game.Platform.EncryptionID, game.Player.LogInObject.UserId);
        Assert.True(game.Player.IsLoggedInToPlatform);
    }

    [Fact]
    public void SpectatorSignsInAsTheSpectatorWithoutPlatformOrPlayFab()
    {
        // No entitlement or ownership flag is set, because the spectator path is expected to need
        // neither.
        GameControl game = Boot(PlatformType.Spectator);

        Assert.True(EngineLoop.RunUntil(() => SignedIn(game), 120));
        // Extra frames after sign-in give any later PlayFab login time to start, so the null check
        // below means it never ran rather than that it had not yet run.
        EngineLoop.RunFrames(5);

        Assert.Equal("Spectator", game.Player.LogInObject.UserName);
        Assert.Equal("Spectator", game.Player.LogInObject.UserId);
        Assert.False(game.Player.IsLoggedInToPlatform);
        Assert.Null(PlayFab.PlayFabStandIn.LoggedIn);
    }

    [Theory]
    [InlineData(PlatformType.Viveport, "V_")]
    [InlineData(PlatformType.Steam, "S_")]
    [InlineData(PlatformType.Pico, "P_")]
    public void WithoutAPlatformAccountTheGameGoesOnWithOneDeviceAccountToTheWorkshop(PlatformType type, string prefix)
    {
        // No entitlement or ownership flag is set here, so the platform yields no account and the
        // game is expected to fall back to a device account.
        MainMenuScene scene = TestGame.BuildMainMenu();
        scene.PlatformHandler.InstantiatePlatformObject(type);
        // The Sign child is placed in EulaUi's m_moveUpOnShowEula list, so its y position records
        // how often the EULA was shown.
        GameObject sign = Program.Child(scene.Eula.gameObject, "Sign");
        Program.Set(scene.EulaUi, "m_moveUpOnShowEula", new[] { sign });

        // Waiting for AcceptInput, then 120 more frames, lets any move of the sign finish before
        // its height is read.
        Assert.True(EngineLoop.RunUntil(() => scene.EulaUi.AcceptInput, 600));
        EngineLoop.RunFrames(120);
        Assert.Equal(2f, sign.transform.position.y);   // the EULA is asked for once
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit));

        GameControl game = GameControl.Instance;
        string device = SystemInfo.deviceUniqueIdentifier;
        // The user name is the prefix plus the device id cut to 20 characters; with prefix "S_"
        // only the first 18 characters of the id remain. Substring needs the joined string to be
        // at least 20 characters long.
        Assert.Equal((prefix + device).Substring(0, 20), game.Player.LogInObject.UserName);
        Assert.Equal(device, game.Player.LogInObject.UserId);
        // With no platform account there is no EncryptionID, and UserId falls back to the raw
        // device id instead.
        Assert.Null(game.Platform.EncryptionID);
    }

    /// <summary>In the Lobby, the local client hosts a Photon room with the scene's NetworkMain (the queue runs again, as
    /// after the level load); the opponent, if any, joins with its platform id.</summary>
    static PhotonRemoteClient HostRoomAndLetOpponentIn(string opponentId)
    {
        // One frame lets the Lobby load finish before its objects are looked up.
        SceneManager.LoadScene("Lobby");
        EngineLoop.RunFrames(1);
        // Components are added while Managers is inactive and it is activated afterwards, so Awake
        // and OnEnable see the PhotonView with its viewID already set.
        GameObject managers = Program.Inactive("Managers");
        managers.AddComponent<PhotonView>().viewID = 3;
        managers.AddComponent<NetworkMain>();
        managers.AddComponent<PlayerManager>();
        managers.SetActive(true);
        // The host sets the "WI" property that the opponent also sets in its join properties
        // below.
        PlayerProperty.SetPlayerProperty("WI", true);
        // Neither the connect nor the room creation is asserted here; each wait simply gives up
        // after 120 frames.
        PhotonNetwork.ConnectUsingSettings("1.1.02");
        EngineLoop.RunUntil(() => PhotonNetwork.connectedAndReady, 120);
        PhotonNetwork.CreateRoom("duel", new RoomOptions { MaxPlayers = 2 }, null);
        EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 120);
        PhotonNetwork.isMessageQueueRunning = true;
        EngineLoop.RunFrames(2);
        // A null id means the host stays alone and null is returned; otherwise the opponent joins
        // with "ID" set to the given id and "WI" true.
        return opponentId == null ? null : PhotonRemoteClient.Join(null, "Opponent", new Hashtable { { "ID", opponentId }, { "WI", true } });
    }

    [Fact]
    public void VoiceChatConnectsToTheOpponentAndDisconnects()
    {
        Entitlements.StandInEntitled = true;
        GameControl game = Boot(PlatformType.Rift);
        EngineLoop.RunUntil(() => SignedIn(game), 120);

        // The opponent's "ID" string "4242" is expected to become the voice peer key 4242UL.
        HostRoomAndLetOpponentIn("4242");
        Assert.True(EngineLoop.RunUntil(() => Voip.StandInPeers.ContainsKey(4242UL), 60));
        Assert.Equal(PeerConnectionState.Connected, Voip.StandInPeers[4242UL]);

        // Turning voice off is expected to close the existing peer rather than remove it, so the
        // same key is read again below.
        game.SetVoipEnabled(false);
        EngineLoop.RunFrames(2);
        Assert.False(game.GetVoipEnabled());
        Assert.Equal(PeerConnectionState.Closed, Voip.StandInPeers[4242UL]);

        // Turning voice back on reconnects the same opponent without a new request.
        game.SetVoipEnabled(true);
        EngineLoop.RunFrames(2);
        Assert.Equal(PeerConnectionState.Connected, Voip.StandInPeers[4242UL]);
    }

    /// <summary>The platform bundle's camera rig (hand anchors), controller and hands, as the bundle holds them.</summary>
    static void PrepareHandAssets(string platform, string controllerName)
    {
        GameObject rig = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, platform + "CameraRig");
        // A camera anchor is added only when the rig lacks one, so a rig that already has a
        // CenterEyeAnchor keeps its own.
        if (rig.transform.Find("CenterEyeAnchor") == null)
        {
            Program.Child(rig, "CenterEyeAnchor").AddComponent<Camera>();
        }
        // Both hands need an "equip" child, and the controller needs an AimPivot/Aim child with a
        // renderer.
        Program.Child(Program.Child(rig, "RightHand"), "equip");
        Program.Child(Program.Child(rig, "LeftHand"), "equip");
        GameObject controller = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, controllerName);
        Program.Child(Program.Child(controller, "AimPivot"), "Aim").AddComponent<MeshRenderer>();
        GameObject hands = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, platform + "Hands");
        Program.Child(hands, "CustomHandLeft");
        Program.Child(hands, "CustomHandRight");
    }

    [Fact]
    public void VoiceChatHonoursTheOptionAndAnswersOnlyTheOpponent()
    {
        Entitlements.StandInEntitled = true;
        GameControl game = Boot(PlatformType.Rift);
        EngineLoop.RunUntil(() => SignedIn(game), 120);
        // Voice is off before the room exists, so the opponent's connect request below must go
        // unanswered.
        game.SetVoipEnabled(false);

        HostRoomAndLetOpponentIn("4242");
        Voip.StandInRequestConnect(4242);
        EngineLoop.RunFrames(3);
        // No peer entry at all is expected, not even a closed one.
        Assert.Empty(Voip.StandInPeers);

        game.SetVoipEnabled(true);
        // Voice is on now, but 999 is not the opponent, so only 4242 is expected to be connected.
        Voip.StandInRequestConnect(999);
        EngineLoop.RunFrames(3);
        Assert.False(Voip.StandInPeers.ContainsKey(999UL));
        Assert.Equal(PeerConnectionState.Connected, Voip.StandInPeers[4242UL]);
    }

    [Fact]
    public void RiftTouchInputPressesAWorkshopButtonTurnsThePlayerAndHapticsReachTheController()
    {
        Entitlements.StandInEntitled = true;
        // The right Touch controller is marked connected before boot, so the Rift input set-up
        // sees it.
        OVRInput.SetStandInConnected(OVRInput.Controller.RTouch, true);
        GameControl game = Boot(PlatformType.Rift);
        EngineLoop.RunUntil(() => SignedIn(game), 120);
        SceneManager.LoadScene("Workshop");
        EngineLoop.RunFrames(1);
        // FadeHandler and its FadeSphere renderer are built while inactive and activated together,
        // so the component starts with its child present.
        GameObject fade = Program.Inactive("FadeHandler");
        fade.AddComponent<FadeHandler>();
        Program.Child(fade, "FadeSphere").AddComponent<MeshRenderer>();
        fade.SetActive(true);
        PrepareHandAssets("Rift", "RiftControllerWorkshop");
        GameObject player = Program.Inactive("PlayerController");
        Program.Child(player, "CameraRig");
        player.AddComponent<PlayerControl>();
        PlayerAim aim = player.AddComponent<PlayerAim>();
        player.SetActive(true);
        // Forty frames let the player rig and the hand assets spawn before the aim pivot is used.
        EngineLoop.RunFrames(40);

        // A Workshop button ahead of the right hand: its aim shows while the grip (the point trigger) is held, and the
        // index trigger presses the button it points at.
        bool pressed = false;
        GameObject button = Program.Inactive("Button");
        button.layer = LayerMask.NameToLayer("InteractObj");
        // The button sits two units along the aim pivot's forward axis, so the aim ray from that
        // pivot reaches its collider.
        button.transform.position = aim.AimPivotTransform.position + aim.AimPivotTransform.forward * 2f;
        button.AddComponent<BoxCollider>();
        // The button's private _onClick is replaced by a listener that only sets pressed.
        Program.Set(button.AddComponent<InteractableButton>(), "_onClick", Program.Listener(() => pressed = true));
        button.SetActive(true);
        // The aim is hidden before the grip is held; the grip then has ten frames to show it
        // before the index trigger is pressed.
        Assert.False(aim.AimPivotTransform.gameObject.activeSelf);
        OVRInput.SetStandInButton(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.RTouch, true);
        EngineLoop.RunFrames(10);
        OVRInput.SetStandInButton(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.RTouch, true);
        EngineLoop.RunFrames(2);
        Assert.True(pressed);
        OVRInput.SetStandInButton(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.RTouch, false);
        OVRInput.SetStandInButton(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.RTouch, false);
        EngineLoop.RunFrames(2);
        // Releasing both buttons hides the aim again.
        Assert.False(aim.AimPivotTransform.gameObject.activeSelf);
        // Yaw is read before the turn so the change can be measured.
        float before = aim.GetCameraPivot().eulerAngles.y;

        // The right-handed player pushes the left stick right: the listener turns the player a quarter.
        OVRInput.SetStandInAxis(OVRInput.RawAxis2D.LThumbstick, OVRInput.Controller.LTouch, new Vector2(1f, 0f));
        // The stick is held right for three frames, then released, and twenty frames let the
        // quarter turn finish.
        EngineLoop.RunFrames(3);
        OVRInput.SetStandInAxis(OVRInput.RawAxis2D.LThumbstick, OVRInput.Controller.LTouch, Vector2.zero);
        EngineLoop.RunFrames(20);
        // DeltaAngle handles wrap-around; for example, 300 to 30 degrees counts as 90. The last
        // argument allows one decimal place of error.
        Assert.Equal(90f, Mathf.DeltaAngle(before, aim.GetCameraPivot().eulerAngles.y), 1);

        // A short hard timed pulse on the primary controller is expected to reach the right Touch
        // channel as a "Queue" call.
        HapticsData hit = ScriptableObject.CreateInstance<HapticsData>();
        hit.Type = VibrationType.Timed;
        hit.Controller = VibrateController.Primary;
        hit.Force = VibrationForce.Hard;
        hit.Time = 0.1f;
        game.Platform.TriggerHaptics(hit);
        EngineLoop.RunFrames(2);
        Assert.Equal("Queue", OVRHaptics.RightChannel.StandInLastCall);
    }

    [Theory]
    [InlineData("Vive MV", "ViveStickInput")]
    [InlineData("Oculus Rift CV1", "ViveTouchInput")]
    public void ViveWandMenuButtonOpensTheArenaMenuAndHapticsReachTheWand(string headset, string inputClass)
    {
        // The headset name picks the input class: "Vive MV" is expected to give ViveStickInput and
        // "Oculus Rift CV1" ViveTouchInput.
        UnityEngine.VR.VRDevice.SetStandInDevice(true, headset);
        HTC.UnityPlugin.Vive.VivePose.SetStandInConnected(HTC.UnityPlugin.Vive.HandRole.RightHand, true);
        HTC.UnityPlugin.Vive.VivePose.SetStandInConnected(HTC.UnityPlugin.Vive.HandRole.LeftHand, true);
        // Device index 3 gets the right-hand role, which is why the haptic pulse at the end is
        // expected on index 3.
        Valve.VR.OpenVR.System.SetStandInControllerRole(3, Valve.VR.ETrackedControllerRole.RightHand);
        TestArena arena = TestArena.Create();
        PrepareHandAssets("Steam", "SteamController");
        arena.Spawn();
        arena.StartMatch();
        // The cast expects the arena's platform to be a VivePlatform, and the test fails with an
        // exception otherwise.
        Assert.Equal(inputClass, ((VivePlatform)arena.Game.Platform).InputController.GetType().Name);

        // The Menu button is pressed and released, with two frames after each, before the HUD is
        // checked.
        HTC.UnityPlugin.Vive.ViveInput.SetStandInButton(HTC.UnityPlugin.Vive.HandRole.RightHand, HTC.UnityPlugin.Vive.ControllerButton.Menu, true);
        EngineLoop.RunFrames(2);
        HTC.UnityPlugin.Vive.ViveInput.SetStandInButton(HTC.UnityPlugin.Vive.HandRole.RightHand, HTC.UnityPlugin.Vive.ControllerButton.Menu, false);
        EngineLoop.RunFrames(2);
        Assert.True(Assets.Scripts.UI.HUD.HUD.Instance.GetAnyMenuOpen());

        HapticsData hit = ScriptableObject.CreateInstance<HapticsData>();
        hit.Type = VibrationType.Timed;
        hit.Controller = VibrateController.Primary;
        hit.Force = VibrationForce.Hard;
        hit.Time = 0.1f;
        arena.Game.Platform.TriggerHaptics(hit);
        EngineLoop.RunFrames(2);
        Assert.Equal(3u, Valve.VR.OpenVR.System.StandInLastPulse.Item1);
    }

    /// <summary>The player's side of the input as PlayerControl joins it: the aim tracker starts listening once the input
    /// method is set (as PlayerAim does through Player.SetInputListener), each frame's Update drives the input, and the
    /// listener records the actions that reach it.</summary>
    class ListeningPlayer : MonoBehaviour, IAimTracker, IInputListener
    {
        /// <summary>
        /// Input is assigned after AddComponent, so Update must not run before it is set; the
        /// caller sets it before any frame runs.
        /// </summary>
        public WandsInputManager Input;
        public readonly List<string> Actions = new List<string>();

        /// <summary>
        /// Listening starts whenever an aim update is asked for, which happens once SetInputMethod
        /// has run.
        /// </summary>
        public void TryUpdateAimPivot(AimInput aimInput, WandInput wandInput) { Input.StartListening(this); }
        /// <summary>
        /// The manager is polled only from this Update, so input is read only while frames are
        /// stepped.
        /// </summary>
        void Update() { Input.Update(); }
        public void OnPrimaryInput(InputState state) { Actions.Add("Primary " + state); }
        public void OnSecondaryInput(InputState state) { Actions.Add("Secondary " + state); }
        public void OnMenuInput(InputState state) { Actions.Add("Menu " + state); }
        public void OnTeleportInput(InputState state) { Actions.Add("Teleport " + state); }
        public void OnRecenterInput(InputState state) { Actions.Add("Recenter " + state); }
        public void OnPointTriggerInput(InputState state) { Actions.Add("Point " + state); }
        public void OnPrimaryAxisInput(InputState state) { Actions.Add("PrimaryAxis " + state); }
        public void OnSecondaryAxisInput(InputState state) { Actions.Add("SecondaryAxis " + state); }
        /// <summary>
        /// Only the state is recorded; the swipe speed is ignored.
        /// </summary>
        public void OnSwipeInput(InputState state, float speed) { Actions.Add("Swipe " + state); }
    }

    /// <summary>Platform, the input class it creates with these devices, the devices, a button of it, the action it reaches.</summary>
    public static TheoryData<PlatformType, string, Action, Action<bool>, string> InputCases = new TheoryData<PlatformType, string, Action, Action<bool>, string>
    {
        { PlatformType.GearVr, "GearVrControllerInputPoint", () => OVRInput.SetStandInConnected(OVRInput.Controller.RTrackedRemote, true),
            down => OVRInput.SetStandInButton(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTrackedRemote, down), "Primary" },
        { PlatformType.GearVr, "GearVrControllerInputSwipe", () => { OVRInput.SetStandInConnected(OVRInput.Controller.LTrackedRemote, true); WandsSave.SetPlayerPref("CS", (int)WandInput.Swipe); },
            down => OVRInput.SetStandInButton(OVRInput.Button.Back, OVRInput.Controller.LTrackedRemote, down), "Menu" },
        { PlatformType.GearVr, "GearVrTouchInput", () => { }, down => OVRInput.SetStandInButton(OVRInput.Button.Back, OVRInput.Controller.Remote, down), "Menu" },
        { PlatformType.Rift, "OculusGamepadInput", () => OVRInput.SetStandInConnected(OVRInput.Controller.Gamepad, true),
            down => OVRInput.SetStandInButton(OVRInput.RawButton.Start, OVRInput.Controller.Gamepad, down), "Menu" },
        { PlatformType.Rift, "MouseInput", () => { }, down => UnityEngine.Input.SetKey(KeyCode.Mouse0, down), "Primary" },
        { PlatformType.Daydream, "DaydreamInputPoint", () => { }, GvrControllerInput.SetStandInAppButton, "Secondary" },
        { PlatformType.Daydream, "DaydreamInputSwipe", () => WandsSave.SetPlayerPref("CS", (int)WandInput.Swipe), GvrControllerInput.SetStandInClickButton, "Primary" },
        { PlatformType.Pico, "GoblinInputPoint", () => { }, down => Pvr_UnitySDKAPI.Controller.SetStandInKey(Pvr_UnitySDKAPI.Pvr_KeyCode.APP, down), "Secondary" },
        { PlatformType.Pico, "GoblinInputSwipe", () => WandsSave.SetPlayerPref("CS", (int)WandInput.Swipe),
            down => Pvr_UnitySDKAPI.Controller.SetStandInKey(Pvr_UnitySDKAPI.Pvr_KeyCode.TOUCHPAD, down), "Primary" },
        { PlatformType.Viveport, "ViveGamepadInput", () => { }, down => InControl.InputManager.SetStandInControl(InControl.InputControlType.Start, down ? 1f : 0f), "Menu" },
    };

    /// <summary>
    /// Each InputCases row boots its platform, connects the row's devices, checks the input class
    /// chosen and sends one press and release.
    /// </summary>
    [Theory]
    [MemberData(nameof(InputCases))]
    public void EachPlatformsInputControllerPassesADevicePressToTheListener(PlatformType type, string inputClass, Action devices, Action<bool> press, string action)
    {
        Entitlements.StandInEntitled = true;
        GameControl game = Boot(type);
        Assert.True(EngineLoop.RunUntil(() => SignedIn(game), 120));
        SceneManager.LoadScene("Workshop");
        EngineLoop.RunFrames(1);
        // Devices are connected after boot but before SetInputMethod, so the choice of input class
        // sees them.
        devices();
        ListeningPlayer player = new GameObject("PlayerController").AddComponent<ListeningPlayer>();
        player.Input = new WandsInputManager(player);
        player.Input.SetInputMethod();
        // The private m_platformInput field is read by reflection, so renaming it breaks this test
        // at run time rather than at compile time.
        object input = typeof(WandsInputManager).GetField("m_platformInput", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.Input);
        Assert.Equal(inputClass, input.GetType().Name);

        press(true);
        EngineLoop.RunFrames(2);
        press(false);
        EngineLoop.RunFrames(2);
        // The list must match exactly; for example, "Menu Down", "Menu Hold", "Menu Up". An extra
        // Hold, a missing Up or another action fails it.
        Assert.Equal(new[] { action + " Down", action + " Hold", action + " Up" }, player.Actions);
    }

    // The friend's game: a Photon room, and a Steam lobby describing it.
    static ulong FriendsSteamLobby()
    {
        // lobby stays 0 until the LobbyCreated_t callback runs, which the single frame below
        // allows.
        ulong lobby = 0;
        Callback<LobbyCreated_t>.Create(created => lobby = created.m_ulSteamIDLobby);
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 2);
        EngineLoop.RunFrames(1);
        // The friend's Photon room is made in the eu region, which the description names after the
        // "@£$€" separator.
        PhotonRemoteClient.CreateRoom("friends-room", new RoomOptions { MaxPlayers = 2 }, null, "Friend", null, CloudRegionCode.eu);
        SteamMatchmaking.SetLobbyData(new CSteamID(lobby), "description", "friends-room@£$€eu");
        return lobby;
    }

    [Fact]
    public void SteamInviteIsAcceptedIntoTheFriendsPhotonRoom()
    {
        // The friend's lobby exists before the Steam player boots, so the join request can be
        // resolved at once.
        ulong lobby = FriendsSteamLobby();

        SteamUser.StandInOwnsApp = true;
        GameControl game = Boot(PlatformType.Steam);
        EngineLoop.RunUntil(() => SignedIn(game), 120);

        // A posted GameLobbyJoinRequested_t acts as the player accepting the friend's invite.
        SteamAPI.StandInPost(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby) });

        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 300));
        Assert.Equal("friends-room", PhotonNetwork.room.name);
        // GetRoomID is expected to return the Steam lobby id, and joining a two-player room marks
        // the lobby "full".
        Assert.Equal(lobby, game.GetRoomID());
        Assert.Equal("full", SteamMatchmaking.GetLobbyData(new CSteamID(lobby), "status"));
    }

    [Fact]
    public void SteamInviteToAFullRoomIsNotFollowed()
    {
        ulong lobby = FriendsSteamLobby();
        // With the lobby already marked full, the join request below must be ignored.
        SteamMatchmaking.SetLobbyData(new CSteamID(lobby), "status", "full");
        GameControl game = Boot(PlatformType.Steam);
        EngineLoop.RunUntil(() => SignedIn(game), 120);

        SteamAPI.StandInPost(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby) });
        // Sixty frames give a wrongful join time to happen before the negative checks.
        EngineLoop.RunFrames(60);

        Assert.False(PhotonNetwork.inRoom);
        Assert.False(game.IsPlayerInSocialRoom);
    }

    [Fact]
    public void OculusPrivateRoomInvitesAFriendAndAnInviteIsAccepted()
    {
        Entitlements.StandInEntitled = true;
        // The friend is online and carries an invite token, which is what a FriendInvite row is
        // expected to send.
        Users.StandInFriends.Add(new User { ID = 77, OculusID = "friend", InviteToken = "token-77", PresenceStatus = UserPresenceStatus.Online, SmallImageUrl = "" });
        GameControl game = Boot(PlatformType.Rift);
        EngineLoop.RunUntil(() => SignedIn(game), 120);
        // No opponent joins, so the host's room stays open for the invited friend.
        HostRoomAndLetOpponentIn(null);

        // The invite button of the room: a private Oculus room, described by the Photon room, and a row per online friend.
        GameObject ui = Program.Inactive("Friends");
        // The controller's private fields are filled by hand, and the row starts inactive so its
        // activation shows that the friend was listed.
        FriendsController friends = ui.AddComponent<FriendsController>();
        FriendInvite row = Program.Child(ui, "Friend0").AddComponent<FriendInvite>();
        Program.Set(row, "m_image", row.GetComponent<UnityEngine.UI.Image>());
        Program.Set(row, "m_textMesh", row.gameObject.AddComponent<TMPro.TextMeshPro>());
        row.gameObject.SetActive(false);
        Program.Set(friends, "m_btnCollider", ui.AddComponent<BoxCollider>());
        Program.Set(friends, "m_radialRotate", ui.AddComponent<RadialElement_Rotate>());
        Program.Set(friends, "m_friendInviteHandlers", new[] { row });
        ui.SetActive(true);
        // Toggling the controller is expected to create the private Oculus room and fill the rows
        // from the online friends.
        friends.ToggleActive();
        Assert.True(EngineLoop.RunUntil(() => row.gameObject.activeSelf, 60));
        // The description is the Photon room name, "@£$€", then the cloud region, the same layout
        // the invite paths parse.
        Assert.Equal("duel@£$€" + PhotonNetwork.networkingPeer.CloudRegion, game.GetRoomDescription());

        row.SendInvite();
        EngineLoop.RunFrames(2);
        // The invite is expected to target the current room id with the friend's token.
        Assert.Equal(new System.Collections.Generic.KeyValuePair<ulong, string>(game.GetRoomID(), "token-77"), Rooms.StandInLastInvite);

        // Later the player accepts a friend's invite from outside the game: its Oculus room names its Photon room.
        PhotonNetwork.Disconnect();
        PhotonRemoteClient.CreateRoom("oculus-friend", new RoomOptions { MaxPlayers = 2 }, null, "Friend", null, CloudRegionCode.eu);
        game.LeavePlatformRoom();
        ulong friendRoom = 0;
        // friendRoom is set by the completion callback, which the next frame runs.
        Rooms.CreateAndJoinPrivate(RoomJoinPolicy.InvitedUsers, 2).OnComplete(m => friendRoom = m.Data.ID);
        EngineLoop.RunFrames(1);
        Rooms.SetDescription(friendRoom, "oculus-friend@£$€eu");
        Rooms.StandInAcceptInvite(friendRoom);

        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.name == "oculus-friend", 300));
        Assert.Equal(friendRoom, game.GetRoomID());
    }

    [Fact]
    public void OculusLaunchFromAnInviteGoesToTheInvitersPhotonRoomNotTheWorkshop()
    {
        Entitlements.StandInEntitled = true;
        // Core.Initialize runs before the Rooms calls because no platform has been booted yet.
        Core.Initialize();
        ulong friendRoom = 0;
        Rooms.CreateAndJoinPrivate(RoomJoinPolicy.InvitedUsers, 2).OnComplete(m => friendRoom = m.Data.ID);
        EngineLoop.RunFrames(1);
        Rooms.SetDescription(friendRoom, "invite-room@£$€eu");
        PhotonRemoteClient.CreateRoom("invite-room", new RoomOptions { MaxPlayers = 2 }, null, "Friend", null, CloudRegionCode.eu);
        // The invite launch is set before the main menu is built, so startup reads it.
        LaunchDetails.StandInSetLaunch(Oculus.Platform.LaunchType.Invite, friendRoom);

        MainMenuScene scene = TestGame.BuildMainMenu();
        scene.PlatformHandler.InstantiatePlatformObject(PlatformType.Rift);
        // RunToWorkshop returning false shows the Workshop was not reached within 600 frames,
        // because the invite led elsewhere.
        Assert.False(Program.RunToWorkshop(scene, 600));

        // The Oculus launch type is expected to map to the game's own LaunchType enum.
        Assert.Equal(Assets.Scripts.Enums.LaunchType.Invite, scene.GameControl.Platform.LaunchType);
        Assert.Equal("invite-room", PhotonNetwork.room.name);
        Assert.Equal(friendRoom, scene.GameControl.GetRoomID());
    }

    [Fact]
    public void GearVrCoordinatedLaunchMigratesTheDeviceAccountAndMeetsTheFriendWithVoice()
    {
        Entitlements.StandInEntitled = true;
        // A coordinated launch into room 5555 with two users; the room name and the voice peer for
        // 4242 are the parts checked.
        LaunchDetails.StandInSetLaunch(Oculus.Platform.LaunchType.Coordinated, 5555, new User { ID = 4242, OculusID = "friend" }, new User { ID = 4343, OculusID = "other" });
        MainMenuScene scene = TestGame.BuildMainMenu();
        scene.PlatformHandler.InstantiatePlatformObject(PlatformType.GearVr);
        Assert.False(Program.RunToWorkshop(scene, 900));

        Assert.StartsWith("OC_", scene.GameControl.Player.LogInObject.UserName);
        Assert.Equal("5555", PhotonNetwork.room.name);
        Assert.Equal(PeerConnectionState.Connected, Voip.StandInPeers[4242UL]);
        // The PlayFab account is expected to carry an "IsMigrated" entry after the device account
        // is moved over.
        Assert.True(PlayFab.PlayFabStandIn.LoggedIn.Data.ContainsKey("IsMigrated"));
    }

    [Fact]
    public void GearVrFirstStartOfARiftPlayerMergesTheAccountsIntoTheWorkshop()
    {
        Entitlements.StandInEntitled = true;
        MainMenuScene scene = TestGame.BuildMainMenu();
        scene.PlatformHandler.InstantiatePlatformObject(PlatformType.Rift);
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit));
        scene.GameControl.Player.AddVirtualCurrency(120, true); // the Rift player's progress, saved
        // The Rift account id is kept so the GearVR login can be compared with it.
        string riftAccount = PlayFab.PlayFabStandIn.LoggedIn.PlayFabId;

        EngineLoop.Reset(); // the same Oculus user's first GearVR start on this machine: the merge writes to MainMenu's loading text
        Entitlements.StandInEntitled = true;
        scene = TestGame.BuildMainMenu();
        scene.PlatformHandler.InstantiatePlatformObject(PlatformType.GearVr);
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit));
        // The GearVR login must land on the same PlayFab account, with the merge flag and the
        // saved 120 currency.
        Assert.Equal(riftAccount, PlayFab.PlayFabStandIn.LoggedIn.PlayFabId);
        Assert.Equal("True", PlayFab.PlayFabStandIn.LoggedIn.Data["IsMigrated"].Value);
        Assert.Equal("120", PlayFab.PlayFabStandIn.LoggedIn.Data["VirtualCurrency"].Value);
        // The merged currency also reaches the player's loaded data, not just the stored account.
        Assert.Equal(120, scene.GameControl.Player.Data.VirtualCurrency);
        Assert.Single(PlayFab.PlayFabStandIn.Accounts); // the device has no OVR account to merge in, and the merge makes none
    }

    [Fact]
    public void AchievementsUnlockAndIncrementOnOculusAndGooglePlay()
    {
        Entitlements.StandInEntitled = true;
        GameControl game = Boot(PlatformType.Rift);
        EngineLoop.RunUntil(() => SignedIn(game), 120);
        // Increments of 1 and 2 are expected to add up, giving a count of 3.
        game.UnlockAchievement(WandsAchievement.Duelist);
        game.IncrementAchievement(WandsAchievement.TrainingForDummies, 1);
        game.IncrementAchievement(WandsAchievement.TrainingForDummies, 2);
        AchievementProgressList progress = null;
        Achievements.GetAllProgress().OnComplete(m => progress = m.Data);
        EngineLoop.RunFrames(3);
        Assert.True(progress.Single(p => p.Name == "Duelist").IsUnlocked);
        Assert.Equal(3UL, progress.Single(p => p.Name == "TrainingForDummies").Count);

        // Reset clears the Oculus run before booting Daydream, so Google Play is checked on its
        // own.
        EngineLoop.Reset();
        game = Boot(PlatformType.Daydream);
        EngineLoop.RunUntil(() => SignedIn(game), 120);
        game.UnlockAchievement(WandsAchievement.Duelist);
        game.IncrementAchievement(WandsAchievement.TrainingForDummies, 2);
        System.Collections.Generic.List<PlayGames.AchievementGPGS> google = null;
        ((DaydreamPlatform)game.Platform).Play.LoadAchievements(list => google = list, true);
        EngineLoop.RunFrames(2);
        Assert.Equal(0, google.Single(a => a.name == "ACHIEVEMENT_ID_DUELIST").state);
        // A single increment of 2 is expected to show as 2 current steps.
        Assert.Equal(2, google.Single(a => a.name == "ACHIEVEMENT_ID_TRAINING_FOR_DUMMIES").currentSteps);
    }
}
