/*
 * Drives Photon matchmaking from the mirror menu. A connect request from Mirror starts a
 * coroutine. For ranked play it scans every available region for joinable rooms; for hosting it
 * only pings the regions. It then joins or creates a room on the best region. Region results
 * collect in m_wandsRegions, which SortRegions and UpdateMatches rebuild and sort by ping. Photon
 * callbacks carry the flow on: reaching the master enters the lobby, joining a room loads the
 * match scene, and failures unlock interaction and reset the mirror menu through OnError. A room
 * found full on join is left, and its arena is stored so the next lobby join retries it.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Network
{
	public class NetworkCrib : NetworkMain
	{
		private bool m_roomListUpdated = false;
		private bool m_gotAllRegions = false;
		private bool m_foundMatch = false;
		private Coroutine m_onConnectToMatchWaitForRegions = null;
		/// <summary>
		/// Holds the arena to retry after a full room; -1 means no retry is pending.
		/// </summary>
		private int m_reconnectLevel = -1; // There is zero associated with the Arena enum for empty values
        private readonly List<WandsRegion> m_wandsRegions = new List<WandsRegion>();

        public bool MatchesUpdated { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            Mirror.onConnectToMatch += OnConnectToMatch;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Unsubscribing on disable keeps a disabled component from starting matchmaking
            // coroutines.
            Mirror.onConnectToMatch -= OnConnectToMatch;
        }

        private void OnConnectToMatch(JoinState joinState, Arena selectedLevel)
        {
            // The coroutine handle is kept so OnError can stop the search midway.
            m_onConnectToMatchWaitForRegions = StartCoroutine(OnConnectToMatchWaitForRegions(joinState, selectedLevel));
        }

        private IEnumerator OnConnectToMatchWaitForRegions(JoinState joinState, Arena selectedLevel)
        {
            UI_Mirus.Instance.WriteMirrorMessage(-1, "Connecting");

            switch (joinState)
            {
                case JoinState.Ranked:
                    // Started by name so the StopCoroutine calls with the same string can end it;
                    // Unity stops string-started coroutines only by name.
                    StartCoroutine("WriteSearchStatus");

                    UpdateRankedMatches();
                    // UpdateMatches sets MatchesUpdated only after all regions are scanned and
                    // sorted by ping, so this loop sees the finished list.
                    while (!MatchesUpdated)
                        yield return null;

                    StopCoroutine("WriteSearchStatus");

                    yield return JoinMatchIfExists(true);
                    if (m_foundMatch)
                        yield break;

                    if (m_wandsRegions.IsEmpty())
                    {
                        OnError("ConnectionFailed", "[OnConnectToMatch no region found]");
                        yield break;
                    }

                    // With no joinable room, the lowest-ping region that answered hosts a new
                    // competitive room on a random arena.
                    yield return ChangeServer(m_wandsRegions[0].RegionCode);
                    CreateRoom(null, GetRandomArena(), MatchType.Competitive);                   
                    break;

                case JoinState.HostPublic:
                    // Hosting skips the room scan; SortRegions only measures ping per region.
                    yield return SortRegions();
                    if (m_wandsRegions.IsEmpty())
                    {
                        OnError("ConnectionFailed", "[OnConnectToMatch no region found]");
                        yield break;
                    }

                    yield return ChangeServer(m_wandsRegions[0].RegionCode);
                    CreateRoom(null, selectedLevel, MatchType.Public);
                    break;

                case JoinState.HostInviteOnly:
                    yield return SortRegions();
                    if (m_wandsRegions.IsEmpty())
                    {
                        OnError("ConnectionFailed", "[OnConnectToMatch no region found]");
                        yield break;
                    }

                    yield return ChangeServer(m_wandsRegions[0].RegionCode);
                    CreateRoom(null, selectedLevel, MatchType.InviteOnly);

                    break;

                case JoinState.Exploration:

                    yield return SortRegions();
                    if (m_wandsRegions.IsEmpty())
                    {
                        OnError("ConnectionFailed", "[OnConnectToMatch no region found]");
                        yield break;
                    }

                    yield return ChangeServer(m_wandsRegions[0].RegionCode);
                    CreateRoom(null, selectedLevel, MatchType.Exploration);
                    break;
            }
        }

        /// <summary>
        /// Walks regions in ping order and joins a room in the first region that has any, so a
        /// nearer region wins over a closer rating. When several rooms exist, they are ordered by
        /// their distance from the player's value. For example, with a rating of 1200, rooms with
        /// C0 values of 1100 and 1250 give differences of 100 and 50, so the 1250 room is joined.
        /// </summary>
        private IEnumerator JoinMatchIfExists(bool ranked)
        {
            m_foundMatch = false;
            if (m_wandsRegions == null)
                yield break;

            int playerRating = (int)PlayerProperty.GetPlayerProperty("EL");
            int playerLevel = GameControl.Instance.Player.Data.LevelData.Level;

            foreach (WandsRegion wandsRegion in m_wandsRegions)
            {
                List<RoomInfo> roomsInRegion = wandsRegion.Rooms.ToList();

                //no rooms found
                if (roomsInRegion == null || roomsInRegion.IsEmpty())
                    continue;

                //more than 1 room found
                if (roomsInRegion.Count > 1)
                {
                    //check for match
                    if (ranked)
                    {
                        roomsInRegion.Sort(delegate (RoomInfo a, RoomInfo b)
                        {
                            return Mathf.Abs((int)a.customProperties["C0"] - playerRating).CompareTo(Mathf.Abs((int)b.customProperties["C0"] - playerRating));
                        });
                    }
                    else
                    {
                        roomsInRegion.Sort(delegate (RoomInfo a, RoomInfo b)
                        {
                            return Mathf.Abs((int)a.customProperties["C1"] - playerLevel).CompareTo(Mathf.Abs((int)b.customProperties["C1"] - playerLevel));
                        });
                    }
                }

                // The client must be on the room's region server before JoinRoom can find the room
                // by name.
                yield return ChangeServer(wandsRegion.RegionCode);
                JoinRoom(roomsInRegion[0].name);

                // Tells the caller to stop searching; it is reset to false on entry so a previous
                // result cannot carry over.
                m_foundMatch = true;
                break;
            }
        }

        /// <summary>
        /// Cycles the trailing dots 1, 2, 3, 1 and so on. A dotCount of 1 prints "." and then
        /// becomes 1%3+1 = 2; 2 prints ".." and becomes 3; 3 prints "..." and becomes 3%3+1 = 1.
        /// </summary>
        private IEnumerator WriteSearchStatus()
        {
            WaitForSeconds wait = new WaitForSeconds(0.45f);
            int dotCount = 1;

            while (true)
            {
                string dots = ".";
                for (int i = 1; i < dotCount; i++)
                {
                    dots += ".";
                }

                dotCount %= 3;
                dotCount++;

                UI_Mirus.Instance.WriteMirrorMessage(-1, "SearchingMatch", dots);

                yield return wait;
            }
        }

        private void OnError(string mirrorMessageTerm, string mirrorMessageAddOn)
        {
            // Interaction and look locks are released so the player can use the menu again after a
            // failure.
            Interactable.LockAllInteraction = false;
            Interactable.LockAllLook = false;

            // Stop trying to find a Match
            if (m_onConnectToMatchWaitForRegions != null)
            {
                StopCoroutine(m_onConnectToMatchWaitForRegions);
                m_onConnectToMatchWaitForRegions = null;
            }

            StopCoroutine("WriteSearchStatus");

            if (UI_Mirus.Instance != null)
            {
                // The technical add-on text is shown only in the Debug connection type; other
                // types show the plain message.
                UI_Mirus.Instance.WriteMirrorMessage(mirrorMessageTerm, GameControl.Instance.ConnectionType == ConnectionType.Debug ? mirrorMessageAddOn : string.Empty);
                UI_Mirus.Instance.SetMirrorOptionsActive(MirusMenuType.Start);
            }
        }

        public override void OnConnectionFail(DisconnectCause cause)
        {
            OnError("ConnectionFailed", "\n[OnConnectionFail: " + cause.ToString() + "]");
        }

        public override void OnFailedToConnectToPhoton(DisconnectCause cause) //from PUN
        {
            OnError("ConnectionFailed", "\n[OnFailedToConnectToPhoton: " + cause.ToString() + "]");
        }

        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg) //from PUN
        {
            OnError("JoinFailSimple", "\n[OnPhotonJoinRoomFailed: " + codeAndMsg + "]");
        }

        public override void OnConnectedToPhoton() //should get called when only connecting to the master
        {
            base.OnConnectedToPhoton();
        }

        public override void OnConnectedToMaster()
        {
            // Entering the default lobby leads to OnJoinedLobby, which publishes the player's
            // properties.
            PhotonNetwork.JoinLobby();

            // Falls back to "Unknown" when the platform reports no account ID.
            string AccountID = string.IsNullOrEmpty(GameControl.Instance.Platform.AccountID) ? "Unknown" : GameControl.Instance.Platform.AccountID;
            SetPlayerInfo(AccountID);
        }

        public override void OnJoinedLobby()
        {
            //called only when you join your first lobby
            base.OnJoinedLobby();
            PlayerProperty.SetPlayerProperty("WI", true);
            PlayerProperty.SetPlayerProperty("P1", GameControl.Instance.Platform.AllowsPositionTracking);
            PlayerProperty.SetPlayerProperty("PL", GameControl.Instance.Player.Data.LevelData.Level);
            PlayerProperty.SetPlayerProperty("UN", GameControl.Instance.Player.Data.UnlockedData.UnlockedSpells.Count);
            PlayerProperty.SetPlayerProperty("G0", false);
            PlayerProperty.SetPlayerProperty("G2", false);
            PlayerProperty.SetPlayerProperty("G3", false);
            PlayerProperty.SetPlayerProperty("P0", GameControl.Instance.GetInputAim());

            // A retry queued by Disconnect runs on this lobby join; resetting to -1 stops later
            // lobby joins from retrying again.
            if (m_reconnectLevel >= 0)
            {
                StartCoroutine(ReconnectToMatch(m_reconnectLevel));
                m_reconnectLevel = -1;
            }
        }

        public override void OnJoinedRoom()
        {
            //if someone joined your room just before you did, when you join it will show that 2 people are in the room
            if (GetRoomIsFull())
                Disconnect();
            else
            {
                SetActivePlayers();

                PhotonNetwork.isMessageQueueRunning = false; //stop recieving messages
                PhotonNetwork.LeaveLobby();
                if (UI_Mirus.Instance == null)
                    return;
                UI_Mirus.Instance.WriteMirrorMessage("Connecting", null);

                // StopAllCoroutines also ends the search-status and matchmaking coroutines, so
                // none of them keeps changing servers after the room is joined.
                StopAllCoroutines();
                StartCoroutine(ConnectToMatch());
            }
        }

        /// <summary>
        /// The arena must be read from the room's C8 property before SceneLoaded leaves the room;
        /// OnJoinedLobby later uses the stored value to retry.
        /// </summary>
        private void Disconnect()
        {
            PlayerProperty.SetPlayerProperty("WI", false);
            UI_Mirus.Instance.WriteMirrorMessage("JoinFail");
            m_reconnectLevel = (int)System.Enum.Parse(typeof(Arena), (string)PhotonNetwork.room.customProperties["C8"]);
            SceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
            StopAllCoroutines();
        }

        private IEnumerator ReconnectToMatch(int level)
        {
            // Waits a random 0.1 to 0.45 seconds, then asks the mirror to load the stored level;
            // the mirror handle is disabled only when that load starts.
            yield return new WaitForSeconds(Random.Range(0.1f, 0.45f));

            if (MonoSingleton<Mirror>.Instance.LoadLevel(level))
                InteractObject.SetIObjsActive(typeof(MirrorHandle), false); // Disable mirror button
            else
                InteractObject.SetIObjsActive(typeof(MirrorHandle), true);  // Enable mirror button
        }

        private IEnumerator ConnectToMatch()
        {
            yield return new WaitForSeconds(1.0f);

            // Checked again after the one-second wait, since another player may have filled the
            // room in the meantime.
            if (GetRoomIsFull())
            {
                Disconnect();
                yield break;
            }

            Arena arena = (Arena)System.Enum.Parse(typeof(Arena), (string)PhotonNetwork.room.customProperties["C8"]);
            if (arena == Arena.None)
                yield break;

            UI_Mirus.Instance.WriteMirrorMessage("StartMatch", null);


            // The four listed versus types all load the shared Lobby scene. Exploration loads the
            // scene named after the Arena value, and any other type throws.
            MatchType matchType = (MatchType)(int)PhotonNetwork.room.customProperties["C3"];
            switch (matchType)
            {
                case MatchType.Competitive:
                case MatchType.Public:
                case MatchType.InviteOnly:
                case MatchType.Exhibition:
                    LevelLoader.Instance.LoadLevel("Lobby", 3.0f);
                    break;
                case MatchType.Exploration:
                    LevelLoader.Instance.LoadLevel(arena.ToString(), 3.0f);
                    break;
                default:
                    throw new System.NotImplementedException("JoinState not implemented: " + MonoSingleton<Mirror>.Instance.JoinState);
            }

            if (MonoSingleton<Mirror>.Instance == null)
                yield break;
            MonoSingleton<Mirror>.Instance.StartMatch();
        }

        public override void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            // Captured before LeaveRoom so the blackboard choice below still knows a room was
            // left.
            bool wasInRoom = PhotonNetwork.room != null;
            if(wasInRoom) //only disconnect from room if you're in that room (this prevents multiple people trying to disconnect from the room)
            {
                PlayerProperty.SetPlayerProperty("SC", 0);
                GameControl.Instance.LoadLeaderboards();
                SoundManager.Instance.PlayMusic(0);
                PhotonNetwork.LeaveRoom(); //must leave the room
            }
            else if(PhotonNetwork.connected) //match over, but leaving from the lobby
            {
                PhotonNetwork.Disconnect(); //cannot disconnect when in a room
            }

            // After a room, the blackboard shows leaderboards, except in the Showcase and Trailer
            // connection types; otherwise it shows the tutorial.
            if(wasInRoom && !IsExpectedConnectionType(ConnectionType.Showcase, ConnectionType.Trailer))
                MonoSingleton<BlackboardUI>.Instance.ToggleBlackboard(BlackboardState.Leaderboards);
            else
                MonoSingleton<BlackboardUI>.Instance.ToggleBlackboard(BlackboardState.Tutorial);

            base.SceneLoaded(scene, loadMode);
        }

        public override void OnDisconnectedFromPhoton() //from PUN
        {
        }

        public void UpdateRankedMatches()
        {
            // Cleared before the scan starts so waiters block until this scan finishes.
            MatchesUpdated = false;
            StartCoroutine("UpdateMatches", true);
        }

        public void UpdatePrivateMatches()
        {
            MatchesUpdated = false;
            // The friends list is emptied here because CheckRooms refills it for each region
            // through IterateCasualMatches.
            UI_Mirus.Instance.ClearFriends();
            StartCoroutine("UpdateMatches", false);
        }

        private IEnumerator SortRegions()
        {
            m_wandsRegions.Clear();
            foreach (CloudRegionCode regionCode in GameControl.Instance.Platform.AvailableRegions)
            {
                // Each region is joined in turn just to read its ping. The client ends up on the
                // last region, so callers switch to m_wandsRegions[0] afterwards.
                yield return ChangeServer(regionCode, true);

                m_wandsRegions.Add(new WandsRegion()
                {
                    RegionCode = regionCode,
                    Ping = PhotonNetwork.GetPing()
                });
            }

            m_wandsRegions.Sort(delegate (WandsRegion a, WandsRegion b)
            {
                return a.Ping.CompareTo(b.Ping);
            });
        }

        private IEnumerator UpdateMatches(bool ranked)
        {
            m_wandsRegions.Clear();

            foreach (CloudRegionCode regionCode in GameControl.Instance.Platform.AvailableRegions)
            {
                // Reset before switching so the room-list flag from the previous region cannot end
                // the wait in CheckRooms early.
                m_roomListUpdated = false;

                yield return ChangeServer(regionCode, true);

                // if lobby is wrong type, leave
                if (PhotonNetwork.insideLobby && PhotonNetwork.lobby != m_sqlLobby)
                {
                    PhotonNetwork.LeaveLobby();
                    while (PhotonNetwork.insideLobby)
                        yield return null;
                }

                // join correct type
                if (!PhotonNetwork.insideLobby)
                {
                    PhotonNetwork.JoinLobby(m_sqlLobby);
                    // Both leaving and joining are awaited by polling insideLobby once per frame.
                    while (!PhotonNetwork.insideLobby)
                        yield return null;
                }

                yield return CheckRooms(ranked, regionCode);
            }

            m_wandsRegions.Sort(delegate (WandsRegion a, WandsRegion b)
            {
                return a.Ping.CompareTo(b.Ping);
            });

            MatchesUpdated = true;
        }

        public override void OnReceivedRoomListUpdate()
        {
            // The list counts as complete when it is null or when its length equals the room count
            // the peer reports.
            m_roomListUpdated = PhotonNetwork.GetRoomList() == null || PhotonNetwork.GetRoomList().Length == PhotonNetwork.networkingPeer.RoomsCount;
        }

        /// <summary>
        /// Waits up to five seconds of frame time for the room list. On timeout the region is never
        /// added to m_wandsRegions, so it is neither joined nor used for hosting.
        /// </summary>
        private IEnumerator CheckRooms(bool ranked, CloudRegionCode regionCode)
        {
            // wait for all rooms to update
            float currentTime = 0.0f;
            while (!m_roomListUpdated && currentTime < 5.0f)
            {
                currentTime += Time.deltaTime;
                yield return null;
            }

            if (currentTime >= 5.0f)
                yield break;

            RoomInfo[] roomList = PhotonNetwork.GetRoomList();

            roomList = roomList.Where(room => (int)room.customProperties["C4"] == 1)       //room is active?
                               .Where(room => !(bool)room.customProperties["C6"])          //room is not full?
                               .Where(room => !((MatchType)(int)room.customProperties["C3"]).ContainsFlag(MatchType.Hidden)).ToArray(); //NOT special event match or Exploration?

            // With tracking allowed, only rooms with a C2 of at least 1 remain. Without it, rooms
            // with a C2 of at most 1 remain, unless opponent tracking is enabled, in which case C2
            // is not checked.
            if (GameControl.Instance.Platform.AllowsPositionTracking)
                roomList = roomList.Where(room => (int)room.customProperties["C2"] >= 1).ToArray(); //room tracking committ
            else if(!GameControl.Instance.PositionalTrackingOpponentEnabled)
                roomList = roomList.Where(room => (int)room.customProperties["C2"] <= 1).ToArray(); //No Tracking committment

            if (ranked)
                roomList = roomList.Where(room => (int)room.customProperties["C3"] == 1).ToArray(); //Room is ranked?
            else
                IterateCasualMatches(roomList);

            m_wandsRegions.Add(new WandsRegion()
            {
                RegionCode = regionCode,
                Ping = PhotonNetwork.GetPing(),
                Rooms = roomList
            });
        }

        /// <summary>
        /// Rooms whose C8 arena is not playable on this platform are skipped. The opponent name is
        /// P1's text before the first '/', cut to 18 characters, so "Name/Extra" gives "Name" and a
        /// 20-character name keeps its first 18.
        /// </summary>
        private void IterateCasualMatches(RoomInfo[] roomList)
        {
            List<Arena> playableLevels = GameControl.Instance.Platform.GetPlayableLevels();
            foreach (RoomInfo room in roomList)
            {
                if (room == null)
                    continue;

                Arena arena = (Arena)System.Enum.Parse(typeof(Arena), (string)room.customProperties["C8"]);
                if (playableLevels.Contains(arena))
                {
                    string opponentName = ((string)room.customProperties["P1"]).Split('/')[0];
                    if (opponentName.Length > 18)
                        opponentName = opponentName.Substring(0, 18);

                    // The last argument marks rooms whose C3 equals 1, the same test the ranked
                    // filter uses.
                    UI_Mirus.Instance.AddFriend(opponentName, m_connectedRegion, room, (int)room.customProperties["C3"] == 1);
                }
            }
        }
    }
}
