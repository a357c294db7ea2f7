/*
 * Keeps one persistent GameControl alive across scene loads and routes session-wide work through
 * it. Awake makes the first instance the singleton, finds the platform bridge and runs the
 * scene-entry logic for the starting scene. Later loads reach SceneLoaded through the sceneLoaded
 * event, which sets the static InMainMenu, InWorkshop and InBasement flags that Update, LeaveGame,
 * the pause handler and LoadCallback branch on. Leaving a match records time and rating, then
 * after a delay either loads the Workshop or quits. Saving and loading go through WandsSave by
 * delayed Invoke calls, and LoadCallback then routes the player onward from the menu or refreshes
 * the workshop spell UI.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using System.Linq;
using DeviceInternal = UnityEngine.SystemInfo;
using UnityEngine.CrashLog;
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine.VR;
using CrashLog = UnityEngine.CrashLog;

/* ---- Detailed Class Information ---- *
 *   GameControl is the persistent controller for the whole session. It tracks time spent in each area,
 *    matches played, unlocked spells and wands, and the player's rating. Has a centralized function that
 *    returns to the workshop and handles saving and loading.
 */

[RequireComponent(typeof(AudioListener))]
public class GameControl : MonoBehaviour
{
    public ProfilingController m_profileControl;
    [SerializeField]
    private AudioSource m_loadSource;

    /// <summary>
    /// When set, LeaveGame sends the player to the spectator menu and AccountIDFetchComplete skips
    /// loading achievements, leaderboards and saves.
    /// </summary>
    public bool m_spectator;
    public bool m_practiceEnabled;

    #region Private Variables
    private ServerBridge m_serverBridge;
    private WandsVOIP m_voip;
    private WandsLeaderboards m_leaderboards;
    private WandsAchievements m_achievements;
    #endregion

    #region Public Properties
    /// <summary>
    /// Set by the first Awake and not cleared in this class; any later instance that wakes destroys
    /// its own GameObject.
    /// </summary>
    protected static GameControl sm_instance = null;
    public static GameControl Instance
    {
        get
        {
            return sm_instance;
        }
    }

    /// <summary>
    /// Resolved from this GameObject on first access and cached; it stays null if no such component
    /// exists, which is why SceneLoaded checks it before use.
    /// </summary>
    public ServerBridge ServerBridge
    {
        get
        {
            if (m_serverBridge == null)
                m_serverBridge = GetComponent<ServerBridge>();

            return m_serverBridge;
        }
    }
    /// <summary>
    /// This getter and the next two search child objects rather than this one, caching the first
    /// match found.
    /// </summary>
    public WandsVOIP VoIP
    {
        get
        {
            if (m_voip == null)
                m_voip = GetComponentInChildren<WandsVOIP>();

            return m_voip;
        }
    }
    public WandsLeaderboards Leaderboards
    {
        get
        {
            if (m_leaderboards == null)
                m_leaderboards = GetComponentInChildren<WandsLeaderboards>();

            return m_leaderboards;
        }
    }
    public WandsAchievements Achievements
    {
        get
        {
            if (m_achievements == null)
                m_achievements = GetComponentInChildren<WandsAchievements>();

            return m_achievements;
        }
    }

    /// <summary>
    /// Reads the "MO" pref that ToggleMusic writes; with nothing saved it reports true.
    /// </summary>
    public bool MusicEnabled
    {
        get { return WandsSave.GetBoolPref("MO", defaultValue: true); }
    }

    /// <summary>
    /// Set when the session began in the Workshop, or when it began in the main menu and later
    /// reached the Workshop.
    /// </summary>
    public bool StartedFromCrib { get; private set; }
    public bool StartedFromMenu { get; set; }
    public int MatchesPlayed { get; set; }
    /// <summary>
    /// Per-session seconds: Update adds frame time to CribTime and BasementTime, while MatchTime
    /// grows in LeaveGame by whole seconds of room time.
    /// </summary>
    public float CribTime { get; private set; }
    public float BasementTime { get; private set; }
    public float MatchTime { get; private set; }
    public float CribTimeTotal { get; private set; }
    public float BasementTimeTotal { get; private set; }
    public float MatchTimeTotal { get; private set; }
    #endregion

