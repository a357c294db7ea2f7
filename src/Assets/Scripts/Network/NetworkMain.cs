/*
 * Wraps Photon networking for the game: connecting to a region with a version string tagged by
 * build type, creating or joining rooms with custom properties, and keeping a static list of
 * active (non-spectator) players. Subclasses override the Photon callbacks to drive menu and
 * in-match flow, and this class holds the logic they share. The "WI" player property marks a
 * player as a participant; it is set before every create or join, and the active-player list and
 * connect/disconnect handlers all read it. On the master client, joins and leaves can switch the
 * room's "C3" match type between Competitive and Exhibition, and MatchTypeUpdated listeners are
 * told each time.
 */
using Photon;
using Assets.Scripts.Utils;
using System;
using Assets.Scripts.Enums;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI.HUD;

namespace Assets.Scripts.Network
{
    public class NetworkMain : PunSingleton<NetworkMain>
    {
        #region Delegates

        /// <summary>
        /// Signature for the static connect and disconnect events, which pass the Photon player
        /// that joined or left.
        /// </summary>
        public delegate void NetworkEvent(PhotonPlayer player);

        public static event NetworkEvent OnPlayerConnected;
        public static event NetworkEvent OnPlayerDisconnected;

        /// <summary>
        /// Invoked with the new match type whenever CheckExhibitionCriteria or ResetMatchType
        /// rewrites the "C3" room property.
        /// </summary>
        public static Action<MatchType> MatchTypeUpdated;

        #endregion

        #region Fields

        [Header("Main")]
        private bool m_disableCrossPlatform;
        /// <summary>
        /// Stays null until VerifyNetworkVersion stores a cleaned version string;
        /// CorrectNetworkVersion falls back to the local version until then.
        /// </summary>
        private string m_correctVersion = null;
        private bool m_ranked = false;

        /// <summary>
        /// Every room created here goes into this SQL-type lobby named "lobby", whose listings
        /// carry the keys chosen in SetCustomPropertiesForLobby.
        /// </summary>
        public TypedLobby m_sqlLobby = new TypedLobby("lobby",LobbyType.SqlLobby);
        protected MatchmakingFilterLevel m_matchmakingRatingFilterLevel;
        protected MatchmakingFilterLevel m_matchmakingLevelFilterLevel;

        protected int m_matchmakingRegionIndex = 0;

        protected List<Region> SortedRegionList
        {
            get;
            set;
        }

        [HideInInspector]
        public CloudRegionCode m_connectedRegion;

        /// <summary>
        /// Static, so the menu and scene subclasses share one list. It is filled by
        /// SetActivePlayers, grown in OnPhotonPlayerConnected and shrunk in
        /// OnPhotonPlayerDisconnected.
        /// </summary>
        private static List<PhotonPlayer> sm_activePlayers;
        #endregion

        #region Properties

        public string CorrectNetworkVersion
        {
            get
            {
                // Uses the version from VerifyNetworkVersion once one is stored, otherwise the
                // local version.
                return m_correctVersion ?? GameControl.Instance.NetworkVersion;
            }
        }

        public MatchType CurrentMatchType
        {
            get{
                // "C3" holds the match type as an int, written by GetRoomOptions,
                // CheckExhibitionCriteria and ResetMatchType.
                return (MatchType)(int)RoomProperty.GetRoomProperty("C3");
            }
        }

        /// <summary>
        /// Holds a readable message built by the connection-failure callbacks, so UI can show why
        /// the link dropped.
        /// </summary>
        public static string DisconnectCause { get; set; }

        public static bool IsCorrectNetworkVersion { get; private set;}        

        #endregion

        #region MonoBehaviour Functions

        protected virtual void OnEnable()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        }

        protected virtual void OnDisable()
        {
            StopAllCoroutines();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
        }

        #endregion

        #region PhotonNetworking Functions

