// Stand-in for the Oculus Platform SDK: Core, Request/Message, Users, Entitlements, Rooms, Voip, Achievements, Leaderboards.
// A request answers on the next frame (or at Request.RunCallbacks); rooms, achievements and leaderboards live in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns.Platforms;

namespace Oculus.Platform
{
    using Oculus.Platform.Models;

    public enum LeaderboardFilterType { None = 0, Friends = 1 }

    public enum LeaderboardStartAt { Top = 0, CenteredOnViewer = 1, CenteredOnViewerOrTop = 2 }

    public enum AchievementType { Unknown = 0, Simple = 1, Bitfield = 2, Count = 3 }

    public enum LaunchType { Unknown = 0, Normal = 1, Invite = 2, Coordinated = 3, Deeplink = 4 }

    public enum RoomJoinPolicy { None = 0, Everyone = 1, FriendsOfMembers = 2, FriendsOfOwner = 3, InvitedUsers = 4 }

    public enum RoomType { Unknown = 0, Matchmaking = 1, Moderated = 2, Private = 3, Solo = 4 }

    public enum UserPresenceStatus { Unknown = 0, Online = 1, Offline = 2 }

    public enum PeerConnectionState { Unknown = 0, Connected = 1, Timeout = 2, Closed = 3 }

    public class Message
    {
        public delegate void Callback(Message message);

        public enum MessageType
        {
            Unknown,
            Platform_InitializeAsynchronous,
            Entitlement_GetIsViewerEntitled,
            User_Get,
            User_GetLoggedInUser,
            User_GetLoggedInUserFriends,
            User_GetUserProof,
            User_GetAccessToken,
            Room_CreateAndJoinPrivate,
            Room_Get,
            Room_GetCurrent,
            Room_Join,
            Room_Leave,
            Room_SetDescription,
            Room_UpdateDataStore,
            Room_InviteUser,
            Room_GetInvitableUsers,
            Notification_Room_RoomUpdate,
            Notification_Room_InviteAccepted,
            Notification_GetRoomInvites,
            Notification_MarkAsRead,
            Notification_Voip_ConnectRequest,
            Notification_Voip_StateChange,
            Achievements_Unlock,
            Achievements_AddCount,
            Achievements_AddFields,
            Achievements_GetAllDefinitions,
            Achievements_GetAllProgress,
            Leaderboard_GetEntries,
            Leaderboard_WriteEntry,
            Matchmaking_Enqueue,
        }

        private readonly Error m_error;

        internal Message(MessageType type, Error error)
        {
            Type = type;
            m_error = error;
        }

        public MessageType Type { get; private set; }
        public ulong RequestID { get; internal set; }
        public bool IsError { get { return m_error != null; } }

        public Error GetError()
        {
            return m_error;
        }

        public AchievementProgressList GetAchievementProgressList()
        {
            Message<AchievementProgressList> message = this as Message<AchievementProgressList>;
            return message == null ? null : message.Data;
        }

        public AchievementDefinitionList GetAchievementDefinitions()
        {
            Message<AchievementDefinitionList> message = this as Message<AchievementDefinitionList>;
            return message == null ? null : message.Data;
        }
    }

    public class Message<T> : Message
    {
        public new delegate void Callback(Message<T> message);

        internal Message(MessageType type, T data, Error error) : base(type, error)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    public class Request
    {
        private static ulong s_nextId = 1;
        private Action<Message> m_handler;

        internal Request(Message message)
        {
            RequestID = s_nextId++;
            message.RequestID = RequestID;
            PlatformLoop.NextFrame(() =>
            {
                if (m_handler != null)
                {
                    m_handler(message);
                }
            });
        }

        public ulong RequestID { get; private set; }

        public Request OnComplete(Message.Callback callback)
        {
            m_handler = message => callback(message);
            return this;
        }

        /// <summary>Delivers the answers that are due (they are also delivered at the start of each frame).</summary>
        public static void RunCallbacks()
        {
            PlatformLoop.RunQueued();
        }

        internal void Handle(Action<Message> handler)
        {
            m_handler = handler;
        }

        internal static Request Answer(Message.MessageType type, Error error = null)
        {
            return new Request(new Message(type, error ?? Core.Check()));
        }

        internal static Request<T> Answer<T>(Message.MessageType type, Func<T> data, Error error = null)
        {
            Error failure = error ?? Core.Check();
            return new Request<T>(new Message<T>(type, failure == null ? data() : default(T), failure));
        }

        internal static Request<T> Fail<T>(Message.MessageType type, int code, string text)
        {
            return Answer<T>(type, null, Core.Check() ?? new Error(code, text));
        }
    }

