/*
 * Steam version of the Vive platform. Licensing and identity come from the Steam user, and invites
 * between players travel through two-member, friends-only Steam lobbies. A host calls
 * CreateAndJoinPrivateRoom. An invitee reaches GameInviteCallback from the Steam overlay or from
 * the +connect_lobby launch argument, joins the lobby, and then AcceptInvite passes the two
 * segments of the lobby description to NetworkMain.JoinInvite. Fullness is shared as a one-byte
 * lobby chat message, which SetRoomStatusCallback turns into the lobby's "status" data;
 * m_currentRoom and OnJoinedSteamLobby are the state these callbacks share.
 */
namespace Assets.Scripts.Platform
{
    using UnityEngine;
    using Photon;
    using Network;
    using System;
    using Enums;
    using Interfaces;
    using Steamworks;
    using UI;
    using UI.HUD;

    public class SteamPlatform : VivePlatform, IPlatformFriendInvite
    {
        private CSteamID m_currentRoom;
        /// <summary>
        /// Continuation that runs once a lobby is created or entered; set by
        /// CreateAndJoinPrivateRoom and JoinRoom.
        /// </summary>
        private Action OnJoinedSteamLobby;
        private Callback<GameLobbyJoinRequested_t> m_gameInviteCallback;
        private Callback<LobbyCreated_t> m_createLobbyCallback;
        private Callback<LobbyEnter_t> m_joinLobbyCallback;
        private Callback<LobbyChatMsg_t> m_messageReceivedCallback;
        private Callback<LobbyInvite_t> m_invitedToLobbyCallback;
        private LaunchType m_launchType = LaunchType.Normal;
        /// <summary>
        /// Reused one-byte buffer for status chat messages: 1 marks the room full and 0 marks it
        /// empty.
        /// </summary>
        private byte[] m_roomStatus = new byte[1];

        /// <summary>
        /// Registers the Steamworks callbacks; each handle is kept in a field so the registration
        /// stays referenced by this object.
        /// </summary>
        public SteamPlatform()
        {
            this.m_gameInviteCallback = Callback<GameLobbyJoinRequested_t>.Create(GameInviteCallback);
            this.m_createLobbyCallback = Callback<LobbyCreated_t>.Create(CreateLobbyCallback);
            this.m_joinLobbyCallback = Callback<LobbyEnter_t>.Create(JoinLobbyCallback);
            this.m_messageReceivedCallback = Callback<LobbyChatMsg_t>.Create(SetRoomStatusCallback);
            this.m_invitedToLobbyCallback = Callback<LobbyInvite_t>.Create(InvitedToLobbyCallback);
        }

        public override PlatformType Type
        {
            get { return PlatformType.Steam; }
        }

        public ulong CurrentRoomID { get; set; }

        public bool InRoom
        {
            // A lobby ID of zero means there is no current lobby.
            get { return (m_currentRoom.m_SteamID != 0); }
        }

        public override LaunchType LaunchType
        {
            get { return this.m_launchType; }
        }

        public override void InitializeCore()
        {
            // The object is activated first because AddComponent on an active object runs the new
            // component's Awake immediately, so SteamManager's Awake has run before
            // CheckEntitlement and the invite check call the Steam API.
            this.gameObject.SetActive(true);
            gameObject.AddComponent<SteamManager>();
            this.CheckEntitlement();
            CheckForInviteOnLaunch();
            base.SetOverride();
        }

        public override void CheckEntitlement()
        {
            // Requests an auth session ticket into a 1024-byte buffer; only whether the returned
            // handle is valid is used as the licence check.
            byte[] ticket = new byte[1024];
            uint ticketLength = 0;
            HAuthTicket authTicket = SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out ticketLength);
            if (authTicket != HAuthTicket.Invalid)
            {
                m_isUserAllowedToPlay = true;
                // CanGetLoggedInUser joins the prefix and persona name, e.g. persona "Wizard"
                // becomes the account "S_Wizard".
                m_userNamePrefix = "S_";
                AccountID = SteamFriends.GetPersonaName();
                EncryptionID = SteamUser.GetSteamID().ToString();
            }
            else
            {
                m_isUserAllowedToPlay = false;
                AccountID = null;
                EncryptionID = null;
            }
        }

        private void OnDisable()
        {
            // Removes the compositor skybox that InitializeCore set and stops coroutines started
            // on this object.
            base.ClearOverride();
            base.StopAllCoroutines();
        }

        private void CheckForInviteOnLaunch()
        {
            string[] args = System.Environment.GetCommandLineArgs();

            // Handles launch arguments such as "+connect_lobby" followed by "109775", where the
            // argument after the flag is the lobby ID; Convert.ToUInt64 throws if it is not a
            // number.
            int index = Array.IndexOf(args, "+connect_lobby");
            if(index >= 0 && index + 1 < args.Length)
            {
                ulong invite = Convert.ToUInt64(args[index + 1]);

                GameLobbyJoinRequested_t param = new GameLobbyJoinRequested_t
                {
                    m_steamIDLobby = new CSteamID(invite)
                };

                // Sends the launch lobby through the same path as an overlay invite.
                GameInviteCallback(param);
            }
        }

