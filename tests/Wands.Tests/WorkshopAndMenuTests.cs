/*
 * Drives the game from its main menu into the Workshop (or into a match through TestArena), builds
 * each scene object a test needs in code, then presses buttons, drags relics and sends messages
 * the way a player would, and asserts on PlayerPrefs keys, localization terms, backend and PlayFab
 * data and Photon properties. BootToWorkshop registers a builder for the "Workshop" scene that
 * makes the shared managers and the blackboard and then runs the test's own build callback, so
 * objects the test needs exist when the scene starts. The small static helpers assemble recurring
 * pieces: the player rig, interactables, sound, the mirror with its Mirus menu, option buttons,
 * radial options and vanity equippers. The fields below are filled by that boot and read by the
 * tests afterwards.
 */
using System;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.PlayFab;
using Assets.Scripts.UI;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.UI.Vanity;
using Assets.Scripts.UI.Workshop;
using HTC.UnityPlugin.Vive;
using I2.Loc;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static Program;
using static TestArena;

// The menus and the Workshop: the EULA gate, options and language, loadout editing, vanity, the in-match menu and the boards.
public class WorkshopAndMenuTests : WandsTest
{
    /// <summary>
    /// Set by BootToWorkshop once the Workshop is reached; tests that skip that boot (the EULA and
    /// in-match tests) leave it null and read GameControl through the scene or arena instead.
    /// </summary>
    GameControl m_game;
    /// <summary>
    /// Assigned inside the Workshop scene builder, so it is valid only after the scene has been
    /// built, and a later reload of "Workshop" replaces it.
    /// </summary>
    BlackboardUI m_board;
    /// <summary>
    /// One child of the blackboard per BlackboardState name; Enum.GetNames lists names by value, so
    /// indexing with (int)BlackboardState picks the right menu only while the enum's values run 0,
    /// 1, 2… in step with their names.
    /// </summary>
    GameObject[] m_boardMenus;

