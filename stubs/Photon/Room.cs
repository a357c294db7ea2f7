// Stand-in for Photon PUN 1.x: RoomInfo, Room and PhotonPlayer (shared in-process by the local client and the simulated ones).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

/// <summary>A room as listed in a lobby: its custom properties hold only the properties listed for the lobby.</summary>
public class RoomInfo
{
    protected Hashtable customPropertiesField = new Hashtable();
    private int listedPlayerCount;

    public string name { get; protected set; }

    public virtual int playerCount
    {
        get { return listedPlayerCount; }
    }

    public Hashtable customProperties
    {
        get { return customPropertiesField; }
    }

    public virtual int maxPlayers { get; set; }
    public virtual bool open { get; set; }
    public virtual bool visible { get; set; }

    protected RoomInfo()
    {
    }

    internal RoomInfo(Room room)
    {
        name = room.name;
        listedPlayerCount = room.playerCount;
        maxPlayers = room.maxPlayers;
        open = room.open;
        visible = room.visible;
        foreach (string key in room.propertiesListedInLobby)
        {
            if (room.customProperties.ContainsKey(key))
            {
                customPropertiesField[key] = room.customProperties[key];
            }
        }
    }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", name, visible ? "visible" : "hidden", open ? "open" : "closed", playerCount, maxPlayers);
    }
}

/// <summary>A room on the in-process server; PhotonNetwork.room is the one the local client is in.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly List<PhotonRemoteClient.BufferedEvent> buffer = new List<PhotonRemoteClient.BufferedEvent>();
    internal CloudRegionCode region;
    internal TypedLobby lobby;
    internal int masterClientId;
    internal int nextActorId = 1;
    private bool isOpen = true;
    private bool isVisible = true;
    private int maxPlayerCount;

    internal Room(string roomName, RoomOptions options, TypedLobby typedLobby, CloudRegionCode cloudRegion)
    {
        options = options ?? new RoomOptions();
        name = roomName;
        isOpen = options.IsOpen;
        isVisible = options.IsVisible;
        maxPlayerCount = options.MaxPlayers;
        propertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        lobby = typedLobby ?? TypedLobby.Default;
        region = cloudRegion;
        if (options.CustomRoomProperties != null)
        {
            PhotonCloud.Merge(customPropertiesField, options.CustomRoomProperties);
        }
    }

    public string[] propertiesListedInLobby { get; private set; }

    public override int playerCount
    {
        get { return players.Count; }
    }

    public override int maxPlayers
    {
        get { return maxPlayerCount; }
        set { maxPlayerCount = value; PhotonCloud.RoomListChanged(this); }
    }

    public override bool open
    {
        get { return isOpen; }
        set { isOpen = value; PhotonCloud.RoomListChanged(this); }
    }

    public override bool visible
    {
        get { return isVisible; }
        set { isVisible = value; PhotonCloud.RoomListChanged(this); }
    }

    /// <summary>Merges the properties (a null value removes the key); with expected values set only when they all match. Every client in the room gets OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        PhotonCloud.SetRoomProperties(this, propertiesToSet, expectedValues);
    }

    internal bool IsFull
    {
        get { return maxPlayerCount > 0 && players.Count >= maxPlayerCount; }
    }

    internal PhotonPlayer Find(int id)
    {
        return players.FirstOrDefault(p => p.ID == id);
    }
}

/// <summary>A player: the local one (PhotonNetwork.player) or one of a simulated client (PhotonRemoteClient).</summary>
public class PhotonPlayer
{
    private readonly Hashtable properties = new Hashtable();
    private string nickName = string.Empty;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        this.isLocal = isLocal;
        ID = actorID;
        nickName = name ?? string.Empty;
    }

    public int ID { get; internal set; }

    public bool isLocal { get; private set; }

    public object TagObject { get; set; }

    public Hashtable customProperties
    {
        get { return properties; }
    }

    public string name
    {
        get { return nickName; }
        set { nickName = value ?? string.Empty; }
    }

    public bool isMasterClient
    {
        get
        {
            Room room = PhotonCloud.RoomOf(this);
            return room != null && room.masterClientId == ID;
        }
    }

    /// <summary>Merges the properties (a null value removes the key); in a room every client gets OnPhotonPlayerPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        PhotonCloud.SetPlayerProperties(this, propertiesToSet, expectedValues);
    }

    public static PhotonPlayer Find(int ID)
    {
        Room room = PhotonNetwork.room;
        if (room != null)
        {
            return room.Find(ID);
        }
        return PhotonNetwork.player.ID == ID ? PhotonNetwork.player : null;
    }

    public override string ToString()
    {
        return string.Format("#{0:00} '{1}'{2}", ID, name, isMasterClient ? "(master)" : string.Empty);
    }
}