        /// <summary>
        /// True only when the current connection type is among the given ones; a null array gives
        /// false. Example: with a Debug build, IsExpectedConnectionType(ConnectionType.Trailer,
        /// ConnectionType.Showcase) is false.
        /// </summary>
        public static bool IsExpectedConnectionType(params ConnectionType[] expectedType)
        {
            return expectedType != null && expectedType.Contains(GameControl.Instance.ConnectionType);
        }

        #endregion

        #region Public Methods
        private void Awake()
        {
            PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none; //Need to reset this so it doesn't override stuff
        }

        /// <summary>
        /// Connects with a version string of the local network version plus a suffix for the build
        /// type. For example, version "1.2" in a Beta build connects as "1.2b", while Release adds
        /// nothing. Photon groups clients by this version string.
        /// </summary>
        public virtual void ConnectToServer(CloudRegionCode region)
        {
            //Gets Version from GameCOntrol and sets correct version name for Photon Networking Connection type
            PhotonNetwork.isMessageQueueRunning = true;
            string currentVersion = GameControl.Instance.NetworkVersion;

            switch (GameControl.Instance.ConnectionType)
            {
                case ConnectionType.Internal:
                case ConnectionType.Debug:
                    currentVersion += "i";
                    break;
                case ConnectionType.Showcase:
                    currentVersion += "s";
                    break;
                case ConnectionType.Release:
                    break;
                case ConnectionType.Beta:
                    currentVersion += "b";
                    break;
                case ConnectionType.Trailer:
                    currentVersion += "t";
                    break;
            }

            // CloudRegionCode.none lets Photon choose the region from its settings, and the stored
            // best region is recorded as the connected one.
            if (region == CloudRegionCode.none)
            {
                PhotonNetwork.ConnectUsingSettings(currentVersion);
                m_connectedRegion = PhotonHandler.BestRegionCodeInPreferences;
            }
            else
            {
                // China has its own name server host, so the host is switched before every
                // explicit region connect, including back to the global host.
                if (region == CloudRegionCode.cn)
                {
                    PhotonNetwork.networkingPeer.NameServerHost = "ns-cn.exitgames.com";
                }
                else
                {
                    PhotonNetwork.networkingPeer.NameServerHost = "ns.exitgames.com";
                }

                PhotonNetwork.ConnectToRegion(region, currentVersion);
                m_connectedRegion = region;
            }
        }

