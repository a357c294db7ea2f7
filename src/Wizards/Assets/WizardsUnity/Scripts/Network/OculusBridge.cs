using System;
using System.Collections.Generic;
using UnityEngine;

public class OculusBridge : PlatformBridge
{
    private int m_launchType;

    public override PlatformTypes Type
    {
        get
        {
            return PlatformTypes.GearVR;
        }
    }
    public override int LaunchType
    {
        get
        {
            return m_launchType;
        }
    }
    public override string AccountID
    {
        get;
        protected set;
    }
    public override Texture AccountImage
    {
        get;
        protected set;
    }
    public override List<string> FriendNamesList
    {
        get;
        protected set;
    }
    public override bool IsInitialized
    {
        get
        {
            return Oculus.Platform.Core.IsInitialized();
        }
    }
    public override bool IsFriendsUpdated
    {
        get;
        protected set;
    }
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
    public string[] RoomUsersList
    {
        get;
        protected set;
    }

    public override void InitializeCore()
    {
        Oculus.Platform.Core.Initialize("YOUR_OCULUS_APP_ID");

        CheckLaunchDetails();        
    }

    void RequestLeaderboardCreate()
    {
    }

    void OnDisable()
    {
        CancelInvoke();
    }

    void Update()
    {
        Oculus.Platform.Request.RunCallbacks();
    }

    public void CheckEntitlement()
    {
        if (Oculus.Platform.Core.IsInitialized())
        {
            Oculus.Platform.Entitlements.IsUserEntitledToApplication().OnComplete(GetEntitlementCallback);
        }
    }

    public override bool CanGetLoggedInUser(bool forcePush = false)
    {
        if(!Oculus.Platform.Core.IsInitialized())
        {
            return false;
        }
        Oculus.Platform.Users.GetLoggedInUser().OnComplete(GetUserCallback);
        return true;
    }
    public override void GetLoggedInFriends()
    {
        IsFriendsUpdated = false;
        Oculus.Platform.Users.GetLoggedInUserFriends().OnComplete(GetFriendsCallback);
    }

    void GetInvitableUsers()
    {
        Oculus.Platform.Rooms.GetInvitableUsers().OnComplete(GetInvitableUsersCallback);
    }

    public void InviteUser(string roomID, string inviteToken)
    {
        PrintDebug("Trying to invite token " + inviteToken + " to room " + roomID);
        Oculus.Platform.Rooms.InviteUser(System.Convert.ToUInt64(roomID), inviteToken).OnComplete(InviteUserCallback);
    }

    public void GetUserNonce()
    {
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
        Oculus.Platform.Leaderboards.GetEntries(leaderboardName, 10, Oculus.Platform.LeaderboardFilterType.None, Oculus.Platform.LeaderboardStartAt.Top).OnComplete(callback);
    }
    public void GetLeaderboardEntries(string leaderboardName, int limit, Oculus.Platform.LeaderboardFilterType filter, Oculus.Platform.LeaderboardStartAt startAt, Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList>.Callback callback)
    {
        Oculus.Platform.Leaderboards.GetEntries(leaderboardName, limit, filter, startAt).OnComplete(callback);
    }
    public override void WriteLeaderboardEntry(int value, string leaderboardName = null)
    {
        if (string.IsNullOrEmpty(leaderboardName))
        {
            leaderboardName = "Wands_Global_Rating";
        }

        byte[] buffer = new byte[4] { 84, 101, 115, 116 };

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
        Oculus.Platform.Models.LaunchDetails launchDetails = new Oculus.Platform.Models.LaunchDetails(Oculus.Platform.CAPI.ovr_ApplicationLifecycle_GetLaunchDetails());
        if (launchDetails == null)
        {
            PrintDebug("launch details null");
            return;
        }
        CurrentRoomID = launchDetails.RoomID;
        Oculus.Platform.Models.UserList users = launchDetails.Users;
        RoomUsersList = new string[users.Count];
        for (int i = 0; i < users.Count; i++)
        {
            RoomUsersList[i] = users[i].OculusID;
        }
        switch (launchDetails.LaunchType)
        {
            case Oculus.Platform.LaunchType.Unknown:
                m_launchType = (int)UserLaunchType.Unknown;
                break;
            case Oculus.Platform.LaunchType.Normal:
                m_launchType = (int)UserLaunchType.Normal;
                break;
            case Oculus.Platform.LaunchType.Invite:
                m_launchType = (int)UserLaunchType.Invited;
                break;
            case Oculus.Platform.LaunchType.Coordinated:
                m_launchType = (int)UserLaunchType.Social;
                break;
        }

    }
    public void LeaveSocialRoom()
    {
        if(LaunchType != (int)UserLaunchType.Social || string.IsNullOrEmpty(CurrentRoomID.ToString()))
        {
            return;
        }
        m_launchType = (int)UserLaunchType.Normal;
        LeaveRoom(CurrentRoomID.ToString());
    }
    private void AddFieldsAchievement(string achievementName, string fields)
    {
        Oculus.Platform.Achievements.AddFields(achievementName, fields).OnComplete(achievementFieldsCallback);
    }

