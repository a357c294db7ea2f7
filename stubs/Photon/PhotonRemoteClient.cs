// Stand-in for Photon PUN 1.x: a second client in this process (the opponent of a duel, other room hosts) for the host and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// A simulated remote client. It runs no scripts: what it does reaches the local client as PUN would deliver it
/// (callbacks, remote-owned objects, RPCs on the next frame while the message queue runs); what it would receive is recorded.
/// Actions in a room the local client is not in are kept in the room's cache (instantiations, buffered RPCs) and replayed
/// to the local client when it joins.
/// </summary>
public class PhotonRemoteClient
{
    public class RpcCall
    {
        public readonly int ViewId;
        public readonly string Method;
        public readonly object[] Args;

        public RpcCall(int viewId, string method, object[] args)
        {
            ViewId = viewId;
            Method = method;
            Args = args;
        }

        public override string ToString()
        {
            return Method + "(" + string.Join(", ", Args ?? new object[0]) + ") on view " + ViewId;
        }
    }

    internal class BufferedEvent
    {
        public int ActorId;
        public int ViewId;
        public bool IsRpc;
        public Action Deliver;
    }

    /// <summary>This client's player (ID set when it enters a room).</summary>
    public PhotonPlayer Player { get; private set; }

    /// <summary>The room it is in, or null after Leave.</summary>
    public Room Room { get; private set; }

    /// <summary>RPCs the local client sent that reach this client.</summary>
    public readonly List<RpcCall> ReceivedRpcs = new List<RpcCall>();

    private PhotonRemoteClient(string nickName, Hashtable playerProps)
    {
        Player = new PhotonPlayer(false, -1, nickName);
        if (playerProps != null)
        {
            PhotonCloud.Merge(Player.customProperties, playerProps);
        }
        PhotonCloud.clients.Add(this);
    }

    /// <summary>Another client creates a room (its master client) in a region (none: the local client's region, else PhotonCloud.BestRegion).</summary>
    public static PhotonRemoteClient CreateRoom(string roomName, RoomOptions options, TypedLobby lobby = null, string nickName = "Host",
        Hashtable playerProps = null, CloudRegionCode region = CloudRegionCode.none)
    {
        if (region == CloudRegionCode.none)
        {
            region = PhotonNetwork.networkingPeer.CloudRegion != CloudRegionCode.none ? PhotonNetwork.networkingPeer.CloudRegion : PhotonCloud.BestRegion;
        }
        roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        if (PhotonCloud.FindRoom(roomName, region) != null)
        {
            throw new InvalidOperationException("A room named '" + roomName + "' already exists in " + region);
        }
        Room created = new Room(roomName, options, lobby, region);
        PhotonCloud.rooms.Add(created);
        PhotonRemoteClient client = new PhotonRemoteClient(nickName, playerProps);
        client.Enter(created);
        return client;
    }

    /// <summary>Another client joins a room by name (null: the local client's room); the local client gets OnPhotonPlayerConnected.</summary>
    public static PhotonRemoteClient Join(string roomName, string nickName, Hashtable playerProps = null)
    {
        Room target = roomName == null ? PhotonNetwork.room : PhotonCloud.FindRoom(roomName, CloudRegionCode.none);
        if (target == null)
        {
            throw new InvalidOperationException("No room '" + (roomName ?? "(the local client's)") + "' to join");
        }
        if (!target.open || target.IsFull)
        {
            throw new InvalidOperationException("Room '" + target.name + "' is closed or full");
        }
        PhotonRemoteClient client = new PhotonRemoteClient(nickName, playerProps);
        client.Enter(target);
        return client;
    }

    private void Enter(Room target)
    {
        Room = target;
        Player.ID = target.nextActorId++;
        Deliver(() =>
        {
            if (target.masterClientId == 0)
            {
                target.masterClientId = Player.ID;
            }
            target.players.Add(Player);
            if (PhotonCloud.room == target)
            {
                PhotonCloud.Send("OnPhotonPlayerConnected", new object[] { Player });
            }
            PhotonCloud.RoomListChanged(target);
        });
    }