    public sealed class Request<T> : Request
    {
        internal Request(Message<T> message) : base(message)
        {
        }

        public Request<T> OnComplete(Message<T>.Callback callback)
        {
            Handle(message => callback((Message<T>)message));
            return this;
        }
    }

    public static class CAPI
    {
        /// <summary>The launch details handle; read it with new LaunchDetails(handle) (set by LaunchDetails.StandInSetLaunch).</summary>
        public static IntPtr ovr_ApplicationLifecycle_GetLaunchDetails()
        {
            return IntPtr.Zero;
        }
    }

    public static class Core
    {
        private static bool s_initialized;

        static Core()
        {
            PlatformLoop.OnReset(() => s_initialized = false);
        }

        public static void Initialize(string appId = null)
        {
            s_initialized = true;
        }

        public static bool IsInitialized()
        {
            return s_initialized;
        }

        internal static Error Check()
        {
            return s_initialized ? null : new Error(-1, "Oculus Platform not initialized: call Core.Initialize first.");
        }
    }

    public static class Users
    {
        static Users()
        {
            PlatformLoop.OnReset(StandInFriends.Clear);
        }

        /// <summary>Test knob: the user's friends (the logged-in user's friends, and the users a room invite can go to).</summary>
        public static readonly List<User> StandInFriends = new List<User>();

        /// <summary>The signed-in user: the machine's user name, a stable id hashed from machine + user name.</summary>
        internal static User Me
        {
            get
            {
                return new User
                {
                    ID = StandInUser.Id & 0x7FFFFFFFFFFFFFFFUL,
                    OculusID = StandInUser.Name,
                    Presence = "",
                    PresenceStatus = UserPresenceStatus.Online,
                    InviteToken = "",
                    ImageURL = "",
                    SmallImageUrl = "",
                };
            }
        }

        public static Request<User> GetLoggedInUser()
        {
            return Request.Answer(Message.MessageType.User_GetLoggedInUser, () => Me);
        }

        public static Request<UserList> GetLoggedInUserFriends()
        {
            return Request.Answer(Message.MessageType.User_GetLoggedInUserFriends, () => new UserList(StandInFriends));
        }

        public static Request<UserProof> GetUserProof()
        {
            return Request.Answer(Message.MessageType.User_GetUserProof, () => new UserProof { Value = Guid.NewGuid().ToString("N") });
        }
    }

    public static class Entitlements
    {
        static Entitlements()
        {
            PlatformLoop.OnReset(() => StandInEntitled = false);
        }

        /// <summary>Test knob: false by default, so the check answers with an error (not entitled).</summary>
        public static bool StandInEntitled { get; set; }

        public static Request IsUserEntitledToApplication()
        {
            Error error = Core.Check() ?? (StandInEntitled ? null : new Error(1, "The user is not entitled to this application."));
            return Request.Answer(Message.MessageType.Entitlement_GetIsViewerEntitled, error);
        }
    }

    public static class Rooms
    {
        private static readonly Dictionary<ulong, Room> s_rooms = new Dictionary<ulong, Room>();
        private static ulong s_nextRoom = 100000001UL;
        private static ulong s_current;
        private static Message<Room>.Callback s_onUpdate;
        private static Message<string>.Callback s_onInviteAccepted;

        static Rooms()
        {
            PlatformLoop.OnReset(() =>
            {
                s_rooms.Clear();
                s_current = 0;
                s_onUpdate = null;
                s_onInviteAccepted = null;
                StandInLastInvite = null;
            });
        }

        /// <summary>Record: the last InviteUser call (room id, invite token); null if none.</summary>
        public static KeyValuePair<ulong, string>? StandInLastInvite { get; private set; }

        /// <summary>Test knob: the user accepts an invite to a room from outside the game (raises the invite-accepted notification).</summary>
        public static void StandInAcceptInvite(ulong roomID)
        {
            PlatformLoop.NextFrame(() =>
            {
                if (s_onInviteAccepted != null)
                {
                    s_onInviteAccepted(new Message<string>(Message.MessageType.Notification_Room_InviteAccepted, roomID.ToString(), null));
                }
            });
        }

