/*
 * Keeps one game-wide object alive across scenes and ties the platform layer, cloud saving, player
 * data, voice chat and scene flow together. Awake keeps the first instance and destroys later
 * copies, and Start resolves the platform, sets the language and, when no platform user can be
 * fetched, builds a fallback account ID. Account setup is a callback chain: AccountIDFetchComplete
 * creates the Player and save manager, may wait on the EULA, logs in to the cloud, may merge two
 * cloud accounts on GearVrPlatform, loads the rating and leaderboards, and finally picks the first
 * level in LoadCallback. Scene loads set static flags that many members branch on.
 */
using Assets.Scripts.Audio;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.PlayFab;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.SaveLoad;
using Assets.Scripts.Season;
using Assets.Scripts.Settings;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using I2.Loc;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    [RequireComponent(typeof(AudioListener))]
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Used by AccountIDFetchFailed as both user name and user ID when running in the editor on
        /// a platform type without the PC flag.
        /// </summary>
        [Header("Debug")]
        public string DebugUserId = "DefaultUser";

        /// <summary>
        /// Set by the first Awake to run; every later GameControl sees it set and destroys its own
        /// object.
        /// </summary>
        protected static GameControl sm_instance;

        [SerializeField]
        private LoadSfx m_loadSfx;
        [SerializeField]
        private AudioSource m_loadAudioSource;

        [SerializeField]
        private bool m_practiceEnabled;

        /// <summary>
        /// Creates the platform object on demand; see the Platform property.
        /// </summary>
        [Header("Platform")]
        [SerializeField]
        private PlatformHandler m_platformHandler;
        [SerializeField]
        private WandsLeaderboards m_leaderboards;

        /// <summary>
        /// Both assigned in AccountIDFetchComplete and null until then, so the login, save,
        /// migration and leaderboard calls below depend on that method having run first.
        /// </summary>
        private ICloudManager m_cloudManager;
        private SaveManager m_saveManager;
        /// <summary>
        /// Cached by the ServerBridge property, which looks it up with GetComponent on first use.
        /// </summary>
        private ServerBridge m_serverBridge;

        private bool m_hasInitialized = false;
        private bool m_applicationPaused = false;

        private WandsLanguageController m_languageController;
        private LobbyArenaControl m_lobbyArenaHandler;

        public static GameControl Instance { get { return sm_instance; } }

        /// <summary>
        /// Loaded from Resources in Awake; the version, connection-type and Platform getters read
        /// it, so none of them work before Awake has run.
        /// </summary>
        public WandsBuildSettings BuildSettings { get; private set; }

        public ConnectionType ConnectionType { get { return BuildSettings.ConnectionType; } }
        /// <summary>
        /// Parses the build settings string on every call and returns a new Version each time, so
        /// callers that compare often may want to keep the result.
        /// </summary>
        public Version GameVersion { get { return new Version(BuildSettings.GameVersion); } }
        public string NetworkVersion { get { return BuildSettings.NetworkVersion; } }
        public string PlayfabClientVersion { get { return BuildSettings.PlayfabVersion; } }

        public Player.Player Player { get; set; }
        public AudioListener AudioListener { get; private set; }

        public bool IsGamePaused
        {
            get
            {
                // Reports false when no PauseController exists, for example in scenes without one.
                var pauseController = PunSingleton<PauseController>.Instance;
                return pauseController?.IsGamePaused ?? false;
            }
        }

        public ServerBridge ServerBridge
        {
            get
            {
                // Resolved once and cached; the scene-load handler checks it for null before
                // asking the server for the network version.
                if (m_serverBridge == null)
                    m_serverBridge = GetComponent<ServerBridge>();
                return m_serverBridge;
            }
        }
        public LobbyArenaControl LobbyArenaControl
        {
            get
            {
                // Adds a new component on first access instead of searching for an existing one,
                // and caches it for later calls.
                if (m_lobbyArenaHandler == null)
                    m_lobbyArenaHandler = gameObject.AddComponent<LobbyArenaControl>();
                return m_lobbyArenaHandler;
            }
        }

        public WandsLeaderboards Leaderboards
        {
            get
            {
                // A value set in the inspector is kept; only when it is empty is the first
                // WandsLeaderboards found in the children used.
                if (m_leaderboards == null)
                    m_leaderboards = GetComponentInChildren<WandsLeaderboards>();
                return m_leaderboards;
            }
        }

        public bool PracticeEnabled { get { return m_practiceEnabled; } }

        /// <summary>
        /// These settings live in WandsSave preferences: MusicEnabled and
        /// PositionalTrackingOpponentEnabled default to true, and ControlScheme defaults to
        /// WandInput.Wand when nothing has been stored.
        /// </summary>
        public bool MusicEnabled { get { return WandsSave.GetBoolPref("MO", true); } }
        public bool PositionalTrackingOpponentEnabled { get { return WandsSave.GetBoolPref("PTO", true); } }
        public WandInput ControlScheme { get { return (WandInput)(WandsSave.GetIntPref("CS", (int)WandInput.Wand)); } }
        /// <summary>
        /// Invite features are detected by whether the platform implements IPlatformFriendInvite;
        /// without it these report false.
        /// </summary>
        public bool IsPlayerInSocialRoom { get { return (this.Platform as IPlatformFriendInvite)?.InRoom ?? false; } }
        public bool HasInviteSupport { get { return (this.Platform as IPlatformFriendInvite) != null; } }

        /// <summary>
        /// Becomes true on the first Workshop load after the main menu (see SceneLoaded), or in
        /// Start when the Workshop flag is already set.
        /// </summary>
        public bool StartedFromCrib { get; private set; }
        public bool StartedFromMenu { get; set; }

        public Platform.Platform Platform
        {
            get
            {
                // The platform object is created lazily from the build settings the first time
                // anything asks for it, so this getter needs BuildSettings loaded and
                // m_platformHandler assigned.
                if (m_platformHandler.Bridge == null)
                    m_platformHandler.InstantiatePlatformObject(BuildSettings.Platform);
                return m_platformHandler.Bridge;
            }
        }

        /// <summary>
        /// Keeps the first 24 characters of the device identifier and applies Unicode normalization
        /// to them.
        /// </summary>
        public static string DeviceID { get { return SystemInfo.deviceUniqueIdentifier.Remove(24).Normalize(); } }

        public static bool InMainMenu { get; private set; }
        public static bool InWorkshop { get; private set; }
        public static bool InBasement { get; private set; }

        public static int CharacterIndex
        {
            get { return WandsSave.GetIntPref("CI", 0); }
            set
            {
                // Values are clamped to 0..2 before saving locally and publishing as a network
                // player property, so 5 is stored as 2 and -1 as 0.
                WandsSave.SetPlayerPref("CI", Mathf.Clamp(value, 0, 2));
                PlayerProperty.SetPlayerProperty("C0", Mathf.Clamp(value, 0, 2));
            }
        }

        #region Unity Methods

        // Called when the object becomes enabled and active.
        private void OnEnable()
        {
            // The handler is added here and removed in OnDisable, so a duplicate that Awake
            // destroys also drops its handler when it is disabled.
            SceneManager.sceneLoaded += this.SceneLoaded;
        }

        // Called when the object becomes disabled or inactive.
        private void OnDisable()
        {
            SceneManager.sceneLoaded -= this.SceneLoaded;
        }

        /// <summary>
        /// Runs on every scene load. The scene flags are exact name matches, so a scene with any
        /// other name clears all three. In the Workshop branch Player must already have been
        /// created by AccountIDFetchComplete.
        /// </summary>
        private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            var sceneName = scene.name;
            InMainMenu = string.Equals(sceneName, "MainMenu");
            InWorkshop = string.Equals(sceneName, "Workshop");
            InBasement = string.Equals(sceneName, "Basement");

            // The load sound source is active only while the main menu is loaded.
            ToggleLoadSource(InMainMenu);

            if (InMainMenu)
            {
                // Marks that the player came through the menu; the next Workshop load turns this
                // into StartedFromCrib.
                StartedFromMenu = true;
            }
            else if (InWorkshop)
            {
                //Unlock spells and wands based on the player's level so that everyone has access when the match is done.
                Player.UnlockLoadoutsByLevel(Player.Data.LevelData.Level);
                // Shows the platform encryption ID, or an empty string when none is set, on the
                // workshop debug panel when one exists.
                if (UI_WorkshopDebug.Instance != null)
                    UI_WorkshopDebug.Instance.DebugAccountID(string.IsNullOrEmpty(Platform.EncryptionID) ? string.Empty : Platform.EncryptionID);

                //Loads spell relics
                if (SpellSelectUI.Instance != null)
                {
                    // Each spell slot reloads its relic; null entries in the slot list are
                    // skipped.
                    for (int i = 0; i < SpellSelectUI.Instance.AllSpellSlots.Count; i++)
                    {
                        var slot = SpellSelectUI.Instance.AllSpellSlots[i];
                        if (slot != null)
                            slot.LoadRelic();
                    }
                }

                if (ServerBridge != null)
                {
                    // Requests the server's network version and hands the reply to NetworkMain for
                    // checking.
                    ServerBridge.GetTextFromServer(ServerBridge.ServerCommands.NetworkVersion, NetworkMain.Instance.VerifyNetworkVersion);
                }

                // Runs only on the first Workshop load after the menu, so later Workshop loads
                // leave StartedFromCrib as it is and StartedFromMenu stays false.
                if (StartedFromMenu)
                {
                    StartedFromCrib = true;
                    StartedFromMenu = false;
                }
            }
        }

        /// <summary>
        /// Keeps the first instance alive across scene loads. The build settings are loaded before
        /// anything can read the Platform or version getters.
        /// </summary>
        private void Awake()
        {
            if (sm_instance == null)
            {
                sm_instance = this;
                BuildSettings = Resources.Load<WandsBuildSettings>("WandsBuildSettings");
                DontDestroyOnLoad(gameObject);
                AudioListener = GetComponent<AudioListener>();

                m_languageController = GetComponent<WandsLanguageController>();
            }
            else if (sm_instance != this)
            {
                // A second GameControl coming from a later scene removes its whole game object,
                // leaving the first instance in charge.
                Destroy(gameObject);
            }
        }

        // Use this for initialization
        private void Start()
        {
            // Covers starting with the Workshop flag already set, which SceneLoaded on its own
            // would not mark as StartedFromCrib.
            if (InWorkshop)
            {
                StartedFromCrib = true;
            }

            // Friends are only fetched when the platform reports that it has already initialized.
            if (Platform.HasInitialized)
            {
                Platform.GetLoggedInFriends();
            }

            //Set desired language after any log in/ platform client startup stuff,
            //since it may take a frame to assert the language to the platform varies, and that can reset the language.
            //Or, we could potentually see a frame full of text in the desired language, then to the actual saved language.
            m_languageController.SetStartLanguage(Platform);

            // The condition short-circuits, so CanGetLoggedInUser is only asked on non-showcase,
            // non-trailer builds. In both fallback cases the device identifier becomes the user ID
            // passed into the account chain.
            if (NetworkMain.IsExpectedConnectionType(ConnectionType.Showcase, ConnectionType.Trailer) || !Platform.CanGetLoggedInUser())
            {
                //Can't get logged in user, request one now
                AccountIDFetchFailed(Platform.Type, SystemInfo.deviceUniqueIdentifier);
            }
        }

        // Update is called once per frame
        private void Update()
        {
        }

        #endregion

        #region Player

        /// <summary>
        /// Checked in priority order: the EULA screen's player control, then the workshop player,
        /// then the networked local player. The EULA and local-player paths fall back to
        /// AimInput.Head when no aim is found.
        /// </summary>
        public AimInput GetInputAim()
        {
            if (EulaController.Instance != null)
                return EulaController.Instance.PlayerControl.Aim?.AimInput ?? AimInput.Head;
            else if (PlayerControl.InstanceInWorkshop != null)
                return PlayerControl.InstanceInWorkshop.Aim.AimInput;
            else
                return PlayerManager.Instance.LocalPlayer?.Aim?.AimInput ?? AimInput.Head;
        }

        /// <summary>
        /// Falls back to English when there is no language controller; GetNextLanguage instead
        /// returns null in that case and SetLanguage does nothing.
        /// </summary>
        public Language GetCurrentLanguage()
        {
            return m_languageController?.GetLanguage() ?? Language.English;
        }

        public void SetLanguage(Language language)
        {
            if (m_languageController == null)
                return;
            m_languageController.SetLanguage(language);
        }

        public string GetNextLanguage(bool setLanguage)
        {
            return m_languageController?.GetNextLanguage(setLanguage);
        }

        public WandGrip GetWandGrip()
        {
            // Defaults to Tripod when no grip has been saved.
            return (WandGrip)(WandsSave.GetIntPref("WG", (int)WandGrip.Tripod));
        }

        public WandGrip ToggleWandGrip()
        {
            // Any stored value other than Tripod switches to Tripod, so with no saved value the
            // first toggle gives Barrel. The new grip is saved and then applied to whichever
            // player object exists.
            var grip = GetWandGrip() == WandGrip.Tripod ? WandGrip.Barrel : WandGrip.Tripod;

            WandsSave.SetPlayerPref("WG", (int)grip);

            if (PlayerControl.InstanceInWorkshop != null)
            {
                PlayerControl.InstanceInWorkshop.Aim.SetWandGrip(grip);
            }
            else
            {
                PlayerManager.Instance.LocalPlayer?.Aim.SetWandGrip(grip);
            }

            return grip;
        }

        /// <summary>Valid for Daydream or PC Platforms. Toggles between Primary hand as right (default) or left. Not used on Rift</summary>
        public void TogglePrimaryHand()
        {
            // The pref defaults to true, so the first toggle stores false. SetInputMethod then
            // runs on the active player so its input reads the new value.
            var newValue = !WandsSave.GetBoolPref("P1", true);
            WandsSave.SetPlayerPref("P1", newValue);

            //Set input.
            if (PlayerControl.InstanceInWorkshop != null)
            {
                PlayerControl.InstanceInWorkshop.WandsInputManager.SetInputMethod();
            }
            else
            {
                PlayerManager.Instance.LocalPlayer?.WandsInputManager.SetInputMethod();
            }
        }

        /// <summary>
        /// Does nothing when no LoadSfx is assigned.
        /// </summary>
        public void ToggleLoadSource(bool active)
        {
            if (m_loadSfx != null)
                m_loadSfx.ToggleLoadSource(active);
        }

        /// <summary>
        /// Only stores the preference; MusicEnabled reads it back.
        /// </summary>
        public void ToggleMusic(bool active)
        {
            WandsSave.SetPlayerPref("MO", active);
        }
        #endregion

        #region Networking

        /// <summary>
        /// Leaves the network and platform rooms without loading a scene, unlike LeaveGame. The
        /// analytics event is raised first, while the match time and connection state still
        /// describe the match being left.
        /// </summary>
        public void LeaveSocialGame()
        {
            WandsAnalytics.RaiseAnalyticsEvent("LeftGame",
                new Dictionary<string, object>
                {
                    {"level", SceneManagerHelper.ActiveSceneName},
                    {"match-time", Mathf.CeilToInt(PunSingleton<TimeManager>.Instance.CurrentMatchTime)},
                    {"connected", NetworkUtils.ConnectedToGame}
                });

            PhotonNetwork.LeaveRoom();
            // Flushes the queued leave command right away instead of waiting for the next regular
            // send.
            PhotonNetwork.networkingPeer.SendOutgoingCommands();
            DisconnectVoip();       // Stop the matchmade voip connection
            CancelInvoke();
            LeavePlatformRoom();    // Requires App-to-App is enabled on the app. Oculus will make room private

        }

        /// <summary>Leave the tower game and load into workshop, always calls Photon Network.LeaveRoom(), experiences loss on leavers option.</summary>
        /// <param name="waitTime">Time (s) delay for load into workshop.</param>
        /// <param name="penalizePlayer">Should the player be penalized for leaving game.</param>
        public void LeaveGame(float waitTime, bool penalizePlayer = false, bool returnToOculusRooms = false)
        {
            // Spectators always return to their menu
            if (Platform.Type == PlatformType.Spectator)
            {
                // Spectators skip penalties, analytics and room leaving, and go straight to their
                // menu with no delay.
                CancelInvoke();
                LevelLoader.Instance.LoadLevel("SpectatorMenu", 0f);
                return;
            }

            // Hot fix for workshop/crib. This logic is convoluted. This check will
            // be made redundant after a good refactor of this class.
            if (InWorkshop)
            {
                // In the Workshop this method does nothing at all, not even leave a room.
                return;
            }

            if (InBasement)
            {
                // In the Basement the Photon connection is dropped first, and the steps below
                // still run.
                PhotonNetwork.Disconnect();
            }

            // A penalty applies only when asked for and the room property C3 is 1. It is applied
            // before LeaveRoom, so UpdateELO still sees the room and the same property and lets
            // the rating change through.
            if (penalizePlayer && (int)RoomProperty.GetRoomProperty("C3") == 1)
            {
                AddRatingPenalty();
                // waitTime, including this extra second, only delays the ReturnToRoom path; the
                // Workshop path loads with its own fixed 0.25 s delay.
                waitTime += 1f;
            }

            WandsAnalytics.RaiseAnalyticsEvent("LeftGame",
                new Dictionary<string, object>
                {
                    {"level", SceneManagerHelper.ActiveSceneName},
                    {"match-time", Mathf.CeilToInt(PunSingleton<TimeManager>.Instance.CurrentMatchTime)},
                    {"connected", NetworkUtils.ConnectedToGame}
                });

            TileManager.Instance?.HideTeleportBeacons();    // Hide beacons to prevent floating geo from returning.

            PhotonNetwork.LeaveRoom();

            // Send any remaining RPC's immediately as the delayed load is going
            // to cause the app to pause, and the commands will not be sent.
            PhotonNetwork.networkingPeer.SendOutgoingCommands();

            if (returnToOculusRooms)
            {
                // Invoke finds the method by its name string, so renaming ReturnToRoom would stop
                // this call from finding it.
                Invoke("ReturnToRoom", waitTime);
            }
            else
            {
                ReturnToWorkshop();
            }
        }

        /// <summary>
        /// Lowers the EL player property by 24 and stores it through UpdateELO with leaderboard
        /// reload; for example EL 1530 becomes 1506, and any value from 0 up to 24 becomes 0.
        /// </summary>
        private void AddRatingPenalty()
        {
            int rating = (int)PlayerProperty.GetPlayerProperty("EL") - 24; //24 = size of one rating tier, ie., pro, ascendant, advanced, etc.
            UpdateELO((Mathf.Clamp(rating, 0, rating)), true);
        }

        public void StayInGame()
        {
            StopCoroutine("ReturnToLobby");
        }

        /// <summary>
        /// This and the room methods below do nothing, or return 0 or null, when the platform does
        /// not implement IPlatformFriendInvite.
        /// </summary>
        public void LeavePlatformRoom()
        {
            if (!(Platform is IPlatformFriendInvite platform))
                return;
            platform.LeaveRoom();
        }

        public void CreateAndJoinPrivateRoom(Action onJoinedRoom)
        {
            if (!(Platform is IPlatformFriendInvite platform))
                return;
            platform.CreateAndJoinPrivateRoom(onJoinedRoom);
        }

        public void SetRoomDescription(string description)
        {
            if (!(Platform is IPlatformFriendInvite platform))
                return;
            platform.SetRoomDescription(description);
        }

        public ulong GetRoomID()
        {
            return (Platform as IPlatformFriendInvite)?.CurrentRoomID ?? 0;
        }

        public string GetRoomDescription()
        {
            return (Platform as IPlatformFriendInvite)?.GetRoomDescription();
        }

        public void GetInvitableUsers()
        {
            if (!(Platform is IPlatformFriendInvite platform))
                return;
            platform.GetInvitableUsers();
        }

        public FriendInformation[] GetUserList()
        {
            return (Platform as IPlatformFriendInvite)?.GetUserList();
        }

        public void InviteUser(ulong roomId, string userToken)
        {
            if (!(Platform is IPlatformFriendInvite platform))
                return;
            platform.InviteUser(roomId, userToken);
        }

        #endregion

        /// <summary>
        /// Tears down voice chat, pending invokes and the platform room before asking LevelLoader
        /// for the Workshop.
        /// </summary>
        private void ReturnToWorkshop()
        {
            DisconnectVoip();       // Stop the matchmade voip connection
            CancelInvoke();         // To ensure auto-return can not be called while wandering in the workshop
            LeavePlatformRoom();    // Requires App-to-App is enabled on the app. Oculus will make room private
            LevelLoader.Instance.LoadLevel("Workshop", 0.25f);
        }

        /// <summary>
        /// Reached only through the delayed Invoke in LeaveGame; it cancels any other pending
        /// invokes and quits the application.
        /// </summary>
        private void ReturnToRoom()
        {
            CancelInvoke();
            Application.Quit();
        }

        /// <summary>
        /// The purchase is saved right away, and only then is the full collection checked. Once
        /// every spell is owned, an analytics event with match totals and the last spell bought is
        /// raised and the Craftsman achievement is unlocked.
        /// </summary>
        public void BuySpell(Spell spell)
        {
            Player.BuySpell(spell, shouldSaveData: true);

            if (Player.HaveUnlockedAllSpells())
            {
                WandsAnalytics.RaiseAnalyticsEvent("AllUnlocked",
                    new Dictionary<string, object>
                    {
                        { "matches-played-total", Player.Data.MatchData.MatchesPlayed },
                        { "matches-won-total", Player.Data.MatchData.MatchesWon },
                        { "spell-last", spell.ToString()}
                    });
                UnlockAchievement(WandsAchievement.Craftsman);
            }
        }

        public void BuyWand(WandType wand)
        {
            // Unlocks the Wands achievement when the purchase completes the wand collection.
            Player.BuyWand(wand, shouldSaveData: true);
            if (Player.HaveUnlockedAllWands())
                UnlockAchievement(WandsAchievement.Wands);
        }

        /// <summary>
        /// Collects every base spell of the platform except Spell.None and unlocks them in one
        /// Player call with a single save. In the Workshop the spell UI is updated as each spell is
        /// added.
        /// </summary>
        public void UnlockAllSpells()
        {
            var spellsList = new List<Spell>();
            foreach (var spell in Platform.GetBaseSpells())
            {
                if (spell == Spell.None)
                    continue;

                if (InWorkshop)
                    SpellSelectUI.Instance.UnlockSpell(spell);

                spellsList.Add(spell);
            }
            Player.UnlockSpells(spellsList, shouldSaveData: true);
        }

        /// <summary>
        /// The three achievement methods pass through only when the platform implements
        /// IPlatformAchievements; otherwise they do nothing.
        /// </summary>
        public void IncrementAchievement(WandsAchievement achievementType, int incrementValue)
        {
            if (Platform != null && Platform is IPlatformAchievements)
                (Platform as IPlatformAchievements).IncrementAchievement(achievementType, incrementValue);
        }

        public void LoadAchievements()
        {
            if (Platform != null && Platform is IPlatformAchievements)
                (Platform as IPlatformAchievements).LoadAchievements();
        }

        public void UnlockAchievement(WandsAchievement achievementType)
        {
            if (Platform != null && Platform is IPlatformAchievements)
                (Platform as IPlatformAchievements).UnlockAchievement(achievementType);
        }

        public void TryUpdatePlayerRating(int newRating)
        {
            // Rating changes are ignored on Beta connections and for players who have not yet
            // unlocked rating.
            if (NetworkMain.IsExpectedConnectionType(ConnectionType.Beta) || !Player.HasUnlockedRating)
                return;

            // In the editor the rating is applied locally through UpdateELO with leaderboard
            // reload; on devices it is handed to the platform.
            if (Application.isEditor)
            {
                UpdateELO(newRating, loadLeaderboards: true);
            }
            else
            {
                Platform.UpdateRating(newRating);
            }
        }

        public void UpdateELO(int newScore, bool loadLeaderboards = false)
        {
            // Inside a Photon room the rating only changes when room property C3 is 1; outside any
            // room it always applies. Player must already exist.
            if (PhotonNetwork.room != null && (int)RoomProperty.GetRoomProperty("C3") != 1)
                return;

            Player.UpdateRating(newScore, true);

            if (loadLeaderboards)
            {
                // PrintDebug shows this only on Debug connections.
                PrintDebug("Update ELO, new score: " + newScore);
                LoadLeaderboards();
            }
        }

        /// <summary> Disconnect the IPlatformVoip </summary>
        public void DisconnectVoip()
        {
            // The voice methods below do nothing, or report false, when the platform does not
            // implement IPlatformVoip.
            if (!(Platform is IPlatformVoip platform))
                return;
            platform.DisconnectVoip();
        }

        /// <summary> Attempts to connect to Voip service, if service will not connect no effect. </summary>
        public void ConnectVoip()
        {
            if (!(Platform is IPlatformVoip platform))
                return;
            platform.TryConnectVoip();
        }

        /// <summary>Return whether Voip is enabled for this connection. Voip may not be enabled, but Voip may still be possible.</summary>
        public bool GetVoipEnabled()
        {
            return (Platform as IPlatformVoip)?.IsVoipEnabled ?? false;
        }

        /// <summary>Should we enable the Voip connection.</summary>
        /// <param name="enable">Should Voip be enabled.</param>
        public void SetVoipEnabled(bool enable)
        {
            if (!(Platform is IPlatformVoip platform))
                return;
            platform.SetVoipEnabled(enable);
        }

        /// <summary>Mutes/unmutes the opponent. Be aware that mute is an option on some platforms such as Rift.</summary>
        /// <param name="enable"></param>
        public void MuteOpponent(bool enable)
        {
            if (!(Platform is IPlatformVoip platform))
                return;
            platform.MuteOpponent(enable);
        }

        /// <summary>Stores whether the player has toggled on/off the positional tracking dot.</summary>
        /// <param name="active"></param>
        public void TogglePositionalTrackingOpponent(bool active)
        {
            WandsSave.SetPlayerPref("PTO", active);
        }

        /// <summary>Stores the control scheme the player has chosen.</summary>
        /// <param name="scheme"></param>
        public void ToggleControlScheme(WandInput scheme)
        {
            WandsSave.SetPlayerPref("CS", (int)scheme);
        }

        /// <summary>
        /// Passes the Workshop flag and the application-paused flag so the platform can choose how
        /// to react.
        /// </summary>
        public void OnSystemMenuPress()
        {
            Platform.OnSystemMenuPress(InWorkshop, m_applicationPaused);
        }

        /// <summary>
        /// Unity calls this on focus loss and resume. In the Workshop, resuming with no account ID
        /// asks the platform again for the logged-in user and then still falls through to the pause
        /// controller.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (InWorkshop)
            {
                if (!pauseStatus && Platform != null && string.IsNullOrEmpty(this.Platform.AccountID))
                {
                    Platform.CanGetLoggedInUser();
                }
            }
            else if (InBasement)
            {
                // We don't want to pause & unpause the game when in multiplayer because
                // it's becomes an exploit for leavers/early closers. We would want
                // to add this check for any menu scene that can pause the game for single player (such as lobby).
                return;
            }

            // Only runs when a PauseController is present in the scene.
            var controller = PunSingleton<PauseController>.Instance;
            if (controller != null)
                controller.Pause(pauseStatus);
        }

        #region Account Management

        /// <summary>
        /// Builds a fallback account from a prefixed user ID when no platform user was found. In
        /// the editor, platform types without the PC flag skip this and use DebugUserId. The
        /// showcase and trailer check sets didLogInToPlatform, which later decides whether the EULA
        /// and cloud login run.
        /// </summary>
        public void AccountIDFetchFailed(PlatformType platformType, string userId, string errorMessage = null)
        {
            if (Application.isEditor && !platformType.ContainsFlag(PlatformTarget.PC))
            {
                AccountIDFetchComplete(new PlayFabManager(), DebugUserId, DebugUserId, didLogInToPlatform: !NetworkMain.IsExpectedConnectionType(ConnectionType.Showcase, ConnectionType.Trailer));
                return;
            }

            // An empty or null user ID is replaced with the device identifier, so every branch
            // below has a value to prefix.
            if (string.IsNullOrEmpty(userId))
                userId = SystemInfo.deviceUniqueIdentifier;

            // Each platform type adds its own prefix and keeps the first 20 characters; for
            // example a 40-character ID on Rift becomes "OVR_" plus its first 16 characters. Types
            // not listed keep whatever AccountID the platform already has.
            switch (platformType)
            {
                case PlatformType.GearVr:
                    // Create an alternative ID.
                    Platform.AccountID = ("OVR_" + userId).Substring(0, 20);
                    break;
                case PlatformType.Rift:
                    // Create an alternative ID.
                    Platform.AccountID = ("OVR_" + userId).Substring(0, 20);
                    break;
                case PlatformType.Daydream:
                    // Use default
                    Platform.AccountID = ("G_" + userId).Substring(0, 20);
                    break;
                case PlatformType.Pico:
                    // Use default
                    Platform.AccountID = ("P_" + userId).Substring(0, 20);
                    break;
                case PlatformType.Steam:
                    // Create an alternative ID.
                    Platform.AccountID = ("S_" + userId).Substring(0, 20);
                    break;
                case PlatformType.Viveport:
                    // Create an alternative ID.
                    Platform.AccountID = ("V_" + userId).Substring(0, 20);
                    break;
                // Spectators get a fixed name and ID and no platform login; AttemptLogIn then
                // stops early for them.
                case PlatformType.Spectator:
                    AccountIDFetchComplete(new PlayFabManager(), "Spectator", "Spectator", false);
                    return;
            }

            // The prefixed AccountID becomes the user name, while the unprefixed ID stays the user
            // ID used for cloud login.
            AccountIDFetchComplete(new PlayFabManager(), Platform.AccountID, userId, didLogInToPlatform: !NetworkMain.IsExpectedConnectionType(ConnectionType.Showcase, ConnectionType.Trailer));
        }

        /// <summary>
        /// Replaces the cloud manager, save manager and Player on every call, so a second call
        /// starts a fresh player on whatever cloud manager is passed in.
        /// </summary>
        public void AccountIDFetchComplete(ICloudManager cloudManager, string userName, string userId, bool didLogInToPlatform)
        {
            // Create player instance
            m_cloudManager = cloudManager;
            m_saveManager = new SaveManager(m_cloudManager);
            var logInObject = new PlayerLogInObject(userName, userId, didLogInToPlatform);
            Player = new Player.Player(m_saveManager, logInObject);

            // The EULA screen is shown only for platform logins when a EulaController exists, and
            // AttemptLogIn waits until it is accepted; otherwise login continues at once.
            if (didLogInToPlatform && EulaController.Instance != null)
            {
                EulaController.Instance.RequestEulaInformation(OnEulaAccepted);
            }
            else
            {
                AttemptLogIn();
            }
        }

        private void OnEulaAccepted()
        {
            AttemptLogIn();
        }

        private void AttemptLogIn()
        {
            // Spectators never log in to the cloud and never reach LoadCallback.
            if (Platform.Type == PlatformType.Spectator)
            {
                return;
            }

            // Platform users log in to the cloud with their verified user ID; success continues in
            // LogInToCloudSuccess with the new-account flag, and failure falls back to a local
            // session in LogInToCloudFailure.
            if (Player.IsLoggedInToPlatform)
            {
                LoadAchievements();
                m_cloudManager.LogIn<LoginResult>(Player.LogInObject.UserId, isUserVerified: true, result => LogInToCloudSuccess(result.NewlyCreated), LogInToCloudFailure);
            }
            else if (NetworkMain.IsExpectedConnectionType(ConnectionType.Showcase, ConnectionType.Trailer))
            {
                // A hack to ensure the persistent account gets all spells in showcase builds.
                Platform.AccountID = Player.LogInObject.UserName;
                // Showcase and trailer builds without a platform login get every spell before the
                // level is chosen.
                this.UnlockAllSpells();
                LoadCallback();
            }
            else
            {
                // Any other case without a platform login goes straight to level selection with no
                // cloud account.
                LoadCallback();
            }
        }

        /// <summary>
        /// On GearVrPlatform the first successful login diverts into account migration.
        /// MigrationFinished calls back here once m_isMigrated is true, so the second pass
        /// continues to season data, display name and user loading.
        /// </summary>
        private void LogInToCloudSuccess(bool isUserNewlyCreated)
        {
            var oculusPlatform = Platform as GearVrPlatform;
            if (oculusPlatform != null && !m_isMigrated)
            {
                StartMigratingProcess(isUserNewlyCreated);
                return;
            }

            SeasonControl.RequestSeasonInformation();

            // Update user display name
            Player.UpdateUserDisplayName(string.IsNullOrEmpty(Player.LogInObject.UserName) ? Player.LogInObject.UserId : Player.LogInObject.UserName);

            LoadUser(isUserNewlyCreated);
        }

        /// <summary>
        /// Without a cloud account the user name stands in as AccountID and the level is chosen
        /// anyway.
        /// </summary>
        private void LogInToCloudFailure()
        {
            Platform.AccountID = Player.LogInObject.UserName;
            LoadCallback();
        }

        /// <summary>
        /// Starts false for each new GameControl and is set true once a merge finishes, is skipped,
        /// or a stored IsMigrated flag says so; LogInToCloudSuccess checks it to avoid migrating
        /// twice.
        /// </summary>
        private bool m_isMigrated;

        /// <summary>
        /// Merges the data of the platform-specific account into the persistent account. Each
        /// LoadData and SaveData applies to whichever account the cloud manager last logged in to,
        /// so every step is nested in the previous callback and the persistent login always comes
        /// back before saving.
        /// </summary>
        public void StartMigratingProcess(bool isUserNewlyCreated)
        {
            // Check generated oculus id against user account id
            if (isUserNewlyCreated)
            {
                // Get ovr account (will create if it doesnt exist)
                m_cloudManager.LogIn<LoginResult>(((GearVrPlatform)Platform).OculusPlatformSpecificID, isUserVerified: false, _result =>
                {
                    // For a new persistent account, the platform-specific login runs first and the
                    // Loading text shows the merge message.
                    GameObject.Find("Loading").GetComponent<Localize>().SetTerm("HUD/AccountMergeProcessing");

                    //Load account data
                    m_saveManager.LoadData(() =>
                    {
                        // This reads the data just loaded under the platform-specific login and
                        // merges it with null.
                        var persistentSaveData = this.Player.Data;

                        //Add ovrSaveData back to player and sync/update
                        var mergedData = PlayerUtils.MergeSaveData(null, persistentSaveData);

                        //LogIn back to persistent account.
                        m_cloudManager.LogIn<LoginResult>(Player.LogInObject.UserId, isUserVerified: true, _loginResult =>
                        {
                            //Save to persistent
                            m_saveManager.SaveData(mergedData, () =>
                            {
                                // The flag is set only after the merged data has been saved to the
                                // persistent account.
                                m_isMigrated = true;

                                //Save migrate flag to new account
                                m_cloudManager.UpdateMigrationFlag(m_isMigrated, null);

                                MigrationFinished(_result.NewlyCreated);
                            });
                        });
                    });
                }, () =>
                {
                    // When the platform-specific login fails, migration is marked done and login
                    // goes straight back to the persistent account with no merge and no on-screen
                    // message.
                    m_isMigrated = true;

                    //Save migrate flag to new account
                    m_cloudManager.UpdateMigrationFlag(m_isMigrated, null);

                    m_cloudManager.LogIn<LoginResult>(Player.LogInObject.UserId, isUserVerified: true, result => LogInToCloudSuccess(result.NewlyCreated));
                });
            }
            else
            {
                //Check flag
                m_saveManager.LoadData(PlayFabSaveField.IsMigrated, (data) =>
                                             {
                                                 //Migration flag exists.
                                                 if (data.Data.ContainsKey(PlayFabSaveField.IsMigrated.ToString()))
                                                 {
                                                     // A stored flag replaces the in-memory value; when
                                                     // the field is missing, m_isMigrated keeps its
                                                     // current value.
                                                     m_isMigrated = bool.Parse(data.Data[PlayFabSaveField.IsMigrated.ToString()].Value);
                                                 }

                                                 // Already migrated: calling LogInToCloudSuccess now
                                                 // passes its migration check, since m_isMigrated is
                                                 // true.
                                                 if (m_isMigrated) //Has been migrated, just log in to the ovr account
                                                     LogInToCloudSuccess(false);
                                                 else //Migrate
                                                 {
                                                     // For an existing account, data is first loaded
                                                     // while still logged in to the persistent account,
                                                     // and a copy of it is taken before switching
                                                     // accounts.
                                                     GameObject.Find("Loading").GetComponent<Localize>().SetTerm("HUD/AccountMergeProcessing");

                                                     //Copy Save data to persistent
                                                     m_saveManager.LoadData(() =>
                                                     {
                                                         //Save off a copy of the ovr Data
                                                         var ovrData = PlayerUtils.CopySaveData(Player.Data);

                                                         //Login to ovr account
                                                         m_cloudManager.LogIn<LoginResult>(((GearVrPlatform)Platform).OculusPlatformSpecificID, isUserVerified: false, loginResult =>
                                                         {
                                                             //Load ovr account data
                                                             m_saveManager.LoadData(() =>
                                                             {
                                                                 // After switching, this holds the platform-specific
                                                                 // account's data; the merge combines it with the
                                                                 // copy taken under the persistent login.
                                                                 var persistentSaveData = this.Player.Data;

                                                                 //Add ovrSaveData back to player and sync/update
                                                                 var mergedData = PlayerUtils.MergeSaveData(ovrData, persistentSaveData);

                                                                 //LogIn back to pers account.
                                                                 m_cloudManager.LogIn<LoginResult>(Player.LogInObject.UserId, isUserVerified: true, _loginResult =>
                                                                 {
                                                                     //Save to persistent
                                                                     m_saveManager.SaveData(mergedData, () =>
                                                                     {
                                                                         // Set only after the merged result has been saved
                                                                         // back under the persistent login.
                                                                         m_isMigrated = true;

                                                                         //Save migrate flag to new account
                                                                         m_cloudManager.UpdateMigrationFlag(m_isMigrated, null);

                                                                         // Passes the new-account flag from the
                                                                         // platform-specific login, not from the persistent
                                                                         // one.
                                                                         MigrationFinished(loginResult.NewlyCreated);
                                                                     });

                                                                 });
                                                             });
                                                         }, () =>
                                                         {
                                                             // Platform-specific login failed, so migration is
                                                             // marked done without merging, and MigrationFinished
                                                             // still shows the completed message.
                                                             m_isMigrated = true;

                                                             //Save migrate flag to new account
                                                             m_cloudManager.UpdateMigrationFlag(m_isMigrated, null);

                                                             m_cloudManager.LogIn<LoginResult>(Player.LogInObject.UserId, isUserVerified: true, result =>
                                                             {
                                                                 MigrationFinished(result.NewlyCreated);
                                                             });
                                                         });
                                                     });
                                                 }
                                             });
            }
        }

        /// <summary>
        /// Needs an object named Loading with a Localize component in the scene, and waits before
        /// login resumes.
        /// </summary>
        private void MigrationFinished(bool resultNewlyCreated)
        {
            GameObject.Find("Loading").GetComponent<Localize>().SetTerm("HUD/AccountMergeCompleted");
            StartCoroutine(ShowOnScreenMessage(() => { LogInToCloudSuccess(resultNewlyCreated); }));
        }

        private IEnumerator ShowOnScreenMessage(Action completed)
        {
            // Realtime wait, so the 3 seconds pass even when time scale is zero.
            yield return new WaitForSecondsRealtime(3f);
            completed();
        }

        /// <summary>
        /// Only works in the editor: clears every local pref and overwrites the cloud save with a
        /// default PlayerSaveData.
        /// </summary>
        public void ClearSaveData()
        {
            if (Application.isEditor)
            {
                PlayerPrefs.DeleteAll();
                m_saveManager.SaveData(new PlayerSaveData(), null);
            }
        }

        /// <summary>
        /// A new account starts at rating 0 and saves its data at once. An existing account loads
        /// its data and then its Rating statistic, and only after that reply loads leaderboards and
        /// picks the level.
        /// </summary>
        private void LoadUser(bool isUserNewlyCreated)
        {
            if (isUserNewlyCreated)
            {
                Player.UpdateRating(0, true);
                m_saveManager.SaveData(Player.Data, null);
                LoadLeaderboards();
                LoadCallback();
                return;
            }

            m_saveManager.LoadData();
            m_saveManager.LoadStatistics(PlayFabStatisticsField.Rating, result =>
                                                                        {
                                                                            var rating = result.Statistics.FirstOrDefault(p => p.StatisticName.Equals(PlayFabStatisticsField.Rating.ToString()));
                                                                            // A missing or non-positive rating falls back to
                                                                            // 1500, so a stored 0 gives 1500 and a stored 1620
                                                                            // stays 1620.
                                                                            var score = rating != null && rating.Value > 0 ? rating.Value : 1500;
                                                                            Player.UpdateRating(score, true);
                                                                            LoadLeaderboards();
                                                                            LoadCallback();
                                                                        });
        }

        /// <summary>
        /// Needs m_cloudManager, so it only works after AccountIDFetchComplete.
        /// </summary>
        public void LoadLeaderboards()
        {
            Leaderboards.Load(m_cloudManager);
        }

        public void UnpackData(Version pVersion, int pRelicDust, int pTierLevel, Spell[] pUnlockedSpells, WandType[] pUnlockedWands, int pMatchesPlayed, int pMatchesWon, DateTime pSaveDate, DateTime pWinDate)
        {
        }

        /// <summary>
        /// Picks the first level only while the main menu is loaded. NetworkMain.Instance must then
        /// be a NetworkMenu for the casts below.
        /// </summary>
        private void LoadCallback()
        {
            if (!InMainMenu)
                return;

            // Use launch type to determine load order
            switch (Platform.LaunchType)
            {
                // Coordinated launches use a test room in the editor and the platform loader on
                // GearVrPlatform; on any other platform they fall through to the Workshop.
                case LaunchType.Coordinated:
                    if (Application.isEditor)
                    {
                        (NetworkMain.Instance as NetworkMenu).CoordinateLaunch("Coordinated Test Room");
                        return;
                    }
                    if (Platform is GearVrPlatform)
                    {
                        (Platform as GearVrPlatform).LoadCoordinatedLaunch();
                        return;
                    }
                    break;
                // Invite launches join the platform's current room and accept the invite once
                // joined; platforms without invite support go to the Workshop.
                case LaunchType.Invite:
                    // Users accepted an invite to play the game
                    // Join the room
                    if (Platform is IPlatformFriendInvite)
                    {
                        (Platform as IPlatformFriendInvite).JoinRoom((Platform as IPlatformFriendInvite).CurrentRoomID, AcceptInvite);
                        return;
                    }
                    break;
            }

            // Default to the Workshop
            (NetworkMain.Instance as NetworkMenu).SetLevelToLoad("Workshop");
        }

        private void AcceptInvite()
        {
            if (Platform is IPlatformFriendInvite)
                (Platform as IPlatformFriendInvite).AcceptInvite();
        }

        #endregion

        /// <summary>
        /// Once set by a persistent message, it blocks every later non-persistent message, since
        /// nothing in this class clears it.
        /// </summary>
        private static string m_persistantDebugMessage;

        /// <summary>
        /// Only active on Debug connections. For example, after PrintDebug("A", true), a later
        /// PrintDebug("B") is dropped while PrintDebug("C", true) is shown and replaces the stored
        /// message. Messages go to the workshop debug panel in the Workshop and to the local
        /// player's wielder elsewhere.
        /// </summary>
        public static void PrintDebug(string msg, bool persistant = false)
        {
            if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
                return;

            if (persistant)
            {
                m_persistantDebugMessage = msg;
            }
            else if (!string.IsNullOrEmpty(m_persistantDebugMessage))
            {
                return;
            }

            // The Workshop path expects UI_WorkshopDebug.Instance to exist; elsewhere the message
            // is dropped when there is no local player.
            if (InWorkshop)
            {
                UI_WorkshopDebug.Instance.WriteDebugMessage(msg);
            }
            else
            {
                PlayerManager.Instance.LocalPlayer?.Wielder.WriteDebug(msg);
            }
        }
    }
}