    /// <summary>Runs at once when the local client is not in this client's room, else as a message on the local client's queue.</summary>
    private void Deliver(Action action)
    {
        if (PhotonCloud.room != null && PhotonCloud.room == Room)
        {
            PhotonCloud.Enqueue(action);
        }
        else
        {
            action();
        }
    }

    private void RequireRoom()
    {
        if (Room == null)
        {
            throw new InvalidOperationException("The remote client '" + Player.name + "' is not in a room");
        }
    }

    /// <summary>Sets this player's custom properties (OnPhotonPlayerPropertiesChanged for the local client in the room).</summary>
    public void SetProperties(Hashtable props)
    {
        Hashtable values = (Hashtable)props.Clone();
        Deliver(() => PhotonCloud.SetPlayerProperties(Player, values, null, true));
    }

    /// <summary>Sets custom properties of this client's room (OnPhotonCustomRoomPropertiesChanged for the local client in it).</summary>
    public void SetRoomProperties(Hashtable props)
    {
        RequireRoom();
        Hashtable values = (Hashtable)props.Clone();
        Room target = Room;
        Deliver(() => PhotonCloud.SetRoomProperties(target, values, null, true));
    }

    /// <summary>Instantiates a prefab owned by this client; returns the view id the object gets on the local client
    /// (PhotonView.Find(id) once delivered; isMine false, owner this player, OnPhotonInstantiate called).</summary>
    public int Instantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data = null, int group = 0)
    {
        RequireRoom();
        int viewId = PhotonCloud.AllocateViewId(Player.ID);
        int owner = Player.ID;
        PhotonPlayer sender = Player;
        Cache(new BufferedEvent
        {
            ActorId = owner,
            ViewId = viewId,
            Deliver = () => PhotonCloud.Instantiate(prefabName, position, rotation, group, data, owner, sender, viewId)
        });
        return viewId;
    }

    /// <summary>Sends an RPC on a view (by id); it runs on the local client when the targets include it (…Buffered ones are cached for later joiners).</summary>
    public void Rpc(int viewId, string method, PhotonTargets target, params object[] args)
    {
        RequireRoom();
        PhotonPlayer sender = Player;
        Room inRoom = Room;
        BufferedEvent rpc = new BufferedEvent
        {
            ActorId = Player.ID,
            ViewId = viewId,
            IsRpc = true,
            Deliver = () =>
            {
                if (PhotonCloud.Reaches(target, null, sender, PhotonNetwork.player, inRoom))
                {
                    PhotonCloud.ExecuteRpc(PhotonView.Find(viewId), method, args, sender);
                }
            }
        };
        bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer;
        if (buffered)
        {
            Cache(rpc);
        }
        else if (PhotonCloud.room == Room)
        {
            PhotonCloud.Enqueue(rpc.Deliver);
        }
    }

    /// <summary>Keeps the event in the room's cache and delivers it to the local client when it is in the room.</summary>
    private void Cache(BufferedEvent cached)
    {
        Room.buffer.Add(cached);
        if (PhotonCloud.room == Room)
        {
            Room target = Room;
            PhotonCloud.Enqueue(() =>
            {
                if (target.buffer.Contains(cached))
                {
                    cached.Deliver();
                }
            });
        }
    }

    /// <summary>Leaves the room: the local client gets OnPhotonPlayerDisconnected (and OnMasterClientSwitched when it was the master);
    /// the objects it instantiated are destroyed.</summary>
    public void Leave()
    {
        if (Room == null)
        {
            return;
        }
        Room left = Room;
        Room = null;
        PhotonCloud.clients.Remove(this);
        bool localInRoom = PhotonCloud.room == left;
        Action leave = () =>
        {
            PhotonPlayer newMaster = PhotonCloud.RemovePlayer(left, Player);
            if (PhotonCloud.room != left)
            {
                return;
            }
            PhotonCloud.Send("OnPhotonPlayerDisconnected", new object[] { Player });
            if (newMaster != null)
            {
                PhotonCloud.Send("OnMasterClientSwitched", new object[] { newMaster });
            }
            int id = Player.ID;
            PhotonCloud.DestroyInstantiated(v => v.CreatorActorNr == id);
        };
        if (localInRoom)
        {
            PhotonCloud.Enqueue(leave);
        }
        else
        {
            leave();
        }
    }
}