        public static void SetRoomInviteAcceptedNotificationCallback(Message<string>.Callback callback)
        {
            s_onInviteAccepted = callback;
        }

        public static Request<Room> CreateAndJoinPrivate(RoomJoinPolicy joinPolicy, uint maxUsers, bool subscribeToUpdates = false)
        {
            if (Core.Check() != null)
            {
                return Request.Answer<Room>(Message.MessageType.Room_CreateAndJoinPrivate, null);
            }

            LeaveCurrent();
            Room room = new Room
            {
                ID = s_nextRoom++,
                ApplicationID = 0,
                Description = "",
                MaxUsers = maxUsers,
                Owner = Users.Me,
                Users = new UserList(new[] { Users.Me }),
                JoinPolicy = joinPolicy,
                Type = RoomType.Private,
                DataStore = new Dictionary<string, string>(),
            };
            s_rooms[room.ID] = room;
            s_current = room.ID;
            return Request.Answer(Message.MessageType.Room_CreateAndJoinPrivate, () => Copy(room));
        }

        public static Request<Room> Get(ulong roomID)
        {
            return Change(Message.MessageType.Room_Get, roomID, null);
        }

        public static Request<Room> GetCurrent()
        {
            if (s_current == 0)
            {
                return Request.Fail<Room>(Message.MessageType.Room_GetCurrent, 404, "The user is not in a room.");
            }

            return Change(Message.MessageType.Room_GetCurrent, s_current, null);
        }

        public static Request<Room> Join(ulong roomID, bool subscribeToUpdates = false)
        {
            Room target;
            if (s_rooms.TryGetValue(roomID, out target) && !target.Users.Data.Any(u => u.ID == Users.Me.ID) && target.Users.Count >= target.MaxUsers)
            {
                return Request.Fail<Room>(Message.MessageType.Room_Join, 409, "The room is full.");
            }

            return Change(Message.MessageType.Room_Join, roomID, room =>
            {
                if (s_current != roomID)
                {
                    LeaveCurrent();
                }

                if (!room.Users.Data.Any(u => u.ID == Users.Me.ID))
                {
                    room.Users.Data.Add(Users.Me);
                }

                s_current = roomID;
            });
        }

        public static Request<Room> Leave(ulong roomID)
        {
            return Change(Message.MessageType.Room_Leave, roomID, room =>
            {
                room.Users.Data.RemoveAll(u => u.ID == Users.Me.ID);
                if (room.Users.Count == 0)
                {
                    s_rooms.Remove(roomID);
                }

                if (s_current == roomID)
                {
                    s_current = 0;
                }
            });
        }

        public static Request<Room> SetDescription(ulong roomID, string description)
        {
            return Change(Message.MessageType.Room_SetDescription, roomID, room => room.Description = description);
        }

        public static Request<Room> UpdateDataStore(ulong roomID, Dictionary<string, string> data)
        {
            return Change(Message.MessageType.Room_UpdateDataStore, roomID, room =>
            {
                foreach (KeyValuePair<string, string> pair in data)
                {
                    room.DataStore[pair.Key] = pair.Value;
                }
            });
        }

        public static Request<Room> InviteUser(ulong roomID, string inviteToken)
        {
            return Change(Message.MessageType.Room_InviteUser, roomID, room => StandInLastInvite = new KeyValuePair<ulong, string>(roomID, inviteToken));
        }

        public static Request<UserList> GetInvitableUsers()
        {
            return Request.Answer(Message.MessageType.Room_GetInvitableUsers, () => new UserList(Users.StandInFriends));
        }

        private static Request<Room> Change(Message.MessageType type, ulong roomID, Action<Room> change)
        {
            Room room;
            if (Core.Check() != null || !s_rooms.TryGetValue(roomID, out room))
            {
                return Request.Answer<Room>(type, null, Core.Check() ?? new Error(404, "No room with id " + roomID + "."));
            }

            if (change != null)
            {
                change(room);
                if (s_onUpdate != null)
                {
                    Message<Room>.Callback onUpdate = s_onUpdate;
                    Room snapshot = Copy(room);
                    PlatformLoop.NextFrame(() => onUpdate(new Message<Room>(Message.MessageType.Notification_Room_RoomUpdate, snapshot, null)));
                }
            }

            Room answer = Copy(room);
            return Request.Answer(type, () => answer);
        }

