// Stand-in for Photon PUN 1.x: PhotonNetwork, the local client's API (connecting, lobbies, rooms, instantiation, properties).
using System;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// The local client. Operations change the client's state at once where PUN does (Disconnect, the start of a connect/join/leave);
/// the server's answer and its callbacks arrive on the next frame through the message queue (see PhotonCloud).
/// </summary>
public static class PhotonNetwork
{
    public static NetworkingPeer networkingPeer
    {
        get { return PhotonCloud.peer; }
    }

    /// <summary>False (the default here): OnConnectedToMaster is raised and the code joins a lobby itself. True: a connect or a room leave joins the default lobby.</summary>
    public static bool autoJoinLobby
    {
        get { return PhotonCloud.autoJoinLobby; }
        set { PhotonCloud.autoJoinLobby = value; }
    }

    /// <summary>While false, nothing reaches the client: responses, callbacks and remote RPCs wait.</summary>
    public static bool isMessageQueueRunning
    {
        get { return PhotonCloud.queueRunning; }
        set { PhotonCloud.queueRunning = value; }
    }

    // ---- state ----

    public static ClientState connectionStateDetailed
    {
        get { return PhotonCloud.state; }
    }

    public static ConnectionState connectionState
    {
        get
        {
            switch (PhotonCloud.state)
            {
                case ClientState.PeerCreated:
                case ClientState.Disconnected:
                    return ConnectionState.Disconnected;
                case ClientState.ConnectingToNameServer:
                case ClientState.Authenticating:
                    return ConnectionState.Connecting;
                case ClientState.Disconnecting:
                    return ConnectionState.Disconnecting;
                default:
                    return ConnectionState.Connected;
            }
        }
    }

    public static bool connected
    {
        get { return connectionState == ConnectionState.Connected; }
    }

    public static bool connectedAndReady
    {
        get
        {
            ClientState s = PhotonCloud.state;
            return s == ClientState.ConnectedToMaster || s == ClientState.JoinedLobby || s == ClientState.Joined;
        }
    }

    public static bool insideLobby
    {
        get { return PhotonCloud.state == ClientState.JoinedLobby; }
    }

    public static bool inRoom
    {
        get { return PhotonCloud.state == ClientState.Joined; }
    }

    public static TypedLobby lobby
    {
        get { return PhotonCloud.lobby; }
    }

    public static Room room
    {
        get { return PhotonCloud.room; }
    }

    public static PhotonPlayer player
    {
        get { return PhotonCloud.local; }
    }

    public static bool isMasterClient
    {
        get { return room != null && room.masterClientId == player.ID; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return room == null ? new[] { player } : room.players.OrderBy(p => p.ID).ToArray(); }
    }

    public static PhotonPlayer[] otherPlayers
    {
        get { return room == null ? new PhotonPlayer[0] : room.players.Where(p => p != player).OrderBy(p => p.ID).ToArray(); }
    }

    /// <summary>Server time in seconds: the game clock (UnityEngine.Time.time), the same for every client in this process.</summary>
    public static double time
    {
        get { return Time.time; }
    }

    public static int GetPing()
    {
        int ping;
        return PhotonCloud.RegionPing.TryGetValue(networkingPeer.CloudRegion, out ping) ? ping : PhotonCloud.DefaultPing;
    }

    /// <summary>Players on the region's server: in its rooms, plus the local client when it is online and not in a room.</summary>
    public static int countOfPlayers
    {
        get
        {
            int inRooms = PhotonCloud.rooms.Where(r => r.region == networkingPeer.CloudRegion).Sum(r => r.playerCount);
            return inRooms + (connected && room == null ? 1 : 0);
        }
    }

    public static int countOfRooms
    {
        get { return connected ? PhotonCloud.rooms.Count(r => r.region == networkingPeer.CloudRegion) : 0; }
    }

    // ---- connecting ----

