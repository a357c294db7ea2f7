// Stand-in for the Oculus Platform SDK: the Oculus.Platform.Models data classes the game reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Oculus.Platform.Models
{
    /// <summary>A list model: Count, indexer, Data, foreach.</summary>
    public class ModelList<T> : IEnumerable<T>
    {
        protected readonly List<T> m_data;

        public ModelList(IEnumerable<T> items = null)
        {
            m_data = items == null ? new List<T>() : new List<T>(items);
        }

        public int Count { get { return m_data.Count; } }
        public T this[int index] { get { return m_data[index]; } }
        public List<T> Data { get { return m_data; } }

        public IEnumerator<T> GetEnumerator() { return m_data.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_data.GetEnumerator(); }
    }

    public class Error
    {
        public Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }
    }

    public class User
    {
        public ulong ID { get; set; }
        public string OculusID { get; set; }
        public string Presence { get; set; }
        public UserPresenceStatus PresenceStatus { get; set; }
        public string InviteToken { get; set; }
        public string ImageURL { get; set; }
        public string SmallImageUrl { get; set; }
    }

    public class UserList : ModelList<User>
    {
        public UserList(IEnumerable<User> users = null) : base(users)
        {
        }
    }

    public class UserProof
    {
        public string Value { get; set; }
    }

    public class Room
    {
        public ulong ID { get; set; }
        public ulong ApplicationID { get; set; }
        public string Description { get; set; }
        public uint MaxUsers { get; set; }
        public User Owner { get; set; }
        public UserList Users { get; set; }
        public RoomJoinPolicy JoinPolicy { get; set; }
        public RoomType Type { get; set; }
        public Dictionary<string, string> DataStore { get; set; }
    }

    public class LaunchDetails
    {
        private static LaunchType s_type = LaunchType.Normal;
        private static ulong s_roomId;
        private static List<User> s_users = new List<User>();

        static LaunchDetails()
        {
            StandIns.Platforms.PlatformLoop.OnReset(() => StandInSetLaunch(LaunchType.Normal, 0));
        }

        public LaunchDetails(IntPtr handle)
        {
            LaunchType = s_type;
            RoomID = s_roomId;
            Users = new UserList(s_users);
        }

        public LaunchType LaunchType { get; private set; }
        public ulong RoomID { get; private set; }
        public UserList Users { get; private set; }

        /// <summary>Test/host knob: how the app was launched (Normal by default; Invite/Coordinated with a room and its users).</summary>
        public static void StandInSetLaunch(LaunchType type, ulong roomId, params User[] users)
        {
            s_type = type;
            s_roomId = roomId;
            s_users = new List<User>(users ?? new User[0]);
        }
    }

    public class LeaderboardEntry
    {
        public User User { get; set; }
        public int Rank { get; set; }
        public long Score { get; set; }
        public DateTime Timestamp { get; set; }
        public byte[] ExtraData { get; set; }
    }

    public class LeaderboardEntryList : ModelList<LeaderboardEntry>
    {
        public LeaderboardEntryList(IEnumerable<LeaderboardEntry> entries) : base(entries)
        {
        }
    }

    public class AchievementDefinition
    {
        public string Name { get; set; }
        public AchievementType Type { get; set; }
        public uint BitfieldLength { get; set; }
        public ulong Target { get; set; }
    }

    public class AchievementDefinitionList : ModelList<AchievementDefinition>
    {
        public AchievementDefinitionList(IEnumerable<AchievementDefinition> items) : base(items)
        {
        }
    }

    public class AchievementProgress
    {
        public string Name { get; set; }
        public string Bitfield { get; set; }
        public ulong Count { get; set; }
        public bool IsUnlocked { get; set; }
        public DateTime UnlockTime { get; set; }
    }

    public class AchievementProgressList : ModelList<AchievementProgress>
    {
        public AchievementProgressList(IEnumerable<AchievementProgress> items) : base(items)
        {
        }
    }

    public class AchievementUpdate
    {
        public string Name { get; set; }
        public bool JustUnlocked { get; set; }
    }

    public class NetworkingPeer
    {
        public ulong ID { get; set; }
        public PeerConnectionState State { get; set; }
    }
}