        private static void LeaveCurrent()
        {
            if (s_current != 0 && s_rooms.ContainsKey(s_current))
            {
                Leave(s_current);
            }

            s_current = 0;
        }

        private static Room Copy(Room room)
        {
            return new Room
            {
                ID = room.ID,
                ApplicationID = room.ApplicationID,
                Description = room.Description,
                MaxUsers = room.MaxUsers,
                Owner = room.Owner,
                Users = new UserList(room.Users),
                JoinPolicy = room.JoinPolicy,
                Type = room.Type,
                DataStore = new Dictionary<string, string>(room.DataStore),
            };
        }
    }

    /// <summary>Voice chat: no audio; a connection to a peer reports Connected on the next frame, Stop reports Closed.</summary>
    public static class Voip
    {
        private static readonly Dictionary<ulong, PeerConnectionState> s_peers = new Dictionary<ulong, PeerConnectionState>();
        private static Message<NetworkingPeer>.Callback s_onConnectRequest;

        static Voip()
        {
            PlatformLoop.OnReset(() =>
            {
                s_peers.Clear();
                s_onConnectRequest = null;
            });
        }

        /// <summary>Record: connection state per peer user id.</summary>
        public static IReadOnlyDictionary<ulong, PeerConnectionState> StandInPeers { get { return s_peers; } }

        /// <summary>Test knob: a peer asks to connect (raises the connect-request callback on the next frame).</summary>
        public static void StandInRequestConnect(ulong userID)
        {
            PlatformLoop.NextFrame(() =>
            {
                if (s_onConnectRequest != null)
                {
                    s_onConnectRequest(new Message<NetworkingPeer>(Message.MessageType.Notification_Voip_ConnectRequest, new NetworkingPeer { ID = userID, State = PeerConnectionState.Unknown }, null));
                }
            });
        }

        public static void Start(ulong userID)
        {
            SetState(userID, PeerConnectionState.Connected);
        }

        public static void Accept(ulong userID)
        {
            SetState(userID, PeerConnectionState.Connected);
        }

        public static void Stop(ulong userID)
        {
            SetState(userID, PeerConnectionState.Closed);
        }

        public static void SetVoipConnectRequestCallback(Message<NetworkingPeer>.Callback callback)
        {
            s_onConnectRequest = callback;
        }

        private static void SetState(ulong userID, PeerConnectionState state)
        {
            PlatformLoop.NextFrame(() =>
            {
                s_peers[userID] = state;
            });
        }
    }

    /// <summary>Achievements as this user's progress in memory; a bitfield unlocks when every field is set.</summary>
    public static class Achievements
    {
        private static readonly Dictionary<string, AchievementProgress> s_progress = new Dictionary<string, AchievementProgress>();
        private static readonly Dictionary<string, AchievementType> s_types = new Dictionary<string, AchievementType>();

        static Achievements()
        {
            PlatformLoop.OnReset(() =>
            {
                s_progress.Clear();
                s_types.Clear();
            });
        }

        public static Request<AchievementUpdate> Unlock(string name)
        {
            return Update(Message.MessageType.Achievements_Unlock, name, AchievementType.Simple, p => true);
        }

        public static Request<AchievementUpdate> AddCount(string name, ulong count)
        {
            return Update(Message.MessageType.Achievements_AddCount, name, AchievementType.Count, p =>
            {
                p.Count += count;
                return false;
            });
        }

        public static Request<AchievementUpdate> AddFields(string name, string fields)
        {
            return Update(Message.MessageType.Achievements_AddFields, name, AchievementType.Bitfield, p =>
            {
                char[] merged = (p.Bitfield ?? "").PadRight(fields.Length, '0').ToCharArray();
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i] == '1')
                    {
                        merged[i] = '1';
                    }
                }