    #region Static Properties

    public static AudioListener AudioListener { get; private set; }

    public static PlatformBridge Platform
    {
        get { return sm_platform; }
    }

    public static string DeviceID
    {
        // Keeps only the first 24 characters of the device identifier.
        get { return DeviceInternal.deviceUniqueIdentifier.Remove(24).Normalize(); }
    }
    public static DateTime LastSaveDate { get; set; }
    public static DateTime LastSaveDateWin { get; set; }

    public static bool InMainMenu { get; private set; }
    public static bool InWorkshop { get; private set; }
    public static bool InBasement { get; private set; }
    public static bool IsSinglePlayer
    {
        get
        {
            return SceneManagerHelper.ActiveSceneName.Contains("SinglePlayer");
        }
    }

    public static List<Spells> UnlockedSpells
    {
        get { return SpellInfo.GetUnlockedSpells(); }
    }
    public static bool AllSpellsUnlocked
    {
        // Compares against the enum size minus one, matching UnlockAllSpells, which never unlocks
        // the value 0; with five enum values, four unlocked spells count as all.
        get { return UnlockedSpells.Count == Enum.GetValues(typeof(Spells)).Length - 1; }
    }
    public static List<WandTypes> UnlockedWands
    {
        get { return WandManager.GetUnlockedWands(); }
    }

    public static int MatchesPlayedTotal { get; set; }
    public static int MatchesWonTotal { get; set; }
    public static int RelicDust { get; set; }

    public static int CharacterIndex
    {
        get { return WandsSave.GetIntPref("CI", defaultValue: 0); }
        // The value is clamped to 0..2 before it is stored locally as "CI" and published as player
        // property "CH", so 5 is saved as 2 and -1 as 0.
        set
        {
            WandsSave.SetPlayerPref("CI", Mathf.Clamp(value, 0, 2));
            PlayerProperty.SetPlayerProperty("CH", Mathf.Clamp(value, 0, 2));
        }
    }
    #endregion

    #region Private Properties
    private static PlatformBridge sm_platform;
    #endregion

