// Stand-in for Steamworks.NET: ids, lobby callbacks, SteamUser/SteamFriends/SteamMatchmaking. Lobbies live in this process.
using System;
using System.Collections.Generic;
using StandIns.Platforms;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object obj) { return obj is CSteamID && Equals((CSteamID)obj); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct HAuthTicket : IEquatable<HAuthTicket>
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }

        public bool Equals(HAuthTicket other) { return m_HAuthTicket == other.m_HAuthTicket; }
        public override bool Equals(object obj) { return obj is HAuthTicket && Equals((HAuthTicket)obj); }
        public override int GetHashCode() { return m_HAuthTicket.GetHashCode(); }
        public static bool operator ==(HAuthTicket a, HAuthTicket b) { return a.m_HAuthTicket == b.m_HAuthTicket; }
        public static bool operator !=(HAuthTicket a, HAuthTicket b) { return a.m_HAuthTicket != b.m_HAuthTicket; }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
        k_ELobbyTypeInvisible = 3,
    }

    public enum EChatEntryType
    {
        k_EChatEntryTypeInvalid = 0,
        k_EChatEntryTypeChatMsg = 1,
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseFull = 4,
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyChatMsg_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUser;
        public byte m_eChatEntryType;
        public uint m_iChatID;
    }

    public struct LobbyInvite_t
    {
        public ulong m_ulSteamIDUser;
    }

    /// <summary>A registered handler for one callback struct; handlers get what Steam posts, on the next frame.</summary>
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
        private DispatchDelegate m_func;

        static Callback()
        {
            PlatformLoop.OnReset(s_registered.Clear);
        }

        private Callback(DispatchDelegate func)
        {
            m_func = func;
            s_registered.Add(this);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Unregister()
        {
            s_registered.Remove(this);
        }

        public void Dispose()
        {
            Unregister();
        }

        internal static void Dispatch(T param)
        {
            foreach (Callback<T> callback in s_registered.ToArray())
            {
                if (callback.m_func != null)
                {
                    callback.m_func(param);
                }
            }
        }
    }

    public static class SteamAPI
    {
        /// <summary>
        /// Always true in this stub; in Steamworks.NET, Init returns false when the Steam client is
        /// not running or the API cannot start.
        /// </summary>
        public static bool Init()
        {
            return true;
        }

        /// <summary>
        /// Empty in this stub; in Steamworks.NET it shuts the Steam API down.
        /// </summary>
        public static void Shutdown()
        {
        }

        /// <summary>Test/host knob: post a callback as Steam would (e.g. a friend's GameLobbyJoinRequested_t); delivered next frame.</summary>
        public static void StandInPost<T>(T param)
        {
            PlatformLoop.NextFrame(() => Callback<T>.Dispatch(param));
        }
    }

    public static class SteamUser
    {
        private static uint s_lastTicket;

        static SteamUser()
        {
            PlatformLoop.OnReset(() => StandInOwnsApp = false);
        }

        /// <summary>Test knob: whether this user owns the app. False by default: no auth session ticket is issued.</summary>
        public static bool StandInOwnsApp { get; set; }

        public static CSteamID GetSteamID()
        {
            return new CSteamID(76561197960265728UL + (StandInUser.Id & 0xFFFFFFFFUL));
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            if (!StandInOwnsApp)
            {
                return HAuthTicket.Invalid;
            }

            // The stub's ticket is only the eight bytes of the user's SteamID; in Steamworks the
            // ticket is an opaque blob issued by Steam.
            byte[] ticket = BitConverter.GetBytes(GetSteamID().m_SteamID);
            pcbTicket = (uint)Math.Min(ticket.Length, Math.Min(cbMaxTicket, pTicket.Length));
            Array.Copy(ticket, pTicket, pcbTicket);
            return new HAuthTicket(++s_lastTicket);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return StandInUser.Name;
        }

        /// <summary>
        /// Does nothing in this stub; in Steamworks it opens the Steam overlay's invite dialog for
        /// the lobby.
        /// </summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }
    }

    public static class SteamMatchmaking
    {
        private sealed class Lobby
        {
            public readonly HashSet<ulong> Members = new HashSet<ulong>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly List<KeyValuePair<ulong, byte[]>> Chat = new List<KeyValuePair<ulong, byte[]>>();
            public int MaxMembers;
        }

        private static readonly Dictionary<ulong, Lobby> s_lobbies = new Dictionary<ulong, Lobby>();
        private static ulong s_nextLobby = 109775240000000001UL;
        private static ulong s_nextCall = 1;

        static SteamMatchmaking()
        {
            PlatformLoop.OnReset(s_lobbies.Clear);
        }

        private static ulong Me { get { return SteamUser.GetSteamID().m_SteamID; } }

        /// <summary>
        /// The stub ignores the lobby type, and it posts only LobbyCreated_t. In Steamworks the
        /// type sets who can find and join the lobby, and the creator also gets LobbyEnter_t for
        /// entering its own lobby.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            ulong id = s_nextLobby++;
            Lobby lobby = new Lobby { MaxMembers = cMaxMembers };
            lobby.Members.Add(Me);
            s_lobbies[id] = lobby;
            SteamAPI.StandInPost(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
            return new SteamAPICall_t { m_SteamAPICall = s_nextCall++ };
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            Lobby lobby;
            EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            if (s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby))
            {
                bool full = !lobby.Members.Contains(Me) && lobby.Members.Count >= lobby.MaxMembers;
                response = full ? EChatRoomEnterResponse.k_EChatRoomEnterResponseFull : EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                if (!full)
                {
                    lobby.Members.Add(Me);
                }
            }

            SteamAPI.StandInPost(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
            return new SteamAPICall_t { m_SteamAPICall = s_nextCall++ };
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            Lobby lobby;
            if (s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Members.Remove(Me) && lobby.Members.Count == 0)
            {
                s_lobbies.Remove(steamIDLobby.m_SteamID);
            }
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            Lobby lobby;
            string value;
            return s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Data.TryGetValue(pchKey, out value) ? value : "";
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            Lobby lobby;
            if (!s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby))
            {
                return false;
            }

            lobby.Data[pchKey] = pchValue;
            return true;
        }

        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            Lobby lobby;
            if (!s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || !lobby.Members.Contains(Me))
            {
                return false;
            }

            byte[] body = new byte[cubMsgBody];
            Array.Copy(pvMsgBody, body, cubMsgBody);
            lobby.Chat.Add(new KeyValuePair<ulong, byte[]>(Me, body));
            SteamAPI.StandInPost(new LobbyChatMsg_t
            {
                m_ulSteamIDLobby = steamIDLobby.m_SteamID,
                m_ulSteamIDUser = Me,
                m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg,
                m_iChatID = (uint)(lobby.Chat.Count - 1),
            });
            return true;
        }

        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pSteamIDUser = new CSteamID(0);
            peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
            Lobby lobby;
            if (!s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || iChatID < 0 || iChatID >= lobby.Chat.Count)
            {
                return 0;
            }

            KeyValuePair<ulong, byte[]> entry = lobby.Chat[iChatID];
            int length = Math.Min(entry.Value.Length, Math.Min(cubData, pvData.Length));
            Array.Copy(entry.Value, pvData, length);
            pSteamIDUser = new CSteamID(entry.Key);
            peChatEntryType = EChatEntryType.k_EChatEntryTypeChatMsg;
            return length;
        }
    }
}