                p.Bitfield = new string(merged);
                return p.Bitfield.Length > 0 && p.Bitfield.All(c => c == '1');
            });
        }

        public static Request<AchievementDefinitionList> GetAllDefinitions()
        {
            return Request.Answer(Message.MessageType.Achievements_GetAllDefinitions, () => new AchievementDefinitionList(s_types.Select(pair => new AchievementDefinition
            {
                Name = pair.Key,
                Type = pair.Value,
                BitfieldLength = (uint)(s_progress[pair.Key].Bitfield ?? "").Length,
                Target = 0,
            })));
        }

        public static Request<AchievementProgressList> GetAllProgress()
        {
            return Request.Answer(Message.MessageType.Achievements_GetAllProgress, () => new AchievementProgressList(s_progress.Values.Select(p => new AchievementProgress
            {
                Name = p.Name,
                Bitfield = p.Bitfield,
                Count = p.Count,
                IsUnlocked = p.IsUnlocked,
                UnlockTime = p.UnlockTime,
            })));
        }

        private static Request<AchievementUpdate> Update(Message.MessageType type, string name, AchievementType kind, Func<AchievementProgress, bool> apply)
        {
            if (Core.Check() != null)
            {
                return Request.Answer<AchievementUpdate>(type, null);
            }

            AchievementProgress progress;
            if (!s_progress.TryGetValue(name, out progress))
            {
                progress = new AchievementProgress { Name = name, Bitfield = "" };
                s_progress[name] = progress;
                s_types[name] = kind;
            }

            bool justUnlocked = apply(progress) && !progress.IsUnlocked;
            if (justUnlocked)
            {
                progress.IsUnlocked = true;
                progress.UnlockTime = DateTime.UtcNow;
            }

            return Request.Answer(type, () => new AchievementUpdate { Name = name, JustUnlocked = justUnlocked });
        }
    }

    /// <summary>Leaderboards in memory: one entry per user, best score kept unless forceUpdate.</summary>
    public static class Leaderboards
    {
        private static readonly Dictionary<string, Dictionary<ulong, LeaderboardEntry>> s_boards = new Dictionary<string, Dictionary<ulong, LeaderboardEntry>>();

        static Leaderboards()
        {
            PlatformLoop.OnReset(s_boards.Clear);
        }

        public static Request<bool> WriteEntry(string leaderboardName, long score, byte[] extraData = null, bool forceUpdate = false)
        {
            if (Core.Check() != null)
            {
                return Request.Answer<bool>(Message.MessageType.Leaderboard_WriteEntry, null);
            }

            Dictionary<ulong, LeaderboardEntry> board;
            if (!s_boards.TryGetValue(leaderboardName, out board))
            {
                board = new Dictionary<ulong, LeaderboardEntry>();
                s_boards[leaderboardName] = board;
            }

            User me = Users.Me;
            LeaderboardEntry existing;
            bool updated = !board.TryGetValue(me.ID, out existing) || forceUpdate || score > existing.Score;
            if (updated)
            {
                board[me.ID] = new LeaderboardEntry { User = me, Score = score, Timestamp = DateTime.UtcNow, ExtraData = extraData ?? new byte[0] };
            }

            return Request.Answer(Message.MessageType.Leaderboard_WriteEntry, () => updated);
        }

        public static Request<LeaderboardEntryList> GetEntries(string leaderboardName, int limit, LeaderboardFilterType filter, LeaderboardStartAt startAt)
        {
            Dictionary<ulong, LeaderboardEntry> board;
            s_boards.TryGetValue(leaderboardName, out board);
            ulong me = Users.Me.ID;
            List<LeaderboardEntry> ranked = (board == null ? Enumerable.Empty<LeaderboardEntry>() : board.Values)
                .Where(e => filter != LeaderboardFilterType.Friends || e.User.ID == me)
                .OrderByDescending(e => e.Score).ThenBy(e => e.Timestamp)
                .Select((e, i) => new LeaderboardEntry { User = e.User, Rank = i + 1, Score = e.Score, Timestamp = e.Timestamp, ExtraData = e.ExtraData })
                .ToList();

            int start = 0;
            if (startAt != LeaderboardStartAt.Top)
            {
                int mine = ranked.FindIndex(e => e.User.ID == me);
                if (mine < 0 && startAt == LeaderboardStartAt.CenteredOnViewer)
                {
                    return Request.Fail<LeaderboardEntryList>(Message.MessageType.Leaderboard_GetEntries, 404, "The viewer is not yet ranked on leaderboard " + leaderboardName + ".");
                }

                start = mine < 0 ? 0 : Math.Max(0, Math.Min(mine - limit / 2, ranked.Count - limit));
            }

            return Request.Answer(Message.MessageType.Leaderboard_GetEntries, () => new LeaderboardEntryList(ranked.Skip(start).Take(Math.Max(0, limit))));
        }
    }
}