    /// <summary>
    /// Unity runs Awake before OnEnable, so sm_platform is already set here. When no logged-in user
    /// can be fetched, the account-dependent loading in AccountIDFetchComplete runs at once.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += SceneLoaded;
        if (Platform.Type == PlatformTypes.Oculus)
            ((OculusBridge)Platform).CheckEntitlement();
        if (!Platform.CanGetLoggedInUser())
            AccountIDFetchComplete();
    }
    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }
    /// <summary>
    /// Schedules a final save and reports this session's totals when the controller is torn down.
    /// </summary>
    private void OnDestroy()
    {
        WaitThenSave(0.0f);
        SendData();
    }
    private void SendData()
    {
        // Folds this session's matches into the running total, so SendData must run only once per
        // session or those matches are counted twice.
        MatchesPlayedTotal += MatchesPlayed;

        var eventData = new Dictionary<string, object>()
        {
            { "crib-time", Mathf.CeilToInt(CribTime) },
            { "basement-time", Mathf.CeilToInt(BasementTime) },
            { "matches-played", MatchesPlayed },
            { "matches-played-total", MatchesPlayedTotal },
            { "session-time", CribTime + BasementTime + MatchTime },
            { "game-time-total", CribTimeTotal + BasementTimeTotal + MatchTimeTotal }
        };
        WandsAnalytics.RaiseAnalyticsEvent("GameData", eventData);
    }

    /// <summary>
    /// Runs for every scene load and once from Awake for the starting scene. It stops the loading
    /// sound and recomputes the three location flags. In the Workshop it also re-enables audio,
    /// reloads spell slot relics, checks the network version with the server and reloads
    /// achievements.
    /// </summary>
    private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        ToggleLoadSource(false);
        string sceneName = scene.name;
        InMainMenu = string.Equals(sceneName, "MainMenu");
        InWorkshop = string.Equals(sceneName, "Workshop");
        InBasement = string.Equals(sceneName, "Basement");

        if (InWorkshop)
        {
            AudioListener.enabled = true;

            if (UI_WorkshopDebug.Instance != null)
                UI_WorkshopDebug.Instance.DebugAccountID(!string.IsNullOrEmpty(Platform.EncryptionID) ? Platform.EncryptionID : string.Empty);
            if (SpellSelectUI.Instance != null)
            {
                foreach (var slot in SpellSelectUI.Instance.AllSpellSlots)
                    slot.WaitThenLoadRelics();
                SpellSelectUI.Instance.AwaitLoad();
            }
            if (ServerBridge != null)
                ServerBridge.GetTextFromServer(global::ServerBridge.ServerCommands.NetworkVersion, NetworkMain.Instance.VerifyNetworkVersion);
            // A session that started in the main menu counts as crib-started from its first
            // Workshop visit.
            if (StartedFromMenu)
            {
                StartedFromCrib = true;
            }

            Achievements.LoadAchievements();
        }
    }

    void Awake()
    {
        // Only the first instance initialises. AudioListener is fetched before SceneLoaded is
        // called because the Workshop branch of SceneLoaded enables it.
        if (sm_instance == null)
        {
            sm_instance = this;
            DontDestroyOnLoad(gameObject);
            sm_platform = Instance.gameObject.GetComponentInChildren<PlatformBridge>(includeInactive: false);
            Platform.InitializeCore();
            CrashReporting.Init("YOUR_CRASH_REPORTING_PROJECT_ID", string.Format("{0}_{1}", "1.1.02", Platform.Type), DeviceID);
            AudioListener = GetComponent<AudioListener>();
            MatchesPlayed = 0;
            // The starting scene was loaded before the sceneLoaded subscription in OnEnable
            // existed, so its entry logic is run by hand here.
            SceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
            if (InWorkshop)
                StartedFromCrib = true;
            else if (InMainMenu)
                StartedFromMenu = true;
        }
        else if (sm_instance != this)
            Destroy(gameObject);
    }

    private void Start()
    {
        // Fetches the friend list one second later, calling the platform bridge method by name.
        if (Platform.IsInitialized)
            Platform.Invoke("GetLoggedInFriends", 1.0f);
    }
    /// <summary>
    /// Adds frame time only to the area the player is currently in; match scenes are not counted
    /// here.
    /// </summary>
    private void Update()
    {
        if (InWorkshop)
            CribTime += Time.deltaTime;
        else if (InBasement)
            BasementTime += Time.deltaTime;
    }
    public void ToggleLoadSource(bool active)
    {
        if (m_loadSource == null)
            return;

        if (active)
            m_loadSource.Play();
        else
            m_loadSource.Stop();
    }

    /// <summary>
    /// Spectators go straight to the spectator menu, and calls made from the Workshop do nothing.
    /// Otherwise room time is added to MatchTime and a LeftGame event is raised. The chosen exit
    /// then runs after waitTime seconds: quitting when leaveGame is true, the Workshop otherwise.
    /// </summary>
    public void LeaveGame(float waitTime, bool leaveGame = false)
    {
        if (m_spectator)
        {
            CancelInvoke(); //Prevents invoke by GetText in ServerBridge in ReturnToRoom
            LevelLoader.Instance.LoadLevel("SpectatorMenu");
            return;
        }

        if (InWorkshop)
            return;

        MatchTime += Mathf.CeilToInt(SceneControl.Instance.CurrentRoomTime);

        var eventData = new Dictionary<string, object>()
        {
            { "level", SceneManagerHelper.ActiveSceneName },
            { "match-time", Mathf.CeilToInt(SceneControl.Instance.CurrentMatchTime) },
            { "connected", NetworkUtils.ConnectedToGame }
        };
        WandsAnalytics.RaiseAnalyticsEvent("LeftGame", eventData);

        // Leaving a started match takes 24 from "EL" (1000 becomes 976), writes the result to the
        // leaderboard and delays the exit one second longer, so a waitTime of 2 becomes 3.
        if (SceneControl.Instance != null && SceneControl.Instance.MatchStarted)
        {
            int newScore = (int)PlayerProperty.GetPlayerProperty("EL") - 24;
            UpdateELO(Mathf.Clamp(newScore, 0, newScore), writeToLeaderboards: true);
            waitTime += 1.0f;
        }

        if (leaveGame)
            Invoke("ReturnToRoom", waitTime);
        else
            Invoke("ReturnToLobby", waitTime);
    }
    /// <summary>
    /// Cancels only a pending ReturnToLobby; a pending ReturnToRoom still runs.
    /// </summary>
    public void StayInGame()
    {
        CancelInvoke("ReturnToLobby");
    }

    /// <summary>
    /// Disconnects voice, cancels every pending Invoke on this component, leaves the Oculus social
    /// room when on Oculus, then loads the Workshop.
    /// </summary>
    private void ReturnToLobby()
    {
        if (VoIP != null)
            VoIP.Disconnect();

        CancelInvoke(); //Prevents Post-leave messages from working
        if (Platform.Type == PlatformTypes.Oculus)
            ((OculusBridge)Platform).LeaveSocialRoom();
        LevelLoader.Instance.LoadLevel("Workshop");
    }
    private void ReturnToRoom()
    {
        CancelInvoke();
        Application.Quit();
    }

    /// <summary>
    /// Keeps RelicDust within 0..2000: 1500 plus 800 gives 2000, and 300 minus 500 gives 0.
    /// </summary>
    public void ChangeMoney(int changeAmount)
    {
        RelicDust = Mathf.Clamp(RelicDust + changeAmount, 0, 2000);
    }

    /// <summary>
    /// The cost is read before UnlockNewSpell advances progression, so the player pays the price
    /// for this spell and not the next one. Completing the set raises AllUnlocked, lifts the
    /// poster's character limit when in the Workshop, and unlocks ACH_CRAFTSMAN.
    /// </summary>
    public void UnlockSpell(Spells spell)
    {
        ChangeMoney(-ProgressionController.GetCostOfNextSpell());
        ProgressionController.UnlockNewSpell();
        UnlockedSpells.Add(spell);
        if (AllSpellsUnlocked)
        {
            WandsAnalytics.RaiseAnalyticsEvent("AllUnlocked", new Dictionary<string, object>() { { "matches-played-total", MatchesPlayedTotal }, { "game-time-total", CribTimeTotal + BasementTimeTotal + MatchTimeTotal }, { "spell-last", spell.ToString() } });
            if (InWorkshop)
                FindObjectOfType<CharacterSelectPoster>().SetMaxCharacters();

            Achievements.UnlockAchievement(WandsAchievements.WandsAchievement.ACH_CRAFTSMAN);
        }
        WaitThenSave(0.01f);
    }
    public void UnlockWand(WandTypes wand)
    {
        // The wand price equals the RelicDust cap, and ChangeMoney clamps at 0, so the unlock goes
        // ahead even when the player holds less.
        ChangeMoney(-2000);
        UnlockedWands.Add(wand);
        // Fires only when the count is exactly three after this wand is added.
        if (UnlockedWands.Count == 3)
            Achievements.UnlockAchievement(WandsAchievements.WandsAchievement.ACH_WANDS);
        WaitThenSave(0.01f);
    }

    /// <summary>
    /// Walks every enum value except 0. Each spell not yet held is unlocked and charged for, and
    /// the workshop selector is updated when in the Workshop.
    /// </summary>
    public void UnlockAllSpells()
    {
        foreach (var spell in Enum.GetValues(typeof(Spells)))
        {
            if (!UnlockedSpells.Contains((Spells)spell) && (int)spell != 0)
            {
                UnlockSpell((Spells)spell);
                if (InWorkshop)
                    SpellSelectUI.Instance.UnlockSpell((Spells)spell);
            }
        }
    }

    /// <summary>
    /// In the Workshop, pausing hides the mirror and the spell selection, and resuming without an
    /// account ID retries the login. In a match, behaviour depends on whether the game is over.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (InWorkshop)
        {
            if (pauseStatus)
            {
                Mirror.Instance.SetMirrorActive(false);
                SpellSelectUI.Instance.SetSpellSelectionActive(false, false, false);
            }
            else if (string.IsNullOrEmpty(Platform.AccountID))
                Platform.CanGetLoggedInUser(false);
        }
        else
        {
            if (SceneControl.Instance != null)
            {
                if (SceneControl.Instance.GameOver)
                {
                    if (pauseStatus)
                    {
                        // When the match is over, pausing leaves the room. SendOutgoingCommands
                        // flushes the message now instead of waiting for the next network update,
                        // which may not come while the app is paused.
                        PhotonNetwork.LeaveRoom();
                        PhotonNetwork.networkingPeer.SendOutgoingCommands();
                    }
                }
                else
                {
                    // During play, opponents are told of the pause or resume through an RPC,
                    // flushed at once for the same reason.
                    SceneControl.Instance.photonView.RPC("PunSetOpponentPaused", PhotonTargets.Others, pauseStatus);
                    PhotonNetwork.networkingPeer.SendOutgoingCommands();
                }
            }
        }
    }

    /// <summary>
    /// Daydream quits without asking. In the Workshop on GearVR the platform quit dialog is shown.
    /// In a match, the end menu is closed, any spell cast is aborted, input is reset and the
    /// in-game menu is opened.
    /// </summary>
    public void ShowConfirmQuitMenu()
    {
        if (Platform.Type == PlatformTypes.Daydream)
        {
            Application.Quit();
            return;
        }

        if (InWorkshop)
        {
            switch (Platform.Type)
            {
                case PlatformTypes.GearVR:
                    OVRManager.PlatformUIConfirmQuit();
                    break;
                case PlatformTypes.Daydream:
                    break;
            }
        }
        else
        {
            if (SceneControl.Instance != null)
            {
                if (SceneControl.Instance.HUD.IsEndMenuActive)
                    SceneControl.Instance.HUD.SetEndMenuActive(false, HUD.EndStates.Close);

                PlayerControl lp = SceneControl.Instance.LocalPlayer;
                if (lp != null)
                {
                    if (lp.Wand != null)
                    {
                        lp.Wand.UI.ResetUI();
                        lp.Wand.ActiveSpell.AbortSpellCasting();
                    }
                    lp.ResetInput = true;
                }
                SceneControl.Instance.HUD.DisableNotification(true);
                SceneControl.Instance.HUD.Menu.ToggleMenu(true, null);
            }
        }
    }

    public void ShowGlobalMenu()
    {
        switch (Platform.Type)
        {
            case PlatformTypes.GearVR:
                OVRManager.PlatformUIGlobalMenu();
                break;
            case PlatformTypes.Daydream:
                break;
        }
    }

    /// <summary>
    /// Runs once the account is known, or immediately from OnEnable when no user can be fetched.
    /// Showcase builds unlock every spell and go straight to LoadCallback without reading a save.
    /// Otherwise the save is loaded in the main menu or the Workshop, and in the Workshop the
    /// blackboard also shows the account ID.
    /// </summary>
    public void AccountIDFetchComplete()
    {
        if (m_spectator)
            return;

        Achievements.LoadAchievements();
        Leaderboards.Load();
        if (NetworkMain.IsShowcaseBuild)
        {
            UnlockAllSpells();
            LoadCallback();
        }
        else if (InMainMenu)
            LoadNow();
        else if (InWorkshop)
        {
            LoadNow();
            if (UI_Blackboard.Instance != null)
                UI_Blackboard.Instance.UpdateAccountID(Platform.AccountID);
        }
    }

    #region Save/Load
    /// <summary>
    /// Saves and loads are deferred through Invoke by method name, so a CancelInvoke with no
    /// argument, as in LeaveGame or ReturnToLobby, also drops a pending save or load.
    /// </summary>
    public void WaitThenSave(float timeToWait)
    {
        Invoke("SaveNow", timeToWait);
    }
    private void SaveNow()
    {
        // Showcase builds never write the save, and LoadNow below never reads it for them.
        if (!NetworkMain.IsShowcaseBuild)
            WandsSave.Save();
    }

    public void WaitThenLoad(float timeToWait)
    {
        Invoke("LoadNow", timeToWait);
    }

    private void LoadNow()
    {
        if (!NetworkMain.IsShowcaseBuild)
            WandsSave.Load(LoadCallback);
    }

    private void LoadCallback()
    {
        if (InMainMenu)
        {
            // From the main menu, the three match launch types go straight to the Workshop. Joined
            // loads four loadouts and then either goes to the Workshop on Daydream or coordinates
            // a launch into the current Oculus room.
            switch (Platform.LaunchType)
            {
                case MatchmakingResultType.QuickMatch:
                case MatchmakingResultType.DirectedMatch:
                case MatchmakingResultType.WitAsSubject:
                    ((NetworkMenu)NetworkMain.Instance).SetLevelToLoad("Workshop");
                    break;
                case MatchmakingResultType.Joined:
                    for (int i = 0; i < 4; ++i)
                        WandManager.LoadLoadout(i);

                    if (Platform.Type == PlatformTypes.Daydream)
                        ((NetworkMenu)NetworkMain.Instance).SetLevelToLoad("Workshop");
                    else
                    {
                        var o = (OculusBridge)Platform;
                        if (o.RoomUsersList != null)
                        {
                            // Fills the two player slots from the room list, falling back to this
                            // account and "Opponent": a one-user list gives [first user,
                            // "Opponent"], and an empty list gives [account ID, "Opponent"].
                            int length = o.RoomUsersList.Length;
                            ((NetworkMenu)NetworkMain.Instance).CoordinateLaunch(o.CurrentRoomID.ToString(), new string[] { length > 0 ? o.RoomUsersList[0] : o.AccountID, length > 1 ? o.RoomUsersList[1] : "Opponent" });
                        }
                        else
                            ((NetworkMenu)NetworkMain.Instance).CoordinateLaunch(o.CurrentRoomID.ToString(), new string[] { o.AccountID, "Opponent" });
                    }
                    break;
            }
        }
        else if (InWorkshop)
        {
            SpellSelectUI.Instance.LoadSpellSelection();
            SpellSelectUI.Instance.AwaitLoad();
        }

        // Internal connections get 2000 RelicDust on every load. When only one wand is held they
        // also get the Inductor wand, and UnlockWand then spends that 2000.
        if (NetworkMain.ConnectionType == NetworkMain.ConnectionTypes.Internal)
        {
            ChangeMoney(2000);
            if (UnlockedWands.Count == 1)
                UnlockWand(WandTypes.Inductor);
        }
    }
    #endregion

    /// <summary>
    /// Sets "EL" on the local Photon player; with writeToLeaderboards it also writes the score to
    /// the platform leaderboard and reloads the leaderboards.
    /// </summary>
    public void UpdateELO(int newScore, bool writeToLeaderboards = false)
    {
        PlayerProperty.SetPlayerProperty("EL", newScore, PhotonNetwork.player);
        if (writeToLeaderboards)
        {
            Platform.WriteLeaderboardEntry(newScore);
            Leaderboards.Load();
        }
    }
    /// <summary>
    /// Finds every entry whose OculusID equals this account and copies its score to "EL" and its
    /// rank to "RK", optionally writing the score back; the long score is narrowed to int.
    /// </summary>
    public void UpdateELO(LeaderboardEntryList entries, bool write = false)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            string OculusID = entries[i].User.OculusID;
            if (OculusID == Platform.AccountID)
            {
                long score = entries[i].Score;
                PlayerProperty.SetPlayerProperty("EL", (int)score, PhotonNetwork.player);
                PlayerProperty.SetPlayerProperty("RK", entries[i].Rank, PhotonNetwork.player);
                if (write)
                    Platform.WriteLeaderboardEntry((int)score);
            }
        }
    }

    public void ToggleMusic(bool active)
    {
        WandsSave.SetPlayerPref("MO", active);
    }

    /// <summary>
    /// Writes to the first debug target present: the main menu logo, then the crib controller, then
    /// the local player's wielder.
    /// </summary>
    public void PrintDebug(string msg, bool includeMainMenu = false)
    {
        if (MainMenuLogo.Instance != null)
            MainMenuLogo.Instance.WriteDebug(msg);
        else if (CribController.Instance != null)
            CribController.Instance.WriteDebug(msg);
        else if (SceneControl.Instance != null && SceneControl.Instance.LocalPlayer != null)
            SceneControl.Instance.LocalPlayer.Wielder.WriteDebug(msg);
    }

    private void DebugControlsUpdate()
    {
    }
}