    private void AddCountAchievement(string achievementName, string count)
    {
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
            throw new System.Exception("User with device " + GameControl.DeviceID + " is not entitled to use app");
        }
    }

    private void GetUserCallback(Oculus.Platform.Message<Oculus.Platform.Models.User> msg)
    {
        if (!msg.IsError)
        {
            Oculus.Platform.Models.User user = msg.Data;
            AccountID = user.OculusID;
            SetEncryptionKey(user.ID.ToString());
            PlayerProperty.SetPlayerProperty("ID", user.ID.ToString());
        }
        else
        {
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug(string.Format("Received get user error: {0}", e.Message));
        }
        GameControl.Instance.AccountIDFetchComplete();
    }

    public void CreateAndJoinPrivateRoom(Oculus.Platform.RoomJoinPolicy joinPolicy, string maxUsers)
    {
        Oculus.Platform.Rooms.CreateAndJoinPrivate((Oculus.Platform.RoomJoinPolicy)System.Convert.ToUInt32(joinPolicy), System.Convert.ToUInt32(maxUsers), false).OnComplete(CreateAndJoinPrivateRoomCallback);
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

    private void joinRoom(string roomID)
    {
        PrintDebug("Trying to join room " + roomID);
        Oculus.Platform.Rooms.Join(System.Convert.ToUInt64(roomID), true).OnComplete(joinRoomCallback);
    }

    private void LeaveRoom(string roomID)
    {
        Oculus.Platform.Rooms.Leave(System.Convert.ToUInt64(roomID)).OnComplete(leaveRoomCallback);
    }

    private void setRoomDescription(string roomID, string description)
    {
        PrintDebug("Trying to set description " + description + " to room " + roomID);
        Oculus.Platform.Rooms.SetDescription(System.Convert.ToUInt64(roomID), description).OnComplete(getCurrentRoomCallback);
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
        if (MonoSingleton<MainMenuLogo>.Instance != null)
        {
            // We are in Main menu so skip debug print in debug console
        }
        else if (MonoSingleton<CribController>.Instance != null)
        {
            MonoSingleton<CribController>.Instance.WriteDebug(msg);
        }
        else if (SceneControl.Instance != null)
        {
            SceneControl.Instance.LocalPlayer.Wielder.WriteDebug(msg);
        }
    }

    private void OutputRoomDetails(Oculus.Platform.Models.Room room)
    {
        PrintDebug("Room ID: " + room.ID + ", AppID: " + room.ApplicationID + ", Description: " + room.Description);
        PrintDebug("MaxUsers: " + room.MaxUsers + " Users in room: " + room.Users.Data.Count);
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
            CurrentRoom = msg.Data;
            OutputRoomDetails(CurrentRoom);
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
            OutputRoomDetails(msg.Data);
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

    private void GetFriendsCallback(Oculus.Platform.Message<Oculus.Platform.Models.UserList> msg)
    {

        if (!msg.IsError)
        {
            Oculus.Platform.Models.UserList friendsList = msg.Data;

            if (friendsList.Count > 0)
            {
                if (FriendNamesList == null)
                {
                    FriendNamesList = new List<string>();
                }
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

        IsFriendsUpdated = true;
    }

    private void GetInvitableUsersCallback(Oculus.Platform.Message<Oculus.Platform.Models.UserList> msg)
    {
        if (!msg.IsError)
        {
            PrintDebug("Received get invitable users success");
            Oculus.Platform.Models.UserList inviteableUsers = msg.Data;
            OutputUserArray(inviteableUsers);
        }
        else
        {
            PrintDebug("Received get invitable users error");
            Oculus.Platform.Models.Error e = msg.GetError();
            PrintDebug("Error: " + e.Message);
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



}