        /// <summary>
        /// Coroutine that moves the client to another region and finishes only when the new
        /// connection is ready to use. Callers can yield on it. With force false it does nothing if
        /// the client is already on that region; with force true it always disconnects and
        /// reconnects.
        /// </summary>
        public IEnumerator ChangeServer(CloudRegionCode newRegion, bool force = false)
        {
            if(!force && PhotonNetwork.networkingPeer.CloudRegion == newRegion)
            {
                yield break;
            }

            if(PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();

                // Waits for the disconnect to finish before reconnecting, so the new connect
                // doesn't start while the old peer is still closing.
                while(PhotonNetwork.connected)
                {
                    yield return null;
                }
            }

            ConnectToServer(newRegion);

            while(!PhotonNetwork.connectedAndReady)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Clamp01 maps the list position into 0 or 1. Not found (-1) and index 0 both give 0, and
        /// any later index gives 1.
        /// </summary>
        public int GetActivePlayerIndex()
        {
            var playerList = GetActivePlayers();
            var playerIndex = playerList.IndexOf(PhotonNetwork.player);

            return (int)Mathf.Clamp01(playerIndex);
        }

        /// <summary>
        /// Builds the cached list when it is null or empty, then returns a new list without null
        /// entries, so callers can change the result without touching the cache.
        /// </summary>
        public List<PhotonPlayer> GetActivePlayers()
        {
            if (sm_activePlayers.IsNullOrEmpty())
                SetActivePlayers();

            return new List<PhotonPlayer>(sm_activePlayers.Where(p => p != null).ToList());
        }

        protected void SetActivePlayers()
        {
            // Rebuilds the cache from the room's full player list and keeps only players whose
            // "WI" property is true.
            List<PhotonPlayer> activePlayers = PhotonNetwork.playerList.Where(p => (bool)PlayerProperty.GetPlayerProperty("WI", p)).ToList();
            sm_activePlayers = new List<PhotonPlayer>(activePlayers);
        }

        public void AssignMasterClientToLocal()
        {
            if(PhotonNetwork.isMasterClient)
            {
                return;
            }

            PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        }

        /// <summary>
        /// Runs only on the master client. It removes the player's networked objects, closes their
        /// connection, then runs the local disconnect handler at once so the active list and match
        /// type update without waiting for the server. Outgoing commands are flushed so the close
        /// is sent immediately.
        /// </summary>
        public void KickPhotonPlayer(PhotonPlayer kickPlayer)
        {
            if(kickPlayer == null)
            {
                return;
            }

            if(!PhotonNetwork.isMasterClient)
            {
                return;
            }

            PhotonNetwork.DestroyPlayerObjects(kickPlayer);
            PhotonNetwork.CloseConnection(kickPlayer);
            OnPhotonPlayerDisconnected(kickPlayer);
            PhotonNetwork.SendOutgoingCommands();
        }

        /// <summary>
        /// True only when at least two other players have "WI" set. Example: three other players,
        /// one of them a spectator, leaves two humans, so the room counts as full; with a single
        /// other player the early return gives false.
        /// </summary>
        public bool GetRoomIsFull()
        {
            if(PhotonNetwork.otherPlayers.Length <= 1)
            {
                return false;
            }

            PhotonPlayer[] otherHumans = PhotonNetwork.otherPlayers.Where(player => (bool)player.customProperties["WI"]).ToArray();

            return otherHumans.Length > 1;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Sets the Photon nickname and analytics user to the given name, and publishes the
        /// platform type as the "PF" player property.
        /// </summary>
        protected void SetPlayerInfo(string playerName)
        {
            PhotonNetwork.player.name = playerName;
            WandsAnalytics.SetUserData(playerName, 0, UnityEngine.Analytics.Gender.Unknown);

            PlayerProperty.SetPlayerProperty("PF", (int)GameControl.Instance.Platform.Type);
        }

        /// <summary>
        /// OnJoinedRoom pauses the message queue. This handler resumes it once a scene other than
        /// MainMenu loads while connected, so messages that arrived during the load get processed
        /// in the new scene.
        /// </summary>
        public virtual void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            if (scene.name.Equals("MainMenu"))
            {
                return;
            }

            if (PhotonNetwork.connected)
            {
                PhotonNetwork.isMessageQueueRunning = true;
            }
        }

        /// <summary>
        /// Leaves the current room on quit so other clients get a disconnect callback for this
        /// player.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }
        }

        /// <summary>
        /// Defaults to a match, and Trailer or Showcase builds and empty input keep that result.
        /// Otherwise "v", letters, spaces and the characters !,;: are stripped, the result is
        /// stored as the correct version, and the flag is set by comparing it with the local
        /// NetworkVersion.
        /// </summary>
        public virtual void VerifyNetworkVersion(string version)
        {
            IsCorrectNetworkVersion = true;

            if (IsExpectedConnectionType(ConnectionType.Trailer, ConnectionType.Showcase) || string.IsNullOrEmpty(version))
            {
                return;
            }

            if (!version[0].Equals("v"))
            {
                version = version.Substring(1);
            }

            version = version.Replace("v", string.Empty);
            version = System.Text.RegularExpressions.Regex.Replace(version, "[A-Za-z !,;:]", string.Empty);
            m_correctVersion = version;
            IsCorrectNetworkVersion = GameControl.Instance.NetworkVersion.Equals(m_correctVersion);
        }

        public override void OnConnectedToPhoton()
        {
        }

        public override void OnConnectedToMaster()
        {
        }

        public override void OnJoinedLobby()
        {
        }

        public override void OnCreatedRoom()
        {
        }

        /// <summary>
        /// Refreshes the active list for the new room, then pauses the message queue until
        /// SceneLoaded resumes it, and leaves the lobby since room listings are no longer needed.
        /// </summary>
        public override void OnJoinedRoom()
        {
            SetActivePlayers();

            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.LeaveLobby();
        }

