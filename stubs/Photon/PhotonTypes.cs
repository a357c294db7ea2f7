// Stand-in for Photon PUN 1.x: enums and small value types (targets, regions, states, lobbies, room options, RPC marker, message info, stream).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    ru = 11,
    rue = 12,
    cn = 13,
    none = 4
}

public enum DisconnectCause
{
    ExceptionOnConnect,
    Exception,
    DisconnectByServerTimeout,
    DisconnectByClientTimeout,
    DisconnectByServerLogic,
    InvalidRegion,
    MaxCcuReached
}

public enum ClientState
{
    PeerCreated,
    ConnectingToNameServer,
    Authenticating,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Leaving,
    Disconnecting,
    Disconnected
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}

public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

/// <summary>A lobby by name and type; rooms are listed in the lobby they were created in.</summary>
public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public string Name;
    public LobbyType Type;

    public TypedLobby()
    {
        Name = string.Empty;
        Type = LobbyType.Default;
    }

    public TypedLobby(string name, LobbyType type)
    {
        Name = name ?? string.Empty;
        Type = type;
    }

    internal bool SameAs(TypedLobby other)
    {
        other = other ?? Default;
        return Type == other.Type && (Name ?? string.Empty) == (other.Name ?? string.Empty);
    }

    public override string ToString()
    {
        return string.Format("lobby '{0}'[{1}]", Name, Type);
    }
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class Region
{
}

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    private readonly double timeStamp;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        timeStamp = timestamp;
        photonView = view;
    }

    public double timestamp
    {
        get { return timeStamp; }
    }

    public override string ToString()
    {
        return string.Format("[PhotonMessageInfo: Sender='{0}' Senttime={1}]", sender, timestamp);
    }
}

/// <summary>The value stream of OnPhotonSerializeView: written with SendNext, read in the same order with ReceiveNext.</summary>
public class PhotonStream
{
    private readonly bool write;
    private readonly List<object> data;
    private int currentItem;

    public bool isWriting
    {
        get { return write; }
    }

    public void SendNext(object obj)
    {
        if (write)
        {
            data.Add(obj);
        }
    }

    public object ReceiveNext()
    {
        if (write || currentItem >= data.Count)
        {
            return null;
        }
        return data[currentItem++];
    }

    public object PeekNext()
    {
        return write || currentItem >= data.Count ? null : data[currentItem];
    }
}

public static class SceneManagerHelper
{
    public static string ActiveSceneName
    {
        get { return SceneManager.GetActiveScene().name; }
    }
}

public static class PhotonHandler
{
    /// <summary>The region ConnectUsingSettings picks; when none, it "pings" (takes PhotonCloud.BestRegion) and stores it here.</summary>
    public static CloudRegionCode BestRegionCodeInPreferences
    {
        get { return PhotonCloud.bestRegionInPreferences; }
        set { PhotonCloud.bestRegionInPreferences = value; }
    }
}

/// <summary>The client's connection to the in-process server.</summary>
public class NetworkingPeer
{
    public string NameServerHost = "ns.exitgames.com";

    public CloudRegionCode CloudRegion { get; internal set; } = CloudRegionCode.none;

    /// <summary>Rooms in the server's statistics: the rooms listed in the current lobby.</summary>
    public int RoomsCount
    {
        get { return PhotonNetwork.insideLobby ? PhotonNetwork.GetRoomList().Length : PhotonNetwork.countOfRooms; }
    }

    public bool SendOutgoingCommands()
    {
        return false;
    }
}