    /// <summary>Boots the game to the Workshop (TestGame) on the build's platform or the given one, the Workshop holding what build puts in it.</summary>
    GameControl BootToWorkshop(Action build = null, PlatformType? platform = null)
    {
        // The lambda is stored, not run here: it runs when the game loads the Workshop scene
        // inside RunToWorkshop, and again on any later load of it, so every field and captured
        // local it assigns, and every build callback, is set up anew each time.
        EngineLoop.SceneContents["Workshop"] = () =>
        {
            // Each object is created inactive, given its components and references, then
            // activated, so the components' start-up code runs only once their fields are in
            // place.
            Inactive("AssetHandler").AddComponent<AssetHandler>().gameObject.SetActive(true);
            GameObject fade = Inactive("FadeHandler");
            fade.AddComponent<FadeHandler>();
            Child(fade, "FadeSphere").AddComponent<MeshRenderer>();
            fade.SetActive(true);
            Inactive("Network").AddComponent<NetworkCrib>().gameObject.SetActive(true);
            GameObject blackboard = Inactive("Blackboard");
            m_board = blackboard.AddComponent<BlackboardUI>();
            // Each child is named after its state, e.g. a "News" child for BlackboardState.News,
            // which is the name ToggleBlackboard is later called with.
            m_boardMenus = Array.ConvertAll(Enum.GetNames(typeof(BlackboardState)), n => Child(blackboard, n));
            Set(m_board, "m_blackboardMenus", m_boardMenus);
            // The holders and line parents are given empty arrays rather than left unset, so the
            // board starts with none of either.
            Set(m_board, "m_holders", new GameObject[0]);
            Set(m_board, "m_lineParents", new Transform[0]);
            // The test's own objects are built before the blackboard is activated, so they already
            // exist when the board and the other managers start.
            if (build != null)
            {
                build();
            }
            blackboard.SetActive(true);
        };
        // The main menu is built first; an explicit platform replaces the build's own before
        // anything runs, which is how the Daydream test boots as Daydream.
        MainMenuScene scene = TestGame.BuildMainMenu();
        if (platform != null)
        {
            scene.PlatformHandler.InstantiatePlatformObject(platform.Value);
        }
        // The assert message surfaces a failed boot here instead of as a null reference later in
        // the test.
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit), "the game did not reach the Workshop");
        m_game = GameControl.Instance;
        // Waiting for all web requests and for AssetHandler to finish means tests can read
        // backend-fed text and call LoadAsset right after this returns; the result is asserted, so
        // a wait that runs out fails the test.
        Assert.True(EngineLoop.RunUntil(() => WebRequests.WaitAll() && AssetHandler.Instance.HasLoaded, 300));
        return m_game;
    }

    /// <summary>The Workshop's player rig (the scene's PlayerControl) with the platform's camera rig it loads.</summary>
    static PlayerControl WorkshopPlayer(string platform = "Steam")
    {
        // Loads the asset named after the platform, e.g. "SteamCameraRig" or "DaydreamCameraRig";
        // its hierarchy is furnished only while it has no children, so a second call with the same
        // platform reuses what the first added.
        GameObject rig = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, platform + "CameraRig");
        if (rig.transform.childCount == 0)
        {
            // The eye anchor carries the MainCamera tag and a camera, and holds the AimPivot/Aim
            // chain with a renderer on Aim.
            GameObject eye = Child(rig, "CenterEyeAnchor");
            eye.AddComponent<Camera>();
            eye.tag = "MainCamera";
            Child(Child(eye, "AimPivot"), "Aim").AddComponent<MeshRenderer>();
            foreach (string hand in new[] { "Left", "Right" })
            {
                GameObject anchor = Child(rig, hand + "Hand");
                // hand[0] is a char, and char + string concatenates, so the IK children are named
                // "LHandIK" and "RHandIK".
                Child(anchor, hand[0] + "HandIK");
                Child(anchor, "equip");
            }
            // The platform's Workshop controller and its hands asset are loaded from the same
            // bundle and given their AimPivot/Aim chain and the two custom hands.
            GameObject controller = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, platform + "ControllerWorkshop");
            Child(Child(controller, "AimPivot"), "Aim").AddComponent<MeshRenderer>();
            GameObject hands = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, platform + "Hands");
            Child(hands, "CustomHandLeft");
            Child(hands, "CustomHandRight");
        }
        // The player object is built inactive with a "CameraRig" child so PlayerControl and
        // PlayerAim find it when they start on activation.
        GameObject player = Inactive("WorkshopPlayer");
        Child(player, "CameraRig");
        PlayerControl control = player.AddComponent<PlayerControl>();
        // ~0 sets all 32 bits (it equals -1), so the aim's hit mask takes in every layer.
        player.AddComponent<PlayerAim>().m_aimHitMask = ~0;
        player.SetActive(true);
        return control;
    }

    /// <summary>
    /// Adds an interactable of type T; for InteractableGameObject and its subclasses it also gives
    /// m_meshMaterials an empty list.
    /// </summary>
    static T Interactive<T>(GameObject go) where T : Interactable
    {
        T interactable = go.AddComponent<T>();
        if (interactable is InteractableGameObject)
        {
            Set(interactable, "m_meshMaterials", new System.Collections.Generic.List<RendererMaterialPair>());
        }
        return interactable;
    }

    /// <summary>
    /// A SoundManager with one music AudioSource; tests read m_musicSources[0] as the Workshop
    /// music whose volume the phonograph and music box fade.
    /// </summary>
    static void Sound()
    {
        GameObject sound = Inactive("Sound");
        sound.AddComponent<SoundManager>().m_musicSources = new[] { Child(sound, "Music").AddComponent<AudioSource>() };
        sound.SetActive(true);
    }

    /// <summary>The mirror with its handle and the Mirus menu (its message line); returns the message's Localize.</summary>
    static Localize MirrorWithMirus(out InteractableGameObject handle, Action<UI_Mirus> furnish = null)
    {
        // The mirror gets no disintegrate renderers; its "Handle" child is what tests press to
        // open it.
        GameObject mirror = Inactive("Mirror");
        mirror.AddComponent<Mirror>().m_mirrorDisintegrateAssets = new Renderer[0];
        GameObject handleObj = Child(mirror, "Handle");
        handleObj.AddComponent<BoxCollider>();
        handle = Interactive<InteractableGameObject>(handleObj);
        handleObj.AddComponent<MirrorHandle>();
        // The Mirus child carries both UI_Vanity and UI_Mirus; the wardrobe tests fetch UI_Vanity
        // from it through the UI_Mirus passed to furnish.
        GameObject mirus = Child(mirror, "Mirus");
        mirus.AddComponent<UI_Vanity>();
        var ui = mirus.AddComponent<UI_Mirus>();
        GameObject info = Child(mirus, "Info");
        Localize message = info.AddComponent<Localize>();
        info.AddComponent<TextMeshPro>();
        Set(ui, "m_mirrorInfoObj", info);
        Set(ui, "m_mirrorInfoLocalize", message);
        // The only option menu is "Start", which the wardrobe tests find by name to put their
        // Wardrobe button under.
        Set(ui, "m_mirusOptionMenus", new[] { Child(mirus, "Start") });
        // furnish runs while the mirror is still inactive, so anything it adds is wired before the
        // mirror's components start.
        furnish?.Invoke(ui);
        mirror.SetActive(true);
        return message;
    }

    /// <summary>
    /// Builds a button named "Btn" plus the type, e.g. "BtnLanguage", and hands back its tooltip
    /// text and Localize so a test can read both the shown text and the term.
    /// </summary>
    static BtnOptions OptionsButton(BtnOptionsTypes type, out TextMeshPro tooltip, out Localize tooltipTerm)
    {
        GameObject go = Inactive("Btn" + type);
        go.AddComponent<BoxCollider>();
        InteractableButton button = go.AddComponent<InteractableButton>();
        BtnOptions options = go.AddComponent<BtnOptions>();
        options.m_btnOptionsType = type;
        GameObject tip = Child(go, "Tooltip");
        tooltip = tip.AddComponent<TextMeshPro>();
        tooltipTerm = tip.AddComponent<Localize>();
        Set(options, "m_toolTip", tooltip);
        Set(options, "m_toolTipLocalize", tooltipTerm);
        // The button's click is bound through Listener to BtnOptions.Interact, so a test's
        // InteractableButton.Interact reaches the option logic just as a press does.
        Set(button, "_onClick", Listener(options.Interact));
        go.SetActive(true);
        return options;
    }

    [Fact]
    public void LanguageButtonCyclesThePlatformsLanguagesTheTextsFollowAndTheChoiceIsKept()
    {
        TextMeshPro tooltip = null, music = null;
        BootToWorkshop(() =>
        {
            OptionsButton(BtnOptionsTypes.Language, out tooltip, out _);
            GameObject label = Inactive("MusicLabel");
            music = label.AddComponent<TextMeshPro>();
            label.AddComponent<Localize>().Term = "Options/Music";
            label.SetActive(true);
        });
        InteractableButton button = tooltip.GetComponentInParent<InteractableButton>();
        // One frame lets the tooltip and the music label fill in their text for the starting
        // language.
        EngineLoop.RunFrames(1);
        Assert.Equal("English", tooltip.text);
        Assert.Equal("Music", music.text);

        // Each press moves to the platform's next language and relocalizes every Localize, which
        // is why the separate music label changes with it.
        button.Interact();
        Assert.Equal("Chinese", tooltip.text);
        Assert.Equal("Chinese", LocalizationManager.CurrentLanguage);
        Assert.Equal("音乐", music.text);

        // English → Chinese was the first press; these two go Chinese → Japanese → Korean, and the
        // next wraps back to English.
        button.Interact();
        button.Interact();
        Assert.Equal("Korean", tooltip.text);
        button.Interact();      // Steam offers English, Chinese, Japanese, Korean: Hindi is skipped
        Assert.Equal("English", tooltip.text);
        Assert.Equal(Language.English, m_game.GetCurrentLanguage());
        Assert.Equal("Music", music.text);

        // The player leaves the game in Chinese: the next start of the program is in Chinese.
        button.Interact();
        // Quitting and resetting the engine drops the running game, but saved prefs are deleted
        // only in the base constructor and Dispose, so the new boot reads the language stored by
        // the last press.
        Application.Quit();
        EngineLoop.Reset();
        TestGame.Boot();
        Assert.Equal(Language.Chinese, GameControl.Instance.GetCurrentLanguage());
    }

    [Fact]
    public void OptionsAreStoredUnderTheirKeysAndTakeEffect()
    {
        SoundManager sound = null;
        Localize music = null, hand = null, grip = null;
        BtnOptions tracking = null, scheme = null;
        Phonograph phonograph = null;
        // Both Vive hands are marked connected before boot so the hand and grip options find the
        // two controllers.
        VivePose.SetStandInConnected(HandRole.LeftHand, true);      // both Vive wands on
        VivePose.SetStandInConnected(HandRole.RightHand, true);
        BootToWorkshop(() =>
        {
            GameObject managers = Inactive("Sound");
            sound = managers.AddComponent<SoundManager>();
            // The options write volumes into this mixer; the music assertions read it back.
            sound.m_master = new UnityEngine.Audio.AudioMixer();
            sound.m_musicSources = new[] { Child(managers, "Music").AddComponent<AudioSource>() };
            managers.SetActive(true);
            // A Steam rig is needed because changing the hand reparents the aim pivot under the
            // chosen hand.
            WorkshopPlayer();
            OptionsButton(BtnOptionsTypes.Sfx, out _, out music);
            OptionsButton(BtnOptionsTypes.Hand, out _, out hand);
            OptionsButton(BtnOptionsTypes.Grip, out _, out grip);
            tracking = OptionsButton(BtnOptionsTypes.PositionalTrackingOpponent, out _, out _);
            scheme = OptionsButton(BtnOptionsTypes.ControlScheme, out _, out _);
            GameObject phono = Inactive("Phonograph");
            phono.AddComponent<BoxCollider>();
            // The record's two-second length decides when playback ends and the Workshop music
            // fades back.
            phono.AddComponent<AudioSource>().clip = new AudioClip { length = 2f };     // a two-second record
            phonograph = Interactive<Phonograph>(phono);
            phono.SetActive(true);
        });
        // Two frames let the buttons read their stored values and show them: the Sfx button shows
        // "On", right hand and tripod grip are the starting choices.
        EngineLoop.RunFrames(2);
        Assert.Equal("On", music.GetComponent<TextMeshPro>().text);
        Assert.Equal("Options/Right", hand.Term);
        Assert.Equal("Options/Tripod", grip.Term);
        // Steam tracks the head: no opponent-tracking nor control-scheme choice there.
        Assert.False(tracking.gameObject.activeSelf);
        Assert.False(scheme.gameObject.activeSelf);

        WandGrip? gripChanged = null;
        Action<WandGrip> onGrip = g => gripChanged = g;
        // The handler is added to a static event and removed in finally, so a throwing press
        // cannot leave it attached for later tests.
        PlayerAim.OnWandGripChanged += onGrip;
        try
        {
            music.GetComponentInParent<InteractableButton>().Interact();
            hand.GetComponentInParent<InteractableButton>().Interact();
            grip.GetComponentInParent<InteractableButton>().Interact();
        }
        finally
        {
            PlayerAim.OnWandGripChanged -= onGrip;
        }

        // GetInt falls back to 1 when the key is missing, so reading 0 proves the press wrote "MO"
        // as 0.
        Assert.Equal(0, PlayerPrefs.GetInt("MO", 1));
        Assert.False(m_game.MusicEnabled);
        float optional;
        sound.m_master.GetFloat("Music-Optional-Volume", out optional);
        // -80 is the value the optional-music volume is set to once music is off.
        Assert.Equal(-80f, optional);
        Assert.Equal("Options/LastMinute", music.Term);

        Assert.Equal(0, PlayerPrefs.GetInt("P1", 1));
        Assert.Equal(AimInput.LHand, m_game.GetInputAim());
        Assert.Equal("Options/Left", hand.Term);
        // After switching to the left hand the aim pivot's great-grandparent (three parents up) is
        // the rig's "LeftHand" object.
        Assert.Equal("LeftHand", PlayerControl.InstanceInWorkshop.Aim.AimPivotTransform.parent.parent.parent.name);

        // The fallback here is 0, so the assertion needs the stored Barrel value, and the event
        // captured it too.
        Assert.Equal((int)WandGrip.Barrel, PlayerPrefs.GetInt("WG", 0));
        Assert.Equal(WandGrip.Barrel, gripChanged);
        Assert.Equal("Options/Barrel", grip.Term);

        // The phonograph stores nothing: it fades the Workshop music out while its record plays, then back in.
        AudioSource workshopMusic = sound.m_musicSources[0];
        phonograph.Interact();
        // After 70 frames the record is playing and the Workshop music has faded to zero.
        EngineLoop.RunFrames(70);
        Assert.Equal(0f, workshopMusic.volume);
        Assert.True(phonograph.GetComponent<AudioSource>().isPlaying);
        // Once the two-second record ends the music is waited back up to full volume and the
        // phonograph is no longer playing.
        Assert.True(EngineLoop.RunUntil(() => workshopMusic.volume == 1f, 200));
        Assert.False(phonograph.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void MusicBoxStopsWhenItsTuneEndsAndTheWorkshopMusicFadesBackIn()
    {
        MusicBox box = null;
        BootToWorkshop(() =>
        {
            // Sound and a phonograph are built alongside the box; the phonograph is given an
            // AudioSource with no clip.
            Sound();
            GameObject phono = Inactive("Phonograph");
            phono.AddComponent<BoxCollider>();
            phono.AddComponent<AudioSource>();
            Interactive<Phonograph>(phono);
            phono.SetActive(true);
            GameObject boxObj = Inactive("MusicBox");
            boxObj.AddComponent<BoxCollider>();
            boxObj.AddComponent<AudioSource>().clip = new AudioClip { length = 6f };     // a six-second tune
            Interactive<InteractableGameObject>(boxObj);
            box = boxObj.AddComponent<MusicBox>();
            boxObj.SetActive(true);
        });
        AudioSource workshopMusic = SoundManager.Instance.m_musicSources[0];
        EngineLoop.RunFrames(2);

        // The box is pressed through its InteractableGameObject, the way a player's hand reaches
        // it.
        box.GetComponent<InteractableGameObject>().Interact();
        // 240 frames in, the tune is still playing and the Workshop music is silent.
        EngineLoop.RunFrames(240);
        Assert.Equal(0f, workshopMusic.volume);
        Assert.True(box.GetComponent<AudioSource>().isPlaying);
        // the tune ends at 6 s: the box stops and the Workshop music comes back
        Assert.True(EngineLoop.RunUntil(() => workshopMusic.volume == 1f, 600));
    }

    [Fact]
    public void DaydreamControlSchemeAndOpponentTrackingAreStoredAndTakeEffect()
    {
        Localize scheme = null, tracking = null;
        WandInput? input = null;
        // Only the wand input is kept; the aim input is ignored.
        Action<AimInput, WandInput> onInput = (aim, wand) => input = wand;
        try
        {
            BootToWorkshop(() =>
            {
                // Subscribing inside the builder puts the handler in place before the Daydream
                // player starts and reports its first input, and again on each reload of the
                // Workshop.
                PlayerAim.OnInputChanged += onInput;
                Sound();
                WorkshopPlayer("Daydream");
                OptionsButton(BtnOptionsTypes.ControlScheme, out _, out scheme);
                OptionsButton(BtnOptionsTypes.PositionalTrackingOpponent, out _, out tracking);
            }, PlatformType.Daydream);
            EngineLoop.RunFrames(2);
            // With no "CS" key stored the remote starts on Point, and opponent tracking starts
            // enabled.
            Assert.Equal(WandInput.Point, input);       // no scheme chosen: the remote points
            Assert.Equal("Options/Enabled", tracking.Term);

            // From the starting Point, the first press lands on Point and the second on Swipe, as
            // the trailing comments record.
            scheme.GetComponentInParent<InteractableButton>().Interact();     // Point
            scheme.GetComponentInParent<InteractableButton>().Interact();     // Swipe
            tracking.GetComponentInParent<InteractableButton>().Interact();
            // Both prefs fall back to values the code would not have written (0 for "CS", 1 for
            // "PTO"), so these assertions need the presses to have stored Swipe and 0.
            Assert.Equal((int)WandInput.Swipe, PlayerPrefs.GetInt("CS", 0));
            Assert.Equal("HUD/Controls/Swipe", scheme.Term);
            Assert.Equal(0, PlayerPrefs.GetInt("PTO", 1));
            Assert.Equal("Options/Disabled", tracking.Term);

            // The next load of the Workshop: its player's remote swipes (the stick radial).
            SceneManager.LoadScene("Workshop");
            EngineLoop.RunFrames(3);
            Assert.Equal(WandInput.Stick, input);
        }
        finally
        {
            PlayerAim.OnInputChanged -= onInput;
        }

        // The room the player hosts tells matchmaking that it wants no opponent with positional tracking.
        PhotonNetwork.ConnectUsingSettings("1.1.02");
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.insideLobby, 120));
        PunSingleton<NetworkMain>.Instance.CreateRoom("duel", Arena.AspisPrison, MatchType.Public);
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 120));
        // "C2" is 0 here, the same value stored under "PTO".
        Assert.Equal(0, PhotonNetwork.room.customProperties["C2"]);
    }

    [Fact]
    public void EulaIsShownUntilBothBoxesAreTickedThenRecordedAndSkippedNextTime()
    {
        // This test stops at the main menu, so m_game stays null and the scene's own EULA objects
        // are driven.
        MainMenuScene scene = TestGame.BuildMainMenu();
        Assert.True(EngineLoop.RunUntil(() => WebRequests.WaitAll() && scene.EulaUi.AcceptInput, 600));
        string name = GameControl.Instance.Player.LogInObject.UserName;
        scene.Checkboxes[0].Interact();
        // With only the first box ticked, Accept neither records the EULA with the backend nor
        // logs in.
        scene.AcceptButton.Interact();      // one box ticked: the button stays locked
        EngineLoop.RunFrames(5);
        // Flushing requests first makes sure no in-flight call could still record acceptance.
        WebRequests.WaitAll();
        Assert.False(TestGame.Backend.HasAcceptedEula(name));
        Assert.Null(PlayFabStandIn.LoggedIn);

        scene.Checkboxes[1].Interact();
        scene.AcceptButton.Interact();
        // Both boxes ticked: acceptance is sent, and login completes once the backend has it.
        Assert.True(EngineLoop.RunUntil(() => WebRequests.WaitAll() && PlayFabStandIn.LoggedIn != null, 300));
        Assert.True(TestGame.Backend.HasAcceptedEula(name));
        Assert.True(Program.RunToWorkshop(scene, 600));

        // Only the engine is reset; the backend store and prefs survive until Dispose, so the
        // second boot finds the acceptance and never asks for input.
        EngineLoop.Reset();
        MainMenuScene again = TestGame.BuildMainMenu();
        Assert.True(Program.RunToWorkshop(again, Program.FrameLimit));
        Assert.False(again.EulaUi.AcceptInput);
    }

    [Fact]
    public void EulaCheckThatCannotReachTheBackendLetsTheLoginGoOn()
    {
        MainMenuScene scene = TestGame.BuildMainMenu();
        // Stopping the backend before the run makes the EULA check fail; the login is expected to
        // go on without showing the EULA.
        TestGame.Backend.Stop();        // no backend: the check fails
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit));
        Assert.False(scene.EulaUi.AcceptInput);
        Assert.NotNull(PlayFabStandIn.LoggedIn);
    }

    [Fact]
    public void WorkshopBoardsShowNewsProfileCreditsAndTheNetworkVersionWarning()
    {
        TextMeshPro header = null, body = null;
        TextMeshProUGUI newsButton = null, matches = null;
        Credits credits = null;
        Localize mirrorInfo = null;
        InteractableGameObject mirrorHandle = null;
        BootToWorkshop(() =>
        {
            // The backend's version text is set in the builder, before the network object starts
            // and fetches it, so the game sees itself as outdated.
            TestGame.Backend.SetText("networkversion.txt", "v1.2.00");     // the game is 1.1.02: outdated
            Sound();

            // The news component goes on the board's News menu, found by the enum's index as noted
            // at m_boardMenus.
            NewsUI news = m_boardMenus[(int)BlackboardState.News].AddComponent<NewsUI>();
            Set(news, "m_header", header = Child(news.gameObject, "Header").AddComponent<TextMeshPro>());
            Set(news, "m_body", body = Child(news.gameObject, "Body").AddComponent<TextMeshPro>());
            GameObject newsBtn = Child(m_board.gameObject, "NewsButton");
            newsButton = newsBtn.AddComponent<TextMeshProUGUI>();
            newsBtn.AddComponent<Assets.Scripts.UI.Button.ButtonTextColorer>();
            Set(news, "m_newsButton", newsButton);
            var profile = m_boardMenus[(int)BlackboardState.Profile].AddComponent<UI_PlayerProfile>();
            Set(profile, "m_matchesPlayed", matches = Child(profile.gameObject, "Matches").AddComponent<TextMeshProUGUI>());
            GameObject creditsObj = Child(m_boardMenus[(int)BlackboardState.Credits], "CreditsToggle");
            creditsObj.AddComponent<BoxCollider>();
            credits = creditsObj.AddComponent<Credits>();
            credits.m_creditsPaper = Child(creditsObj, "Paper").transform;
            // The credits paper starts at zero scale; pressing the toggle grows it to full size.
            credits.m_creditsPaper.localScale = Vector3.zero;
            credits.m_toggleCollider = creditsObj.GetComponent<BoxCollider>();

            mirrorInfo = MirrorWithMirus(out mirrorHandle);
        });
        // Toggling by state name opens the News menu, which starts fetching the news texts.
        m_board.ToggleBlackboard("News");
        // Waits until requests are done and both texts are non-empty, then compares them with the
        // backend's files.
        Assert.True(EngineLoop.RunUntil(() => WebRequests.WaitAll() && body.text.Length > 0 && header.text.Length > 0, 60));
        Assert.Equal(TestGame.Backend.GetText("news_header.txt"), header.text);
        Assert.Equal(TestGame.Backend.GetText("news_body.txt"), body.text);
        Assert.Equal(Color.red, newsButton.color);      // news newer than the player's last visit

        // Switching to Profile shows that menu and hides News, and the profile shows the player's
        // match count as text.
        m_board.ToggleBlackboard("Profile");
        Assert.True(m_boardMenus[(int)BlackboardState.Profile].activeSelf);
        Assert.False(m_boardMenus[(int)BlackboardState.News].activeSelf);
        Assert.Equal(m_game.Player.Data.MatchData.MatchesPlayed.ToString(), matches.text);

        m_board.ToggleBlackboard("Credits");
        // The credits react to the hand trigger; 40 frames later the paper is at full scale.
        credits.OnInteract(Assets.Scripts.WandsInput.InputButtons.HAND_TRIGGER);
        EngineLoop.RunFrames(40);
        Assert.Equal(Vector3.one, credits.m_creditsPaper.localScale);

        // The mismatch found at start leaves IsCorrectNetworkVersion false and keeps the backend's
        // version without its leading "v".
        Assert.False(NetworkMain.IsCorrectNetworkVersion);
        Assert.Equal("1.2.00", PunSingleton<NetworkMain>.Instance.CorrectNetworkVersion);
        // Opening the mirror with a wrong network version shows the Mirus info line with the
        // version error term.
        mirrorHandle.Interact();
        EngineLoop.RunFrames(40);
        Assert.True(Mirror.Instance.IsActive);
        Assert.Equal("Workshop/Mirus/Error/VersionError", mirrorInfo.Term);
        Assert.True(mirrorInfo.gameObject.activeSelf);
    }

    /// <summary>
    /// Builds a radial option under a menu ring, named after the option, with On and Off images on
    /// its icon.
    /// </summary>
    static RadialElement_Option RadialOption(GameObject ring, Option option)
    {
        GameObject go = Child(ring, option.ToString());
        go.AddComponent<BoxCollider>();
        RadialElement_Option element = go.AddComponent<RadialElement_Option>();
        element.m_option = option;
        element.m_radialParent = Child(go, "Radial").transform;
        GameObject icon = Child(element.m_radialParent.gameObject, "icon");
        Child(icon, "On").AddComponent<UnityEngine.UI.Image>();
        Child(icon, "Off").AddComponent<UnityEngine.UI.Image>();
        return element;
    }

    [Fact]
    public void InMatchMenuTurnsTheMusicOffAndTheAppPausePausesTheMatch()
    {
        // A match is created, the player spawned and the match started before the menu is opened.
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        var hud = Assets.Scripts.UI.HUD.HUD.Instance;

        // Pressing the controller's system menu opens the HUD menu.
        arena.LocalPlayer.OnSystemMenuPress();      // the controller's menu button
        Assert.True(hud.IsMenuActive);

        // The menu's radial options: Options opens the options ring, Music there turns the music off.
        RadialElement_Option options = RadialOption(hud.GetMenuTransform().GetChild(0).gameObject, Option.Options);
        RadialElement_Option music = RadialOption(hud.GetMenuTransform().GetChild(1).gameObject, Option.Music);
        EngineLoop.RunFrames(1);
        options.Interact();
        // Pressing Options activates the second ring, where Music is pressed.
        Assert.True(hud.GetMenuTransform().GetChild(1).gameObject.activeSelf);
        music.Interact();
        Assert.Equal(0, PlayerPrefs.GetInt("MO", 1));
        Assert.False(arena.Game.MusicEnabled);

        // OnApplicationPause(true) is sent to the game as when the app loses focus; two frames
        // later the match is paused and the HUD shows the paused notice.
        arena.Game.SendMessage("OnApplicationPause", true);
        EngineLoop.RunFrames(2);
        Assert.True(arena.Game.IsGamePaused);
        Assert.Equal("HUD/Notification/Paused", hud.GetNotificationTerm());
    }

    [Fact]
    public void LoadoutEditedOnTheWorkshopWandReachesThePlayerAndAnIncompleteOneBlocksTheMirror()
    {
        InteractableGameObject handle = null, mirrorHandle = null;
        var relics = new System.Collections.Generic.Dictionary<Spell, SpellSlot>();
        // Five wand slots: slot 0 is locked and already holds the teleport relic, slots 1–4 take
        // the four relics dragged in.
        var slots = new WandSlot[5];
        Localize mirrorMessage = null;
        BootToWorkshop(() =>
        {
            Sound();
            GameObject projector = Inactive("Projector");
            var screen = projector.AddComponent<UI_ProjectorScreen>();
            screen.m_infoObj = Child(projector, "Info");
            screen.m_spellInfoObj = Child(projector, "SpellInfo");
            Set(screen, "m_buyBtn", Child(projector, "Buy"));
            // A 1×1 texture is enough for the projector's single screen.
            Set(screen, "m_screens", new Texture[] { new Texture2D(1, 1) });
            projector.SetActive(true);
            mirrorMessage = MirrorWithMirus(out mirrorHandle);

            GameObject stand = Inactive("WorkshopWand");
            stand.AddComponent<BoxCollider>();
            WorkshopWand wand = Interactive<WorkshopWand>(stand);
            wand.m_iconActiveMaterials = new[] { new Material(), new Material() };
            wand.m_iconInActiveMaterials = new[] { new Material(), new Material() };
            GameObject classic = Child(stand, "wand_classic");
            classic.AddComponent<BoxCollider>();
            handle = Interactive<InteractableGameObject>(classic);
            WandHandle wandHandle = classic.AddComponent<WandHandle>();
            Set(wandHandle, "m_workshopWand", wand);
            Set(wandHandle, "m_mainMeshRenderer", classic.AddComponent<MeshRenderer>());
            Set(wandHandle, "m_additionalWandRenderers", new Renderer[] { Child(classic, "Mesh").AddComponent<MeshRenderer>() });
            // The base, tip and relic colliders are each a child named after the field they go
            // into.
            foreach (string part in new[] { "m_baseCollider", "m_tipCollider", "m_relicCollider" })
            {
                Set(wandHandle, part, Child(classic, part).AddComponent<BoxCollider>());
            }
            for (int i = 1; i <= 4; i++)
            {
                Child(classic, "RelicSlot" + i).AddComponent<Assets.Scripts.Relics.RelicSlotWand>();
            }
            wand.m_wands = new[] { wandHandle };
            wand.m_wandHandle = classic.GetComponent<MeshRenderer>();

            GameObject select = Inactive("SpellSelect");
            select.AddComponent<SpellSelectUI>();
            Child(select, "Relics");
            for (int i = 0; i < 5; i++)
            {
                GameObject slot = Child(select, "WandSlot" + i);
                slot.AddComponent<SphereCollider>();
                Interactive<InteractableGameObject>(slot);
                Child(slot, "DragPoint");
                slots[i] = slot.AddComponent<WandSlot>();
                // Slot 0 is locked, every other slot enabled.
                slots[i].m_behaviourState = i == 0 ? SlotState.Locked : SlotState.Enabled;
            }
            GameObject table = Inactive("RelicTable");
            // One relic per default spell on the table; teleport gets a Tile_Teleport prefab, all
            // others a projectile prefab, and each is kept by spell for the drags below.
            foreach (Spell spell in Constants.DefaultSpells)
            {
                GameObject spot = Child(table, spell + "Spot");
                GameObject relic = Child(spot, spell.ToString());
                relic.AddComponent<SphereCollider>();
                Interactive<InteractableGameObject>(relic);
                GameObject mesh = Child(relic, "Relic");
                mesh.AddComponent<MeshRenderer>();
                mesh.AddComponent<Assets.Scripts.Relics.Relic>().m_materials = new Material[0];
                Child(relic, "DragPoint");
                SpellSlot spellSlot = relic.AddComponent<SpellSlot>();
                spellSlot.m_spell = spell == Spell.Spell_Teleport
                    ? (Assets.Scripts.Spells.SpellBase)SpellPrefab<Tile_Teleport>(spell)
                    : SpellPrefab<Assets.Scripts.Spells.SpellBase_Projectile>(spell);
                relics[spell] = spellSlot;
            }
            slots[0].m_spellSlot = relics[Spell.Spell_Teleport];
            select.SetActive(true);
            table.SetActive(true);
            stand.SetActive(true);
        });
        // A new player's wand is empty: matchmaking is refused with the loadout warning.
        Assert.Equal(new Spell[5], m_game.Player.Data.Loadouts[0].Spells);
        mirrorHandle.Interact();
        EngineLoop.RunFrames(40);
        // The backend's default version matches this build, so the message is still empty before
        // the load is tried.
        Assert.True(NetworkMain.IsCorrectNetworkVersion);       // the backend's "v1.1.02" is this build's: no warning
        Assert.True(string.IsNullOrEmpty(mirrorMessage.Term));
        // LoadLevel refuses to start a match with an incomplete loadout and puts the selection
        // warning on the Mirus line.
        Assert.False(Mirror.Instance.LoadLevel((int)Arena.AspisPrison));
        Assert.Equal("Workshop/Mirus/Error/SelectionWarning2", mirrorMessage.Term);
        EngineLoop.RunFrames(60);       // the refusal closes the wand

        // Open the wand, drag the four relics into its slots (as PlayerControl.EnableDrag/DisableDrag do), close it.
        handle.Interact();
        EngineLoop.RunFrames(60);
        Assert.True(SpellSelectUI.Instance.SpellSelectActive);
        Spell[] order = { Spell.Spell_MagicMissile, Spell.Spell_AcidCloud, Spell.Spell_SoilSpikes, Spell.Spell_ArmorOfTheSun };
        // order[i] goes into slots[i + 1], e.g. AcidCloud at i = 1 into slots[2], which the
        // assertion after the loop checks.
        for (int i = 0; i < order.Length; i++)
        {
            // The drag starts 0.2 above the relic and ends on the target slot, the way the
            // player's drag calls do.
            relics[order[i]].BeginDrag(relics[order[i]].transform.position + Vector3.up * 0.2f, Quaternion.identity);
            relics[order[i]].EndDrag(slots[i + 1]);
            EngineLoop.RunFrames(5);
        }
        Assert.Same(relics[Spell.Spell_AcidCloud], slots[2].m_spellSlot);
        handle.Interact();
        // Closing the wand saves the loadout; waiting for no pending PlayFab callbacks means the
        // save has finished before the stored data is read.
        Assert.True(EngineLoop.RunUntil(() => PlayFabStandIn.PendingCallbacks == 0, 60));
        EngineLoop.RunFrames(60);
        Assert.False(SpellSelectUI.Instance.SpellSelectActive);
        // The five spells now equal the default spells, sent to Photon as "P2" joined by dashes
        // and saved to PlayFab as the same numbers in a JSON array.
        Assert.Equal(Constants.DefaultSpells, m_game.Player.Data.Loadouts[0].Spells);
        Assert.Equal("1-6-7-14-8", PhotonNetwork.player.customProperties["P2"]);
        Assert.Contains("[1,6,7,14,8]", PlayFabStandIn.LoggedIn.Data["Loadouts"].Value);

        // A relic dragged off again and dropped nowhere leaves its slot empty.
        handle.Interact();
        EngineLoop.RunFrames(60);
        // AcidCloud is picked up from slot 2 and dropped on no slot, which empties slot 2: its
        // entry becomes Spell.None and the third "P2" value becomes 0.
        relics[Spell.Spell_AcidCloud].BeginDrag(slots[2].m_dragPlanePoint, Quaternion.identity);
        relics[Spell.Spell_AcidCloud].EndDrag(null);
        handle.Interact();
        EngineLoop.RunFrames(60);
        Assert.Equal(Spell.None, m_game.Player.Data.Loadouts[0].Spells[2]);
        Assert.Equal("1-6-0-14-8", PhotonNetwork.player.customProperties["P2"]);
    }

    /// <summary>
    /// An EquipHandler with five text children, each named after and handed to the field of the
    /// same name.
    /// </summary>
    static EquipHandler Equipper(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        EquipHandler equip = go.AddComponent<EquipHandler>();
        foreach (string field in new[] { "m_itemGroupName", "m_itemName", "m_tooltip", "m_currency", "m_currencyIncrease" })
        {
            Set(equip, field, Child(go, field).AddComponent<TextMeshProUGUI>());
        }
        return equip;
    }

    [Fact]
    public void WardrobeChoosesCharacterOutfitAndMaskAndBuysWithDustOnlyWhenThereIsEnough()
    {
        UI_Mirus mirus = null;
        UI_Vanity vanity = null;
        EquipHandler outfits = null, masks = null;
        InteractableGameObject handle = null;
        InteractableText wardrobeButton = null;
        VanityWandHandler wandHandler = null;
        BootToWorkshop(() =>
        {
            Sound();
            MirrorWithMirus(out handle, ui =>
            {
                mirus = ui;
                vanity = mirus.GetComponent<UI_Vanity>();
                GameObject button = Child(mirus.transform.Find("Start").gameObject, "Wardrobe");
                button.AddComponent<BoxCollider>();
                // The Wardrobe button sits under the Mirus "Start" menu and points at the Wardrobe
                // menu; the InteractableText is read from the object rather than added.
                button.AddComponent<BtnMirusStart>().m_btnPointer = MirusMenuType.Wardrobe;
                wardrobeButton = button.GetComponent<InteractableText>();
                Set(wardrobeButton, "m_textComponent", button.AddComponent<TextMeshPro>());
                GameObject wardrobe = Child(mirus.gameObject, "Wardrobe");
                GameObject characterBase = Child(wardrobe, "CharacterBase");
                Child(characterBase, "Base");
                GameObject roller = Child(wardrobe, "Roller");
                VanityRoller vanityRoller = roller.AddComponent<VanityRoller>();
                Set(vanityRoller, "m_characterObject", characterBase);
                Set(vanityRoller, "m_cacheObject", Child(roller, "Cache"));
                Set(vanityRoller, "m_hollowCacheObject", Child(roller, "HollowCache"));
                GameObject wands = Child(roller, "Wands");
                wandHandler = wands.AddComponent<VanityWandHandler>();
                Set(vanityRoller, "m_wandHandlerObject", wands);
                Set(vanity, "m_characterBase", characterBase);
                Set(vanity, "m_vanityRoller", vanityRoller);
                Set(vanity, "m_outfitEquipper", outfits = Equipper(wardrobe, "Outfits"));
                Set(vanity, "m_maskEquipper", masks = Equipper(wardrobe, "Masks"));
                Set(vanity, "m_wandEquipper", Equipper(wardrobe, "Wands"));
                Set(vanity, "m_vanityBtns", new[] { Interactive<InteractableButton>(Child(wardrobe, "CharacterArrows")), Interactive<InteractableButton>(Child(wardrobe, "ItemArrows")) });
                Set(vanity, "m_vanityRotationBtns", new InteractableButton[0]);
            });
        });
        // The player opens the mirror and, once its start menu shows, presses Wardrobe.
        handle.Interact();
        // Opening the mirror animates the start menu in, so the press waits until the button is
        // shown and unlocked.
        Assert.True(EngineLoop.RunUntil(() => wardrobeButton.gameObject.activeInHierarchy && !wardrobeButton.InteractionLocked, 300));
        wardrobeButton.Interact();
        Assert.Equal(MirusMenuType.Wardrobe, mirus.m_currentMenuType);
        mirus.SetMirrorOptionsActive(MirusMenuType.Character);
        vanity.ScrollCharacter(true);
        // Each scroll moves to the next character, Weyman → Blau → Fennec, so two scrolls end on
        // Fennec.
        vanity.ScrollCharacter(true);       // Weyman, Blau, Fennec
        Assert.Equal(CharacterType.Fennec, vanity.CurrentCharacter);
        mirus.SetMirrorOptionsActive(MirusMenuType.CharacterOutfit);
        Assert.Equal(OutfitType.Fennec_1, vanity.CurrentOutfit);
        // The third of the five texts Equipper made, in its field order (the one handed to
        // m_tooltip), shows the outfit's price.
        TextMeshProUGUI price = outfits.GetComponentsInChildren<TextMeshProUGUI>(true)[2];
        Assert.Equal("250", price.text);

        // The player starts with 0 dust, so the 250-dust outfit is refused and nothing changes.
        outfits.EquipOrBuyOutfit();         // no dust: refused
        Assert.False(m_game.Player.OwnsOutfit(OutfitType.Fennec_1));
        Assert.Equal(0, m_game.Player.Data.VirtualCurrency);

        m_game.Player.AddVirtualCurrency(300);
        // With 300 dust the purchase goes through: 300 − 250 leaves 50.
        outfits.EquipOrBuyOutfit();         // bought
        Assert.True(m_game.Player.OwnsOutfit(OutfitType.Fennec_1));
        Assert.Equal(50, m_game.Player.Data.VirtualCurrency);
        Assert.True(EngineLoop.RunUntil(() => PlayFabStandIn.PendingCallbacks == 0, 60));
        // The saved unlocked list is the two entries a new player has, 0 and 1, followed by the
        // bought outfit.
        Assert.Contains("\"UnlockedOutfits\":[0,1," + (int)OutfitType.Fennec_1 + "]", PlayFabStandIn.LoggedIn.Data["UnlockedData"].Value);
        // The same call on an owned outfit equips it, setting the character and outfit and
        // publishing the outfit under "C1".
        outfits.EquipOrBuyOutfit();         // equipped
        Assert.Equal(CharacterType.Fennec, m_game.Player.Character);
        Assert.Equal(OutfitType.Fennec_1, m_game.Player.Outfit);
        Assert.Equal((int)OutfitType.Fennec_1, PhotonNetwork.player.customProperties["C1"]);

        mirus.SetMirrorOptionsActive(MirusMenuType.CharacterMask);
        vanity.ScrollMaskSkin(true);
        MaskType mask = vanity.CurrentMask;
        Assert.False(m_game.Player.OwnsMask(mask));
        // The 50 dust left is less than the mask costs, so the mask stays unowned and the balance
        // is unchanged.
        masks.EquipOrBuyMask();             // 50 dust is not enough for a mask
        Assert.False(m_game.Player.OwnsMask(mask));
        Assert.Equal(50, m_game.Player.Data.VirtualCurrency);

        // The wand menu shows the Classic wand, spawned from what Resources/Wands holds.
        mirus.SetMirrorOptionsActive(MirusMenuType.CharacterWand);
        Assert.Equal(WandType.Classic, vanity.CurrentWand);
        Renderer classic = Assert.Single(wandHandler.GetWands());
        Assert.Equal("Classic", classic.name);
        Assert.True(classic.gameObject.activeInHierarchy);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WardrobeShowsTheCacheOrTheCharacterAsThePlayerTurnsTheRoller(bool hasCache)
    {
        UI_Mirus mirus = null;
        UI_Vanity vanity = null;
        InteractableGameObject handle = null;
        InteractableText wardrobeButton = null;
        GameObject character = null, cache = null, hollowCache = null;
        BootToWorkshop(() =>
        {
            Sound();
            MirrorWithMirus(out handle, ui =>
            {
                mirus = ui;
                vanity = mirus.GetComponent<UI_Vanity>();
                GameObject button = Child(mirus.transform.Find("Start").gameObject, "Wardrobe");
                button.AddComponent<BoxCollider>();
                button.AddComponent<BtnMirusStart>().m_btnPointer = MirusMenuType.Wardrobe;
                wardrobeButton = button.GetComponent<InteractableText>();
                Set(wardrobeButton, "m_textComponent", button.AddComponent<TextMeshPro>());
                GameObject wardrobe = Child(mirus.gameObject, "Wardrobe");
                character = Child(wardrobe, "CharacterBase");
                Child(character, "Base");
                GameObject roller = Child(wardrobe, "Roller");
                VanityRoller vanityRoller = roller.AddComponent<VanityRoller>();
                Set(vanityRoller, "m_characterObject", character);
                Set(vanityRoller, "m_cacheObject", cache = Child(roller, "Cache"));
                Cache box = Child(cache, "Box").AddComponent<Cache>();
                Set(box, "m_animator", box.gameObject.AddComponent<Animator>());
                Set(box, "m_mirrusHandles", new InteractableGameObject[0]);
                Set(vanityRoller, "m_hollowCacheObject", hollowCache = Child(roller, "HollowCache"));
                GameObject wands = Child(roller, "Wands");
                wands.AddComponent<VanityWandHandler>();
                Set(vanityRoller, "m_wandHandlerObject", wands);
                Set(vanity, "m_characterBase", character);
                Set(vanity, "m_vanityRoller", vanityRoller);
                Set(vanity, "m_outfitEquipper", Equipper(wardrobe, "Outfits"));
                Set(vanity, "m_maskEquipper", Equipper(wardrobe, "Masks"));
                Set(vanity, "m_wandEquipper", Equipper(wardrobe, "Wands"));
                Set(vanity, "m_vanityBtns", new[] { Interactive<InteractableButton>(Child(wardrobe, "CharacterArrows")), Interactive<InteractableButton>(Child(wardrobe, "ItemArrows")) });
                Set(vanity, "m_vanityRotationBtns", new InteractableButton[0]);
            });
        });
        if (hasCache)
        {
            // The cache is granted before the mirror opens, so the wardrobe finds it when it first
            // shows.
            m_game.Player.AddLootCacheType(LootCacheType.Default);     // as a level-up awards it
        }

        handle.Interact();
        Assert.True(EngineLoop.RunUntil(() => wardrobeButton.gameObject.activeInHierarchy && !wardrobeButton.InteractionLocked, 300));
        wardrobeButton.Interact();
        Assert.Equal(MirusMenuType.Wardrobe, mirus.m_currentMenuType);
        if (hasCache)
        {
            // The wardrobe opens on the cache; the roller's arrow turns it to the character.
            Assert.True(cache.activeSelf);
            Assert.False(character.activeSelf);
            // Turning the roller one step moves from the cache to the character, swapping which of
            // the two is active.
            vanity.RotateVanitySelection(true);
            Assert.True(character.activeSelf);
            Assert.False(cache.activeSelf);
        }
        else
        {
            // Without a cache the wardrobe shows the character beside the hollow cache.
            Assert.True(character.activeSelf);
            Assert.False(cache.activeSelf);
            Assert.True(hollowCache.activeSelf);
        }
    }
}