        public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            // Skips players already in the list and players without "WI" set, such as spectators.
            if (sm_activePlayers.Contains(newPlayer) || !(bool)newPlayer.customProperties["WI"])
            {
                return;
            }

            // When the local client is a spectator, the change is only passed on to the spectator;
            // the active list is left alone and OnPlayerConnected is not raised.
            if(PlayerManager.Instance.LocalSpectator != null)
            {
                PlayerManager.Instance.LocalSpectator.OnPlayerConnectionChange(newPlayer);
            }
            else
            {
                // Only the master client rechecks whether the match should become an Exhibition,
                // and it does so before the newcomer is added to the list.
                if (PhotonNetwork.isMasterClient && (bool)newPlayer.customProperties["WI"])
                {
                    CheckExhibitionCriteria(newPlayer);
                }

                sm_activePlayers.Add(newPlayer);

                if (OnPlayerConnected == null) { return; }
                OnPlayerConnected(newPlayer);
            }
        }

        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            // Only players who were tracked as active participants are processed.
            if (!sm_activePlayers.Contains(otherPlayer) || !(bool)otherPlayer.customProperties["WI"])
            {
                return;
            }

            if(PlayerManager.Instance.LocalSpectator != null)
            {
                PlayerManager.Instance.LocalSpectator.OnPlayerConnectionChange(otherPlayer);
            }
            else
            {
                sm_activePlayers.Remove(otherPlayer);

                // After a participant leaves, the local client takes the master role, and an
                // Exhibition match goes back to Competitive for the next opponent.
                AssignMasterClientToLocal();
                ResetMatchType();

                if (OnPlayerDisconnected == null) { return; }
                OnPlayerDisconnected(otherPlayer);
            }
        }

        public override void OnConnectionFail(DisconnectCause cause)
        {
            DisconnectCause = string.Format("Connection failed due to '{0}'!", cause.ToString());
        }

        public override void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            DisconnectCause = string.Format("Server issue: '{0}'!", cause.ToString());
        }

        public override void OnDisconnectedFromPhoton()
        {
        }

        /// <summary>
        /// Turns a region code into a display name; codes other than asia, cn, eu and us give
        /// "Unknown region".
        /// </summary>
        protected string GetRegionName(CloudRegionCode code)
        {
            switch(code)
            {
                case CloudRegionCode.asia:
                    return "Asia";
                case CloudRegionCode.cn:
                    return "China";
                case CloudRegionCode.eu:
                    return "Europe";
                case CloudRegionCode.us:
                    return "US East";
                default:
                    return "Unknown region";
            }
        }

        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
        }

        public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
        }

        public override void OnLeftRoom()
        {
        }

        #endregion

        #region Network Connection Common Functions

        /// <summary>
        /// Builds options for a new room that is open and visible, with MaxPlayers 0 (no Photon
        /// limit). Arena.None is swapped for a random playable arena. The custom properties hold
        /// the match type (C3), platform (C7), 0 for a spectator host and 1 otherwise (C4), arena
        /// name (C8), the host's Elo (C0) and level (C1), and empty P1–P6 slots. C2 is 2 when the
        /// platform tracks position, 1 when opponent positional tracking is enabled, and 0
        /// otherwise.
        /// </summary>
        private RoomOptions GetRoomOptions(Arena arena, MatchType matchType)
        {
            if (arena == Arena.None)
            {
                arena = GetRandomArena();
            }

			RoomOptions roomOptions = new RoomOptions () { MaxPlayers = 0, IsOpen = true, IsVisible = true,
            CustomRoomProperties = new ExitGames.Client.Photon.Hashtable() {
                { "C3", (int)matchType },
                { "C7", (int)GameControl.Instance.Platform.Type },
				{ "C4", (GameControl.Instance.Platform.Type == PlatformType.Spectator) ? 0 : 1 },
                { "C6", false },
                { "C8", arena.ToString() },
                { "M0", -1 },
                { "M1", 0.0f },
                { "P1", String.Empty },
                { "P2", String.Empty },
                { "P3", String.Empty },
                { "P4", String.Empty },
                { "P5", String.Empty },
                { "P6", String.Empty },
                { "C0", (int)PlayerProperty.GetPlayerProperty("EL") },
                { "C1", GameControl.Instance.Player != null ? GameControl.Instance.Player.Data.LevelData.Level : 0 },
                { "C2", GameControl.Instance.Platform.AllowsPositionTracking ? 2 : (GameControl.Instance.PositionalTrackingOpponentEnabled ? 1 : 0) }
                }
            };
            return roomOptions;
        }

        /// <summary>
        /// Chooses the properties that show in lobby listings: every key from GetRoomOptions except
        /// M0 and M1, which stay room-only.
        /// </summary>
        private void SetCustomPropertiesForLobby(ref RoomOptions roomOptions)
        {
            roomOptions.CustomRoomPropertiesForLobby = new string[] {
                "C3",
                "C7",
                "C4",
                "C6",
                "C8",
                "P1",
                "P2",
                "P3",
                "P4",
                "P5",
                "P6",
                "C0",
                "C1",
                "C2"
            };
        }

        /// <summary>
        /// Sets "WI" (true unless the platform is Spectator) and "P1" before creating the room,
        /// because other clients read "WI" in their join handlers.
        /// </summary>
        public bool CreateRoom(string roomName, Arena level, MatchType matchType)
        {
            PlayerProperty.SetPlayerProperty("WI", GameControl.Instance.Platform.Type != PlatformType.Spectator);
            PlayerProperty.SetPlayerProperty("P1", GameControl.Instance.Platform.AllowsPositionTracking);
            RoomOptions roomOptions = GetRoomOptions(level, matchType);
            SetCustomPropertiesForLobby(ref roomOptions);
            return PhotonNetwork.CreateRoom(roomName, roomOptions, m_sqlLobby);
        }
        
        /// <summary>
        /// Sets the same "WI" and "P1" player properties as CreateRoom before joining an existing
        /// room by name.
        /// </summary>
        public bool JoinRoom(string roomName)
        {
            PlayerProperty.SetPlayerProperty("WI", GameControl.Instance.Platform.Type != PlatformType.Spectator);
            PlayerProperty.SetPlayerProperty("P1", GameControl.Instance.Platform.AllowsPositionTracking);
            return PhotonNetwork.JoinRoom(roomName);
        }

        protected bool JoinOrCreateRoom(string roomName, Arena level, MatchType matchType)
        {
            PlayerProperty.SetPlayerProperty("WI", GameControl.Instance.Platform.Type != PlatformType.Spectator);
            PlayerProperty.SetPlayerProperty("P1", GameControl.Instance.Platform.AllowsPositionTracking);
            RoomOptions roomOptions = GetRoomOptions(level, matchType);
            SetCustomPropertiesForLobby(ref roomOptions);
            return PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, m_sqlLobby);
        }

        /// <summary>
        /// Only an Exhibition match is changed; any other match type in "C3" stays as it is.
        /// </summary>
        private void ResetMatchType()
        {
            if((int)RoomProperty.GetRoomProperty("C3") == (int)MatchType.Exhibition)
            {
                RoomProperty.SetRoomProperty("C3", (int)MatchType.Competitive);

                if (MatchTypeUpdated != null)
                {
                    MatchTypeUpdated(MatchType.Competitive);
                }
            }
        }

        /// <summary>
        /// Runs only while the room is Competitive. Either player below level 10 makes it
        /// Exhibition. Otherwise EloUtils judges the higher rating together with the absolute gap;
        /// for example, local 1600 and opponent 1400 pass (1600, 200). With no opponent, a Debug
        /// build with one player uses 1500 Elo and level 10; otherwise the check ends unchanged.
        /// </summary>
        private void CheckExhibitionCriteria(PhotonPlayer opponent)
        {
            if((int)RoomProperty.GetRoomProperty("C3") != (int)MatchType.Competitive)
            {
                return;
            }

            int opponentEloRating = 0;
            int opponentLevel = 0;

            if (opponent != null)
            {
				opponentEloRating = (int)PlayerProperty.GetPlayerProperty ("EL", opponent);
				opponentLevel = (int)PlayerProperty.GetPlayerProperty ("PL", opponent);
            }else if(IsExpectedConnectionType(ConnectionType.Debug) && PlayerManager.Instance.PlayerCount == 1)
            {
                opponentEloRating = 1500;
                opponentLevel = 10;
            }
            else
            {
                return;
            }
            
            if (GameControl.Instance.Player.Data.LevelData.Level < 10 || opponentLevel < 10)
            {
                RoomProperty.SetRoomProperty("C3", (int)MatchType.Exhibition);

                if (MatchTypeUpdated != null)
                {
                    MatchTypeUpdated(MatchType.Exhibition);
                }

                return;
            }

            int localPlayerElo = (int)PlayerProperty.GetPlayerProperty("EL");
            bool isRatingDiffTooHigh = EloUtils.GetRatingDiffTooHigh((localPlayerElo > opponentEloRating) ? localPlayerElo : opponentEloRating, Mathf.Abs(localPlayerElo - opponentEloRating));

            if (isRatingDiffTooHigh)
            {
                RoomProperty.SetRoomProperty("C3", (int)MatchType.Exhibition);

                if (MatchTypeUpdated != null)
                {
                    MatchTypeUpdated(MatchType.Exhibition);
                }
            }
        }
        #endregion

        #region Invite Connection Functions

        /// <summary>
        /// Connects to the invite's region and starts a coroutine that joins the room once the
        /// connection is ready.
        /// </summary>
        public virtual void JoinInvite(string roomId, CloudRegionCode region)
        {
            ConnectToServer(region);
            StartCoroutine(LaunchWhenPossibleInvite(roomId));
        }

        private IEnumerator LaunchWhenPossibleInvite(string roomId)
        {
            while(!PhotonNetwork.connectedAndReady)
            {
                yield return null;
            }

            JoinRoom(roomId);
        }

        /// <summary>
        /// Searches the lobby's cached room list by name. Rooms marked Competitive and rooms whose
        /// C4 value is 2 or more are skipped, and null is returned if nothing matches.
        /// </summary>
        public RoomInfo GetRoomInfo(string roomName)
        {
            RoomInfo[] roomInfos = PhotonNetwork.GetRoomList();
            List<RoomInfo> validRooms = new List<RoomInfo>(roomInfos);

            for (int i = 0; i < validRooms.Count; ++i)
            {
                if(validRooms[i].customProperties.ContainsKey("C3")
                    && (int)validRooms[i].customProperties["C3"] == (int)MatchType.Competitive)
                {
                    continue;
                }

                if (validRooms[i].customProperties.ContainsKey("C4")
                    && (int)validRooms[i].customProperties["C4"] >= 2)
                {
                    continue;
                }

                if (validRooms[i].name == roomName)
                {
                    return validRooms[i];
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Release builds, or builds with an empty custom level queue, use the platform's playable
        /// levels; other builds use the custom queue.
        /// </summary>
        public List<Arena> GetPlayableArenas()
        {
            return IsExpectedConnectionType(ConnectionType.Release) || Constants.CustomLevelQueue.IsNullOrEmpty() ? GameControl.Instance.Platform.GetPlayableLevels() : Constants.CustomLevelQueue;
        }

        public Arena GetRandomArena(Arena exludeArena = Arena.None)
        {
            var availableArenas = GetPlayableArenas();

            return GetRandomArena(availableArenas, exludeArena);
        }

        /// <summary>
        /// An empty or null list falls back to AspisPrison. A single entry is returned even if it
        /// equals the excluded arena. Only with two or more entries is the excluded arena avoided.
        /// </summary>
        public Arena GetRandomArena(List<Arena> selectableArenas, Arena exludeArena = Arena.None)
        {
            if (selectableArenas.IsNullOrEmpty())
                return Arena.AspisPrison;

            if (selectableArenas.Count == 1)
                return selectableArenas[0];

            return selectableArenas.GetRandomElement(exludeArena);
        }
    }
}