    /// <summary>Connects to the best region: PhotonHandler.BestRegionCodeInPreferences if set, else PhotonCloud.BestRegion (which it then stores).</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        CloudRegionCode region = PhotonHandler.BestRegionCodeInPreferences;
        if (region == CloudRegionCode.none)
        {
            region = PhotonCloud.BestRegion;
            PhotonHandler.BestRegionCodeInPreferences = region;
        }
        return Connect(region, gameVersion);
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        return Connect(region, gameVersion);
    }

    private static bool Connect(CloudRegionCode region, string version)
    {
        if (PhotonCloud.state != ClientState.PeerCreated && PhotonCloud.state != ClientState.Disconnected)
        {
            Debug.LogWarning("Connect() only works when disconnected. Current state: " + PhotonCloud.state);
            return false;
        }
        PhotonCloud.state = ClientState.ConnectingToNameServer;
        PhotonCloud.session++;
        PhotonCloud.Respond(() =>
        {
            if (!PhotonCloud.Reachable || region == CloudRegionCode.none)
            {
                PhotonCloud.state = ClientState.Disconnected;
                PhotonCloud.Send("OnFailedToConnectToPhoton", new object[] { region == CloudRegionCode.none ? DisconnectCause.InvalidRegion : DisconnectCause.ExceptionOnConnect });
                return;
            }
            networkingPeer.CloudRegion = region;
            PhotonCloud.state = ClientState.ConnectedToMaster;
            PhotonCloud.Send("OnConnectedToPhoton", new object[0]);
            ArriveOnMaster();
        });
        return true;
    }

    /// <summary>On the master server after connecting or leaving a room: OnConnectedToMaster, or the default lobby with autoJoinLobby.</summary>
    private static void ArriveOnMaster()
    {
        if (autoJoinLobby)
        {
            CompleteJoinLobby(TypedLobby.Default);
        }
        else
        {
            PhotonCloud.Send("OnConnectedToMaster", new object[0]);
        }
    }

    /// <summary>Goes offline at once (leaving the room); OnDisconnectedFromPhoton follows on the next frame.</summary>
    public static void Disconnect()
    {
        if (PhotonCloud.state == ClientState.PeerCreated || PhotonCloud.state == ClientState.Disconnected)
        {
            return;
        }
        PhotonCloud.DisconnectLocal();
        PhotonCloud.Post("OnDisconnectedFromPhoton");
    }

    public static bool SendOutgoingCommands()
    {
        return false;
    }

    // ---- lobbies ----

    public static bool JoinLobby()
    {
        return JoinLobby(TypedLobby.Default);
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (PhotonCloud.state != ClientState.ConnectedToMaster && PhotonCloud.state != ClientState.JoinedLobby)
        {
            Debug.LogWarning("JoinLobby() only works on the master server. Current state: " + PhotonCloud.state);
            return false;
        }
        typedLobby = typedLobby ?? TypedLobby.Default;
        PhotonCloud.Respond(() =>
        {
            if (PhotonCloud.state == ClientState.ConnectedToMaster || PhotonCloud.state == ClientState.JoinedLobby)
            {
                CompleteJoinLobby(typedLobby);
            }
        });
        return true;
    }

    private static void CompleteJoinLobby(TypedLobby typedLobby)
    {
        PhotonCloud.lobby = typedLobby;
        PhotonCloud.state = ClientState.JoinedLobby;
        PhotonCloud.Send("OnJoinedLobby", new object[0]);
        PhotonCloud.Send("OnReceivedRoomListUpdate", new object[0]);
    }

    public static bool LeaveLobby()
    {
        if (!insideLobby)
        {
            return false;
        }
        PhotonCloud.Respond(() =>
        {
            if (PhotonCloud.state == ClientState.JoinedLobby)
            {
                PhotonCloud.state = ClientState.ConnectedToMaster;
                PhotonCloud.Send("OnLeftLobby", new object[0]);
            }
        });
        return true;
    }

    /// <summary>The visible rooms of the current region listed in the current lobby (only the lobby-listed properties); empty outside a lobby.</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (!insideLobby)
        {
            return new RoomInfo[0];
        }
        return PhotonCloud.rooms
            .Where(r => r.visible && r.region == networkingPeer.CloudRegion && r.lobby.SameAs(lobby))
            .Select(r => new RoomInfo(r)).ToArray();
    }

    // ---- rooms ----

    private static bool CanCallRoomOperation(string operation)
    {
        if (PhotonCloud.state == ClientState.ConnectedToMaster || PhotonCloud.state == ClientState.JoinedLobby)
        {
            return true;
        }
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Current state: " + PhotonCloud.state);
        return false;
    }

    /// <summary>Starts a room operation; the answer comes on the next frame. A failed one puts the client back on the master server.</summary>
    private static bool RoomOperation(string operation, Func<object[]> complete, string failCallback)
    {
        if (!CanCallRoomOperation(operation))
        {
            return false;
        }
        ClientState before = PhotonCloud.state;
        PhotonCloud.state = ClientState.Joining;
        PhotonCloud.Respond(() =>
        {
            if (PhotonCloud.state != ClientState.Joining)
            {
                return;
            }
            object[] error = complete();
            if (error != null)
            {
                PhotonCloud.state = before;
                PhotonCloud.Send(failCallback, new object[] { error });
            }
        });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
    {
        TypedLobby inLobby = insideLobby ? lobby : TypedLobby.Default;
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        return RoomOperation("CreateRoom", () => CreateAndJoin(name, roomOptions, typedLobby ?? inLobby), "OnPhotonCreateRoomFailed");
    }

    public static bool JoinRoom(string roomName)
    {
        return RoomOperation("JoinRoom", () => JoinExisting(PhotonCloud.FindRoom(roomName, networkingPeer.CloudRegion)), "OnPhotonJoinRoomFailed");
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        TypedLobby inLobby = insideLobby ? lobby : TypedLobby.Default;
        return RoomOperation("JoinOrCreateRoom", () =>
        {
            Room existing = PhotonCloud.FindRoom(roomName, networkingPeer.CloudRegion);
            return existing != null ? JoinExisting(existing) : CreateAndJoin(roomName, roomOptions, typedLobby ?? inLobby);
        }, "OnPhotonJoinRoomFailed");
    }

    private static object[] CreateAndJoin(string roomName, RoomOptions options, TypedLobby typedLobby)
    {
        if (PhotonCloud.FindRoom(roomName, networkingPeer.CloudRegion) != null)
        {
            return new object[] { PhotonCloud.ErrorGameIdAlreadyExists, "A game with the specified id already exist." };
        }
        Room created = new Room(roomName, options, typedLobby, networkingPeer.CloudRegion);
        PhotonCloud.rooms.Add(created);
        EnterRoom(created, true);
        return null;
    }

    private static object[] JoinExisting(Room target)
    {
        if (target == null)
        {
            return new object[] { PhotonCloud.ErrorGameDoesNotExist, "Game does not exist" };
        }
        if (!target.open)
        {
            return new object[] { PhotonCloud.ErrorGameClosed, "Game closed" };
        }
        if (target.IsFull)
        {
            return new object[] { PhotonCloud.ErrorGameFull, "Game full" };
        }
        EnterRoom(target, false);
        return null;
    }

    /// <summary>The local player enters the room (master client of a room it creates); the room's cached events follow on the next frame.</summary>
    private static void EnterRoom(Room target, bool created)
    {
        player.ID = target.nextActorId++;
        target.players.Add(player);
        if (created)
        {
            target.masterClientId = player.ID;
        }
        PhotonCloud.room = target;
        PhotonCloud.state = ClientState.Joined;
        if (created)
        {
            PhotonCloud.Send("OnCreatedRoom", new object[0]);
        }
        PhotonCloud.Send("OnJoinedRoom", new object[0]);
        foreach (PhotonRemoteClient.BufferedEvent cached in target.buffer.ToList())
        {
            PhotonCloud.Enqueue(() =>
            {
                if (PhotonCloud.room == target && target.buffer.Contains(cached))
                {
                    cached.Deliver();
                }
            });
        }
    }

    /// <summary>Leaves the room: OnLeftRoom on the next frame, then the client is back on the master server (OnConnectedToMaster).
    /// Every networked object instantiated in the room is destroyed locally.</summary>
    public static bool LeaveRoom()
    {
        if (PhotonCloud.state != ClientState.Joined)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room. Current state: " + PhotonCloud.state);
            return false;
        }
        PhotonCloud.state = ClientState.Leaving;
        PhotonCloud.Respond(() =>
        {
            PhotonCloud.LeaveRoomLocal();
            PhotonCloud.state = ClientState.ConnectedToMaster;
            PhotonCloud.Send("OnLeftRoom", new object[0]);
            ArriveOnMaster();
        });
        return true;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!inRoom || !isMasterClient || masterClientPlayer == null || !room.players.Contains(masterClientPlayer))
        {
            return false;
        }
        room.masterClientId = masterClientPlayer.ID;
        PhotonCloud.Post("OnMasterClientSwitched", masterClientPlayer);
        return true;
    }

    /// <summary>The master client disconnects another player (a simulated client leaves the room).</summary>
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!isMasterClient || kickPlayer == null || kickPlayer.isLocal)
        {
            return false;
        }
        PhotonRemoteClient client = PhotonCloud.clients.FirstOrDefault(c => c.Player == kickPlayer);
        if (client != null)
        {
            client.Leave();
        }
        return client != null;
    }

    // ---- networked objects ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    /// <summary>Creates the prefab from Resources owned by the local player (see PhotonCloud); null outside a room.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + PhotonCloud.state);
            return null;
        }
        return PhotonCloud.Instantiate(prefabName, position, rotation, group, data, player.ID, player, 0);
    }

    /// <summary>Creates a room-owned object (owner id 0, isMine for the master client); only the master client may.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not MasterClient.");
            return null;
        }
        return PhotonCloud.Instantiate(prefabName, position, rotation, group, data, 0, player, 0);
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView == null)
        {
            Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
            return;
        }
        if (inRoom && !targetView.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + targetView);
            return;
        }
        if (room != null)
        {
            int id = targetView.viewID;
            room.buffer.RemoveAll(e => e.ViewId == id);
        }
        PhotonCloud.DestroyView(targetView);
    }

    public static void Destroy(GameObject targetGo)
    {
        PhotonView view = targetGo == null ? null : targetGo.GetComponent<PhotonView>();
        if (view == null)
        {
            Debug.LogError("Destroy(targetGo) failed, cause the GameObject has no PhotonView.");
            return;
        }
        Destroy(view);
    }

    public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
    {
        if (targetPlayer == null)
        {
            Debug.LogError("DestroyPlayerObjects() failed, cause parameter 'targetPlayer' was null.");
            return;
        }
        DestroyPlayerObjects(targetPlayer.ID);
    }

    /// <summary>Destroys every object the player instantiated (the master client, or the player itself, may).</summary>
    public static void DestroyPlayerObjects(int targetPlayerId)
    {
        if (!isMasterClient && targetPlayerId != player.ID)
        {
            Debug.LogError("DestroyPlayerObjects() failed, cause players can only destroy their own GameObjects. A Master Client can destroy anyone's.");
            return;
        }
        if (room != null)
        {
            room.buffer.RemoveAll(e => e.ActorId == targetPlayerId);
        }
        PhotonCloud.DestroyInstantiated(v => v.CreatorActorNr == targetPlayerId);
    }

    /// <summary>Removes the player's buffered RPCs from the server's room cache.</summary>
    public static void RemoveRPCs(PhotonPlayer targetPlayer)
    {
        if (room != null && targetPlayer != null)
        {
            room.buffer.RemoveAll(e => e.IsRpc && e.ActorId == targetPlayer.ID);
        }
    }

    /// <summary>Removes the buffered RPCs of a view from the server's room cache.</summary>
    public static void RemoveRPCs(PhotonView targetPhotonView)
    {
        if (room != null && targetPhotonView != null)
        {
            int id = targetPhotonView.viewID;
            room.buffer.RemoveAll(e => e.IsRpc && e.ViewId == id);
        }
    }
}