        public void CreateAndJoinPrivateRoom(Action onJoinedRoom)
        {
            OnJoinedSteamLobby = onJoinedRoom;
            // Friends-only lobby limited to two members; CreateLobbyCallback completes the join.
            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 2);
        }

        public void AcceptInvite()
        {
            // A lobby marked full ends the invite and clears the stored lobby ID.
            if (this.GetRoomStatus() == "full")
            {
                m_currentRoom.m_SteamID = 0;
                return;
            }

            // The description needs at least two segments joined by the separator string: the
            // first goes to JoinInvite and the second is parsed as a CloudRegionCode name such as
            // "us".
            string[] roomInfo = this.GetRoomDescription().Split(new[] { "@£$€" }, StringSplitOptions.None);
            if (roomInfo.Length < 2)
            {
                return;
            }

            CloudRegionCode code = CloudRegionCode.us;
            Enum.TryParse(roomInfo[1], out code);
            NetworkMain.Instance.JoinInvite(roomInfo[0], code);
            // Marks the room full in the lobby so that later invitees are turned away.
            this.SetRoomStatus(1);
        }

        public void JoinRoom(ulong roomId, Action onJoinedRoom)
        {
            // roomId is unsigned, so this check rejects only zero.
            if (roomId <= 0)
            {
                return;
            }

            OnJoinedSteamLobby = onJoinedRoom;
            SteamMatchmaking.JoinLobby(new CSteamID(roomId));
        }

        public void LeaveRoom()
        {
            this.m_launchType = LaunchType.Normal;
            if (m_currentRoom.m_SteamID != 0)
            {
                // The empty status is sent before LeaveLobby, while this client is still a lobby
                // member and can post to it.
                this.SetRoomStatus(0);
                SteamMatchmaking.LeaveLobby(m_currentRoom);
            }

            m_currentRoom.m_SteamID = 0;
            CurrentRoomID = 0;
        }

        public void GetInvitableUsers()
        {
            SteamFriends.ActivateGameOverlayInviteDialog(m_currentRoom);
        }

        private void SetRoomStatus(byte value)
        {
            this.m_roomStatus[0] = value;
            SteamMatchmaking.SendLobbyChatMsg(m_currentRoom, m_roomStatus, m_roomStatus.Length);
        }

        private string GetRoomStatus()
        {
            return SteamMatchmaking.GetLobbyData(m_currentRoom, "status");
        }

        public void SetRoomDescription(string description)
        {
            SteamMatchmaking.SetLobbyData(m_currentRoom, "description", description);
        }

        public string GetRoomDescription()
        {
            return SteamMatchmaking.GetLobbyData(m_currentRoom, "description");
        }

        public FriendInformation[] GetUserList()
        {
            return null;
        }

        public void InviteUser(ulong roomId, string inviteToken)
        {
        }

        private void CreateLobbyCallback(LobbyCreated_t param)
        {
            // A failed creation returns early and leaves the continuation set.
            if (param.m_eResult != EResult.k_EResultOK)
            {
                return;
            }

            CurrentRoomID = param.m_ulSteamIDLobby;
            m_currentRoom = new CSteamID(param.m_ulSteamIDLobby);
            // The continuation is cleared before it runs, so it fires at most once for this
            // creation.
            Action onJoined = OnJoinedSteamLobby;
            OnJoinedSteamLobby = null;
            if (onJoined != null)
            {
                onJoined();
            }

            // Announces the new lobby as empty, after the continuation has run.
            this.SetRoomStatus(0);
        }

        private void InvitedToLobbyCallback(LobbyInvite_t param)
        {
            var hud = HUD.Instance;
            if (hud == null)
            {
                return;
            }

            // The inviter is shown by numeric Steam ID, not by persona name.
            hud.ShowNotification ("HUD/Notification/InviteReceived", "FRIEND_NAME", param.m_ulSteamIDUser.ToString(), -1f, 0.01f);
        }

        private void GameInviteCallback(GameLobbyJoinRequested_t param)
        {
            if(param.m_steamIDLobby.m_SteamID == 0)
            {
                return;
            }

            // From the main menu the invite is flagged as an invite launch. During a game it is
            // dropped if the game is full and joined otherwise.
            if (GameControl.InMainMenu)
            {
                this.m_launchType = LaunchType.Invite;
            }
            else if (PlayerManager.Instance.IsGameFull)
            {
                return;
            }

            // AcceptInvite becomes the continuation that JoinLobbyCallback runs once Steam reports
            // the lobby entered.
            this.JoinRoom(param.m_steamIDLobby.m_SteamID, AcceptInvite);
        }

        private void JoinLobbyCallback(LobbyEnter_t param)
        {
            if (param.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                return;
            }

            this.CurrentRoomID = param.m_ulSteamIDLobby;
            this.m_currentRoom = new CSteamID(param.m_ulSteamIDLobby);
            // Unlike CreateLobbyCallback, this does not clear the continuation, so it stays set
            // until it is replaced.
            if (this.OnJoinedSteamLobby != null)
            {
                this.OnJoinedSteamLobby();
            }
        }

        private void SetRoomStatusCallback(LobbyChatMsg_t param)
        {
            CSteamID senderId;
            byte[] roomInformation = new byte[1];
            int length = 1;
            EChatEntryType type;
            // Reads only the first byte of the chat entry; a byte of 1 writes "full" to the
            // lobby's status data and any other value writes "empty", which GetRoomStatus reads
            // later.
            SteamMatchmaking.GetLobbyChatEntry(this.m_currentRoom, (int)param.m_iChatID, out senderId, roomInformation, length, out type);
            SteamMatchmaking.SetLobbyData(this.m_currentRoom, "status", roomInformation[0] == 1 ? "full" : "empty");
        }
    }
}
