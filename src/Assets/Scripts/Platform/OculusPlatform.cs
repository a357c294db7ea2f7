/*
 * Wraps the Oculus Platform SDK for the game: sign-in, entitlement, private rooms and invites,
 * voice chat, achievements and leaderboards. InitializeCore starts the SDK, asks for entitlement,
 * registers the invite-accepted and voice-connect callbacks, then reads the launch details that
 * seed LaunchType and CurrentRoomID. Each SDK request is asynchronous, and its OnComplete callback
 * runs only when Update pumps Request.RunCallbacks, so results arrive on the main thread some
 * frames later. JoinRoom and CreateAndJoinPrivateRoom store an action that the join callback runs
 * after filling CurrentRoom and CurrentRoomID. Invites carry a Photon room and region in the
 * Oculus room description, which AcceptInvite splits to join the match. Voice chat keeps one peer
 * in m_voipPeerID, found through the Photon "ID" player property that GetUserCallback sets to the
 * local Oculus user id.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.PlayFab;
using Assets.Scripts.UI.HUD;
using UnityEngine;

namespace Assets.Scripts.Platform;

/// <summary>
/// Oculus Platform sign-in, entitlement, rooms and invites, voice chat, achievements and leaderboards: the base of RiftPlatform and GearVrPlatform.
/// </summary>
public abstract class OculusPlatform : Platform, IPlatformVoip, IPlatformFriendInvite, IPlatformAchievements
{
    /// <summary>
    /// Stays Normal until CheckLaunchDetails maps the SDK launch type. RoomInviteAcceptedCallback
    /// sets Invite while in the main menu, and LeaveRoom resets it to Normal.
    /// </summary>
    private LaunchType m_launchType = LaunchType.Normal;
    /// <summary>
    /// Each JoinRoom or CreateAndJoinPrivateRoom call overwrites this, so only the latest request's
    /// action runs. It is not cleared after use.
    /// </summary>
    private Action m_onJoinedRoom;
    /// <summary>
    /// Null while a GetInvitableUsers request is pending, an empty array after a failed one,
    /// otherwise the converted list. GetUserList returns it unchanged, so callers can tell pending
    /// (null) from empty.
    /// </summary>
    private FriendInformation[] m_invitableUsers;
    /// <summary>
    /// The one voice peer; 0 means none. ConnectVoip and accepted connect requests set it, and
    /// DisconnectVoip stops that peer and puts it back to 0.
    /// </summary>
    private ulong m_voipPeerID;
    protected IPlatformInput m_inputController;

    public override LaunchType LaunchType
    {
        get
        {
            return m_launchType;
        }
    }
    public override bool HasInitialized
    {
        get
        {
            return Oculus.Platform.Core.IsInitialized();
        }
    }
    /// <summary>
    /// Only the us region is offered on this platform.
    /// </summary>
    public override CloudRegionCode[] AvailableRegions { get { return new[] { CloudRegionCode.us }; } }
    public override string SignInErrorMessage => "Sign-in fail Oculus";
    /// <summary>The device's own id: the key of the OVR account made when Oculus sign-in failed (GameControl migrates its save).</summary>
    public string OculusPlatformSpecificID { get { return SystemInfo.deviceUniqueIdentifier; } }
    /// <summary>
    /// Relies on 0 meaning "no room", which is the value LeaveRoom writes.
    /// </summary>
    public bool InRoom { get { return CurrentRoomID != 0; } }
    /// <summary>
    /// Voice defaults to on while no "V0" pref is saved. SetVoipEnabled writes the same key.
    /// </summary>
    public bool IsVoipEnabled { get { return WandsSave.GetBoolPref("V0", true); } }
    public Oculus.Platform.Models.Room CurrentRoom
    {
        get;
        private set;
    }
    public UInt64 CurrentRoomID
    {
        get;
        private set;
    }
    public Oculus.Platform.Models.UserList RoomUsersList
    {
        get;
        protected set;
    }

    public override void InitializeCore()
    {
        // The object must be active so that Update runs; otherwise no request callback is ever
        // dispatched.
        gameObject.SetActive(true);
        // The core must be initialized first: CheckEntitlement and CanGetLoggedInUser do nothing
        // while IsInitialized is false.
        Oculus.Platform.Core.Initialize("YOUR_OCULUS_APP_ID");
        CheckEntitlement();
        Oculus.Platform.Rooms.SetRoomInviteAcceptedNotificationCallback(RoomInviteAcceptedCallback);
        Oculus.Platform.Voip.SetVoipConnectRequestCallback(VoipConnectRequestCallback);

        // Runs last, so LaunchType and any launch room are known once InitializeCore returns.
        CheckLaunchDetails();        
    }

    void RequestLeaderboardCreate()
    {
    }

    void OnDisable()
    {
        // Cancels any methods that were scheduled with Invoke on this component when it is
        // disabled.
        CancelInvoke();
    }

    void Update()
    {
        // Dispatches completed SDK responses to their OnComplete callbacks. Without this every
        // callback in this class stays pending.
        Oculus.Platform.Request.RunCallbacks();
    }

    public override void CheckEntitlement()
    {
        if (Oculus.Platform.Core.IsInitialized())
        {
            // The answer goes to GetEntitlementCallback, which throws when the user is not
            // entitled.
            Oculus.Platform.Entitlements.IsUserEntitledToApplication().OnComplete(GetEntitlementCallback);
        }
    }

    public override bool CanGetLoggedInUser(bool forcePush = false)
    {
        if(!Oculus.Platform.Core.IsInitialized())
        {
            return false;
        }
        // Returning true means only that the request was sent. AccountID and the other ids are
        // filled later in GetUserCallback.
        Oculus.Platform.Users.GetLoggedInUser().OnComplete(GetUserCallback);
        return true;
    }
    public override void GetLoggedInFriends()
    {
        // Cleared here and set back to true by GetFriendsCallback after both success and error, so
        // callers can poll it.
        IsFriendsUpdated = false;
        Oculus.Platform.Users.GetLoggedInUserFriends().OnComplete(GetFriendsCallback);
    }

    public void GetInvitableUsers()
    {
        // Null marks the request as pending until GetInvitableUsersCallback stores a list or an
        // empty array.
        m_invitableUsers = null;
        Oculus.Platform.Rooms.GetInvitableUsers().OnComplete(GetInvitableUsersCallback);
    }

    public void InviteUser(ulong roomID, string inviteToken)
    {
        PrintDebug("Trying to invite token " + inviteToken + " to room " + roomID);
        // inviteToken is the InviteToken taken from GetInvitableUsersCallback's list. The result
        // is only logged.
        Oculus.Platform.Rooms.InviteUser(roomID, inviteToken).OnComplete(InviteUserCallback);
    }

    public void GetUserNonce()
    {
        // Uses the logging-only callback. UpdateRating passes its own callback to the overload
        // below.
        GetUserNonce(UserProofCallback);
    }

    public void GetUserNonce(Oculus.Platform.Message<Oculus.Platform.Models.UserProof>.Callback callback)
    {
        Oculus.Platform.Users.GetUserProof().OnComplete(callback);
    }

    private void UserProofCallback(Oculus.Platform.Message<Oculus.Platform.Models.UserProof> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received user nonce generation success");
        }
        else
        {
            PrintDebug("Received user nonce generation error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    public void GetLeaderboardEntries(string leaderboardName, Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList>.Callback callback)
    {
        // Defaults to the top 10 entries with no filter.
        Oculus.Platform.Leaderboards.GetEntries(leaderboardName, 10, Oculus.Platform.LeaderboardFilterType.None, Oculus.Platform.LeaderboardStartAt.Top).OnComplete(callback);
    }
    public void GetLeaderboardEntries(string leaderboardName, int limit, Oculus.Platform.LeaderboardFilterType filter, Oculus.Platform.LeaderboardStartAt startAt, Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList>.Callback callback)
    {
        Oculus.Platform.Leaderboards.GetEntries(leaderboardName, limit, filter, startAt).OnComplete(callback);
    }
    public void WriteLeaderboardEntry(int value, string leaderboardName = null)
    {
        if (string.IsNullOrEmpty(leaderboardName))
        {
            leaderboardName = "Wands_Global_Rating";
        }

        // A fixed 4-byte payload is attached to the entry as its extra data.
        byte[] buffer = new byte[4] { 84, 101, 115, 116 };

        // leaderboardWriteCallback receives a bool result that reports whether the stored score
        // changed.
        Oculus.Platform.Leaderboards.WriteEntry(leaderboardName, System.Convert.ToInt32(value), buffer, true).OnComplete(leaderboardWriteCallback);
    }

    //Leaderboards

    private void leaderboardGetCallback(Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Leaderboard entry get success.");
            Oculus.Platform.Models.LeaderboardEntryList leaderboardEntries = msg.Data;
            foreach (Oculus.Platform.Models.LeaderboardEntry entry in leaderboardEntries)
            {
                PrintDebug(entry.Rank + ". " + entry.User.OculusID + " " + entry.Score + " " + entry.Timestamp);
            }
        }
        else
        {
            PrintDebug("Received leaderboard get error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void leaderboardWriteCallback(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            // WriteEntry completes with a Message<bool>, so this cast holds for non-error
            // messages.
            Oculus.Platform.Message<bool> writeMessage = (Oculus.Platform.Message<bool>)msg;
            if (writeMessage.Data)
            {
                PrintDebug("Score updated.");
            }
            else
            {
                PrintDebug("Score NOT updated.");
            }
        }
        else
        {
            PrintDebug("Received leaderboard write error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void CheckLaunchDetails()
    {
        // Reads the launch details straight from the native lifecycle API, once per
        // InitializeCore.
        Oculus.Platform.Models.LaunchDetails launchDetails = new Oculus.Platform.Models.LaunchDetails(Oculus.Platform.CAPI.ovr_ApplicationLifecycle_GetLaunchDetails());
        if (launchDetails == null)
        {
            PrintDebug("launch details null");
            return;
        }
        // For an invite launch this seeds CurrentRoomID before any join. CurrentRoom stays null
        // until a room callback fills it, so GetRoomDescription returns null until then.
        CurrentRoomID = launchDetails.RoomID;
        RoomUsersList = launchDetails.Users;
        // Unknown and Normal both map to Normal. Any other value leaves m_launchType unchanged.
        switch (launchDetails.LaunchType)
        {
            case Oculus.Platform.LaunchType.Unknown:
                m_launchType = LaunchType.Normal;
                break;
            case Oculus.Platform.LaunchType.Normal:
                m_launchType = LaunchType.Normal;
                break;
            case Oculus.Platform.LaunchType.Invite:
                m_launchType = LaunchType.Invite;
                break;
            case Oculus.Platform.LaunchType.Coordinated:
                m_launchType = LaunchType.Coordinated;
                break;
        }

    }
    public void LeaveRoom()
    {
        // The launch type is reset even when there is no room to leave.
        m_launchType = LaunchType.Normal;
        if(CurrentRoomID == 0)
        {
            return;
        }
        // The leave request is sent before the fields are cleared. leaveRoomCallback only logs, so
        // local room state is dropped at once rather than on the reply.
        LeaveRoom(CurrentRoomID);
        CurrentRoom = null;
        CurrentRoomID = 0;
    }
    private void AddFieldsAchievement(string achievementName, string fields)
    {
        Oculus.Platform.Achievements.AddFields(achievementName, fields).OnComplete(achievementFieldsCallback);
    }

    private void AddCountAchievement(string achievementName, string count)
    {
        // The count arrives as a string; for example, an increment of 3 becomes "3" and then 3UL.
        // A negative value makes Convert.ToUInt64 throw.
        Oculus.Platform.Achievements.AddCount(achievementName, System.Convert.ToUInt64(count)).OnComplete(achievementCountCallback);
    }

    private void GetEntitlementCallback(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            //indicates the user is entitled to use the application.
        }
        else
        {
            PrintDebug("You are NOT entitled to use this app.");
            // The throw happens inside the callback, so it surfaces from Update's RunCallbacks
            // call.
            throw new System.Exception("User with device " + GameControl.DeviceID + " is not entitled to use app");
        }
    }

    private void GetUserCallback(Oculus.Platform.Message<Oculus.Platform.Models.User> msg)
    {
        if (!msg.IsError)
        {
            Oculus.Platform.Models.User user = msg.Data;
            // AccountID holds the Oculus user name. EncryptionID and UserUniqueID hold the numeric
            // user id.
            AccountID = user.OculusID;
            EncryptionID = user.ID.ToString();
            UserUniqueID = user.ID;
            // Publishing the numeric id as the Photon "ID" property lets the other player's
            // GetOpponentID find this user for voice chat.
            PlayerProperty.SetPlayerProperty("ID", user.ID.ToString());
            // The account key is "OC_" plus the Oculus user name; for example, user name "player1"
            // gives "OC_player1".
            GameControl.Instance.AccountIDFetchComplete(new PlayFabManager(), "OC_" + AccountID, EncryptionID, true);
        }
        else
        {
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug(string.Format("Received get user error: {0}", e.Message));
            // On failure, the device identifier (the same value that OculusPlatformSpecificID
            // returns) is handed to GameControl in place of an Oculus id.
            GameControl.Instance.AccountIDFetchFailed(Type, SystemInfo.deviceUniqueIdentifier, e.Message);
        }
    }

    public void CreateAndJoinPrivateRoom(Action onJoinedRoom)
    {
        m_onJoinedRoom = onJoinedRoom;
        // The room is private, joinable only by invited users, and holds at most 2 users. The
        // final true subscribes to room updates.
        Oculus.Platform.Rooms.CreateAndJoinPrivate(Oculus.Platform.RoomJoinPolicy.InvitedUsers, 2, true).OnComplete(CreateAndJoinPrivateRoomCallback);
    }

    private void getCurrentRoom()
    {
        PrintDebug("Trying to get current room");
        Oculus.Platform.Rooms.GetCurrent().OnComplete(getCurrentRoomCallback);
    }

    private void getRoom(string roomID)
    {
        PrintDebug("Trying to get room " + roomID);
        Oculus.Platform.Rooms.Get(System.Convert.ToUInt64(roomID)).OnComplete(getCurrentRoomCallback);
    }

    public void JoinRoom(ulong roomID, Action onJoinedRoom)
    {
        PrintDebug("Trying to join room " + roomID);
        m_onJoinedRoom = onJoinedRoom;
        // true subscribes to updates for the joined room. joinRoomCallback fills the room fields
        // before it runs onJoinedRoom.
        Oculus.Platform.Rooms.Join(roomID, true).OnComplete(joinRoomCallback);
    }

    private void LeaveRoom(ulong roomID)
    {
        Oculus.Platform.Rooms.Leave(roomID).OnComplete(leaveRoomCallback);
    }

    public void SetRoomDescription(string description)
    {
        PrintDebug("Trying to set description " + description + " to room " + CurrentRoomID);
        // The reply goes to getCurrentRoomCallback, which refreshes CurrentRoom only when the
        // returned id matches CurrentRoomID. The new description is readable through
        // GetRoomDescription only after that reply.
        Oculus.Platform.Rooms.SetDescription(CurrentRoomID, description).OnComplete(getCurrentRoomCallback);
    }

    public string GetRoomDescription()
    {
        // Null before any room data has arrived, and after LeaveRoom.
        return CurrentRoom == null ? null : CurrentRoom.Description;
    }

    public FriendInformation[] GetUserList()
    {
        return m_invitableUsers;
    }

    /// <summary>Joins the Photon room named in the Oculus room's description ("room@£$€region").</summary>
    public void AcceptInvite()
    {
        // For example, "match42@£$€eu" splits into ["match42", "eu"]. A null or empty description
        // gives one element, and the method returns without joining.
        string[] roomInfo = (GetRoomDescription() ?? string.Empty).Split(new[] { "@£$€" }, StringSplitOptions.None);
        if (roomInfo.Length < 2)
        {
            return;
        }

        CloudRegionCode code = CloudRegionCode.us;
        Enum.TryParse(roomInfo[1], out code);
        // Element 0 is the Photon room name and element 1 the parsed region.
        NetworkMain.Instance.JoinInvite(roomInfo[0], code);
    }

    private void updateRoomDataStore(string roomID, string key, string value)
    {
        Dictionary<string, string> keyValueCollection = new Dictionary<string, string>();
        keyValueCollection.Add(key, value);
        PrintDebug("Trying to set k=" + key + " v=" + value + " for room " + roomID);
        Oculus.Platform.Rooms.UpdateDataStore(System.Convert.ToUInt64(roomID), keyValueCollection).OnComplete(getCurrentRoomCallback);
    }

    private void PrintDebug(string msg)
    {
        GameControl.PrintDebug(msg);
    }

    private void OutputRoomDetails(Oculus.Platform.Models.Room room)
    {
        PrintDebug("Room ID: " + room.ID + ", AppID: " + room.ApplicationID + ", Description: " + room.Description);
        PrintDebug("MaxUsers: " + room.MaxUsers + " Users in room: " + room.Users.Data.Count);
        // Owner can be null, so it is checked before its fields are read.
        if (room.Owner != null)
        {
            PrintDebug("Room owner: " + room.Owner.ID + " " + room.Owner.OculusID);
        }
        PrintDebug("Join Policy: " + room.JoinPolicy);
        PrintDebug("Room Type: " + room.Type);
        Oculus.Platform.Message.MessageType.Matchmaking_Enqueue.GetHashCode();

    }

    private void OutputUserArray(Oculus.Platform.Models.UserList users)
    {
        foreach (Oculus.Platform.Models.User user in users.Data)
        {
            PrintDebug("User: " + user.ID + " " + user.OculusID + " " + user.Presence + " " + user.InviteToken);
        }
    }

    private void achievementFieldsCallback(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Achievement fields added.");
        }
        else
        {
            PrintDebug("Received achievement fields add error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void achievementCountCallback(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Achievement count added.");
        }
        else
        {
            PrintDebug("Received achievement count add error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }
    private void achievementUnlockCallback(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Achievement unlocked");
        }
        else
        {
            PrintDebug("Received achievement unlock error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void achievementProgressCallback(Oculus.Platform.Message<Oculus.Platform.Models.AchievementProgressList> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received achievement progress success");
            Oculus.Platform.Models.AchievementProgressList progress = msg.GetAchievementProgressList();
            foreach (Oculus.Platform.Models.AchievementProgress item in progress.Data)
            {
                if (item.IsUnlocked)
                {
                    PrintDebug("Achievement Unlocked");
                }
                else
                {
                    PrintDebug("Achievement Locked");
                }
                PrintDebug("Current Bitfield: " + item.Bitfield);
                PrintDebug("Current Count: " + item.Count);
            }
        }
        else
        {
            PrintDebug("Received achievement progress error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void achievementDefinitionCallback(Oculus.Platform.Message<Oculus.Platform.Models.AchievementDefinitionList> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received achievement definitions success");
            Oculus.Platform.Models.AchievementDefinitionList definitions = msg.GetAchievementDefinitions();
            foreach (Oculus.Platform.Models.AchievementDefinition item in definitions.Data)
            {
                switch (item.Type)
                {
                    case Oculus.Platform.AchievementType.Simple:
                        PrintDebug("Achievement Type: Simple");
                        break;
                    case Oculus.Platform.AchievementType.Bitfield:
                        PrintDebug("Achievement Type: Bitfield");
                        PrintDebug("Bitfield Length: " + item.BitfieldLength);
                        PrintDebug("Target: " + item.Target);
                        break;
                    case Oculus.Platform.AchievementType.Count:
                        PrintDebug("Achievement Type: Count");
                        PrintDebug("Target: " + item.Target);
                        break;
                    default:
                        PrintDebug("Achievement Type: Unknown");
                        break;
                }
            }
        }
        else
        {
            PrintDebug("Received achievement definitions error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void CreateAndJoinPrivateRoomCallback(Oculus.Platform.Message<Oculus.Platform.Models.Room> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received create and join room success");
            // The room fields are filled before the callback runs, so onJoinedRoom can read
            // CurrentRoom and CurrentRoomID.
            CurrentRoom = msg.Data;
            CurrentRoomID = CurrentRoom.ID;
            OutputRoomDetails(CurrentRoom);
            m_onJoinedRoom?.Invoke();
        }
        else
        {
            PrintDebug("Received create and join room error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void getCurrentRoomCallback(Oculus.Platform.Message<Oculus.Platform.Models.Room> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received get room success");
            // Only a reply for the room already in CurrentRoomID replaces CurrentRoom. Replies for
            // other rooms are only logged.
            if (msg.Data.ID == CurrentRoomID)
            {
                CurrentRoom = msg.Data;
            }
            OutputRoomDetails(msg.Data);
        }
        else
        {
            PrintDebug("Received get room error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void joinRoomCallback(Oculus.Platform.Message<Oculus.Platform.Models.Room> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received join room success");
            CurrentRoom = msg.Data;
            CurrentRoomID = CurrentRoom.ID;
            OutputRoomDetails(msg.Data);
            m_onJoinedRoom?.Invoke();
        }
        else
        {
            PrintDebug("Received join room error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    private void leaveRoomCallback(Oculus.Platform.Message<Oculus.Platform.Models.Room> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received leave room success");
            OutputRoomDetails(msg.Data);
        }
        else
        {
            PrintDebug("Received leave room error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    protected void GetFriendsCallback(Oculus.Platform.Message<Oculus.Platform.Models.UserList> msg)
    {

        if (!msg.IsError)
        {
            Oculus.Platform.Models.UserList friendsList = msg.Data;

            // An empty list leaves FriendNamesList as it was, so the previous names are kept.
            if (friendsList.Count > 0)
            {
                if (FriendNamesList == null)
                {
                    FriendNamesList = new List<string>();
                }
                // The list is rebuilt from scratch, and Contains drops duplicate Oculus ids.
                FriendNamesList.Clear();

                for (int i = 0; i < friendsList.Count; i++)
                {
                    if (!FriendNamesList.Contains(friendsList[i].OculusID))
                    {
                        FriendNamesList.Add(friendsList[i].OculusID);
                    }
                }
            }
        }
        else
        {
            PrintDebug("Received get friends error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }

        // Set after both outcomes, so anything polling IsFriendsUpdated stops waiting even on
        // error.
        IsFriendsUpdated = true;
    }

    private void GetInvitableUsersCallback(Oculus.Platform.Message<Oculus.Platform.Models.UserList> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received get invitable users success");
            Oculus.Platform.Models.UserList inviteableUsers = msg.Data;
            OutputUserArray(inviteableUsers);
            // Copies only the four fields that FriendInformation needs from each SDK user.
            m_invitableUsers = inviteableUsers.Data.ConvertAll(user => new FriendInformation { OculusID = user.OculusID, InviteToken = user.InviteToken, SmallImageUrl = user.SmallImageUrl, PresenceStatus = user.PresenceStatus }).ToArray();
        }
        else
        {
            PrintDebug("Received get invitable users error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
            // An empty array on error tells callers the request finished, unlike the pending null.
            m_invitableUsers = new FriendInformation[0];
        }
    }

    private void InviteUserCallback(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received invite user success");
        }
        else
        {
            PrintDebug("Received invite user error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
        }
    }

    /// <summary>The user accepted an invite from outside the game: join that room, then its Photon room.</summary>
    private void RoomInviteAcceptedCallback(Oculus.Platform.Message<string> msg)
    {
        // Error messages are ignored, and nothing is joined.
        if (msg.IsError)
        {
            return;
        }

        // In the main menu the launch is marked as an invite. During a match the invite is dropped
        // when the game is full; otherwise the room is joined and the launch type is left
        // unchanged.
        if (GameControl.InMainMenu)
        {
            m_launchType = LaunchType.Invite;
        }
        else if (PlayerManager.Instance.IsGameFull)
        {
            return;
        }

        // msg.Data is the Oculus room id as text. AcceptInvite runs after joinRoomCallback has set
        // CurrentRoom, so it can read that room's description.
        JoinRoom(Convert.ToUInt64(msg.Data), AcceptInvite);
    }

    /// <summary>Updates the rating once the user is verified (a user proof), as the Oculus rating tracker did.</summary>
    public override void UpdateRating(int newRating)
    {
        // The rating is sent to GameControl only when the user proof returns without error.
        // Otherwise the update is dropped.
        GetUserNonce(msg =>
        {
            if (!msg.IsError)
            {
                GameControl.Instance.UpdateELO(newRating, true);
            }
        });
    }

    public override void OnSystemMenuPress(bool inWorkshop, bool applicationPaused)
    {
        // The menu is left alone in the workshop, in the lobby (while LobbyManager exists) and
        // when there is no HUD.
        if (inWorkshop || LobbyManager.Instance != null || HUD.Instance == null)
        {
            return;
        }

        // With the end menu showing, the press only repositions the HUD. Otherwise the menu opens
        // only while the application is not paused.
        if (HUD.Instance.IsEndMenuActive)
        {
            HUD.Instance.UpdatePosition();
        }
        else if (!applicationPaused)
        {
            HUD.Instance.DisableNotification(true);
            HUD.Instance.ToggleMenuActive(true);
        }
    }

    #region (Interface) IPlatformAchievements

    public void LoadAchievements()
    {
        // These are two independent requests whose results are only logged.
        Oculus.Platform.Achievements.GetAllDefinitions().OnComplete(achievementDefinitionCallback);
        Oculus.Platform.Achievements.GetAllProgress().OnComplete(achievementProgressCallback);
    }

    public void UnlockAchievement(WandsAchievement achievementType)
    {
        // The enum member's name is sent as the achievement API name, so each WandsAchievement
        // name must match an achievement defined for the app.
        Oculus.Platform.Achievements.Unlock(achievementType.ToString()).OnComplete(achievementUnlockCallback);
    }

    public void IncrementAchievement(WandsAchievement achievementType, int increment)
    {
        // The increment goes through AddCountAchievement, which turns it back into a ulong.
        AddCountAchievement(achievementType.ToString(), increment.ToString());
    }

    #endregion

    #region (Interface) IPlatformVoip

    public void SetVoipEnabled(bool enable)
    {
        // The choice is saved first, so IsVoipEnabled already reflects it when TryConnectVoip
        // checks it.
        WandsSave.SetPlayerPref("V0", enable);
        if (enable)
        {
            TryConnectVoip();
        }
        else
        {
            DisconnectVoip();
        }
    }

    /// <summary>Connects to the opponent in the Photon room (its player property "ID" holds its Oculus user id).</summary>
    public void TryConnectVoip()
    {
        // GetOpponentID returns 0 when no other player has a parseable "ID", and ConnectVoip then
        // does nothing.
        ConnectVoip(GetOpponentID(), true);
    }

    /// <param name="startConnection">Start the connection; else wait for the peer's connect request.</param>
    public void ConnectVoip(ulong userID, bool startConnection)
    {
        if (!IsVoipEnabled || userID == 0)
        {
            return;
        }

        // The peer is recorded even when startConnection is false, so VoipConnectRequestCallback
        // will accept that user's request.
        m_voipPeerID = userID;
        if (startConnection)
        {
            Oculus.Platform.Voip.Start(userID);
        }
    }

    public void DisconnectVoip()
    {
        if (m_voipPeerID == 0)
        {
            return;
        }

        // Stops the connection to the recorded peer. The id is then reset, so repeated calls do
        // nothing.
        Oculus.Platform.Voip.Stop(m_voipPeerID);
        m_voipPeerID = 0;
    }

    public void MuteOpponent(bool mute)
    {
        // Saves the inverse of mute under "V1": true means the opponent is heard.
        WandsSave.SetPlayerPref("V1", !mute);
    }

    private void VoipConnectRequestCallback(Oculus.Platform.Message<Oculus.Platform.Models.NetworkingPeer> msg)
    {
        ulong userID = msg.Data.ID;
        // A request is accepted only while voice is enabled and only from the recorded peer or the
        // current Photon opponent. Requests from anyone else are ignored.
        if (!IsVoipEnabled || (userID != m_voipPeerID && userID != GetOpponentID()))
        {
            return;
        }

        m_voipPeerID = userID;
        Oculus.Platform.Voip.Accept(userID);
    }

    private ulong GetOpponentID()
    {
        // Returns the first other player whose "ID" property parses as a ulong, or 0 when none
        // does.
        foreach (PhotonPlayer player in PhotonNetwork.otherPlayers)
        {
            ulong userID;
            if (ulong.TryParse(PlayerProperty.GetPlayerProperty("ID", player) as string, out userID))
            {
                return userID;
            }
        }

        return 0;
    }

    #endregion



}
