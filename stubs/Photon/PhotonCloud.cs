// Stand-in for Photon PUN 1.x: the in-process "cloud": room registry, the local client's message queue (delivered on the next frame),
// PUN callbacks sent by name to the scripts, RPC calls and network instantiation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// The server side, in this process. Rooms live in a static registry per region; what reaches the local client (responses,
/// callbacks, remote RPCs) waits in a queue that is delivered at the start of the next frame while
/// PhotonNetwork.isMessageQueueRunning is true. Tests steer it with the public members here and with PhotonRemoteClient.
/// </summary>
public static class PhotonCloud
{
    /// <summary>When false, connecting fails with OnFailedToConnectToPhoton(ExceptionOnConnect).</summary>
    public static bool Reachable;

    /// <summary>The region ConnectUsingSettings picks when PhotonHandler.BestRegionCodeInPreferences is none.</summary>
    public static CloudRegionCode BestRegion;

    /// <summary>Round-trip time per region in ms (PhotonNetwork.GetPing); regions not listed answer DefaultPing.</summary>
    public static Dictionary<CloudRegionCode, int> RegionPing;

    /// <summary>
    /// A fixed round trip for every region not set in RegionPing, where PUN's GetPing measures the
    /// real connection.
    /// </summary>
    public const int DefaultPing = 50;

    internal const short ErrorGameFull = 32765;
    internal const short ErrorGameClosed = 32764;
    internal const short ErrorGameDoesNotExist = 32758;
    internal const short ErrorGameIdAlreadyExists = 32766;

    internal static List<Room> rooms;
    internal static List<PhotonRemoteClient> clients;
    internal static Dictionary<int, PhotonView> views;
    private static Dictionary<int, int> lastViewId;
    private static Queue<Action> queue;
    private static readonly Dictionary<string, MethodInfo> callbackCache = new Dictionary<string, MethodInfo>();
    private static readonly Dictionary<string, MethodInfo[]> rpcCache = new Dictionary<string, MethodInfo[]>();

    // The local client.
    internal static ClientState state;
    internal static Room room;
    internal static TypedLobby lobby;
    internal static PhotonPlayer local;
    internal static bool queueRunning;
    internal static bool autoJoinLobby;
    internal static NetworkingPeer peer;
    internal static CloudRegionCode bestRegionInPreferences;
    internal static int session;

    static PhotonCloud()
    {
        Clear();
        EngineLoop.FrameStarted += Dispatch;
        EngineLoop.Resetting += Clear;
    }

    private static void Clear()
    {
        Reachable = true;
        BestRegion = CloudRegionCode.us;
        RegionPing = new Dictionary<CloudRegionCode, int>();
        rooms = new List<Room>();
        clients = new List<PhotonRemoteClient>();
        views = new Dictionary<int, PhotonView>();
        lastViewId = new Dictionary<int, int>();
        queue = new Queue<Action>();
        state = ClientState.PeerCreated;
        room = null;
        lobby = TypedLobby.Default;
        local = new PhotonPlayer(true, -1, string.Empty);
        queueRunning = true;
        autoJoinLobby = false;
        peer = new NetworkingPeer();
        bestRegionInPreferences = CloudRegionCode.none;
        session++;
    }

    // ---- queue ----

    internal static void Enqueue(Action action)
    {
        queue.Enqueue(action);
    }

    /// <summary>Runs what was queued before this frame, in order, while the message queue runs.</summary>
    private static void Dispatch()
    {
        int count = queue.Count;
        while (count-- > 0 && queueRunning && queue.Count > 0)
        {
            Action action = queue.Dequeue();
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>Runs a local-client operation's server answer on the next frame, unless the client reconnected meanwhile.</summary>
    internal static void Respond(Action action)
    {
        int current = session;
        Enqueue(() =>
        {
            if (current == session)
            {
                action();
            }
        });
    }

    // ---- callbacks by name ----

    internal static void Post(string method)
    {
        Enqueue(() => Send(method, new object[0]));
    }

    internal static void Post(string method, object arg)
    {
        Enqueue(() => Send(method, new object[] { arg }));
    }

    /// <summary>Calls the method of that name (no parameter, or one taking the argument) on every active MonoBehaviour, as PUN does.</summary>
    internal static void Send(string method, object[] args)
    {
        foreach (UnityEngine.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            if (behaviour != null)
            {
                Call(behaviour, method, args);
            }
        }
    }

    internal static void Call(UnityEngine.MonoBehaviour target, string method, object[] args)
    {
        Type type = target.GetType();
        string key = type.AssemblyQualifiedName + ":" + method + ":" + (args.Length > 0 && args[0] != null ? args[0].GetType().Name : "-");
        MethodInfo found;
        if (!callbackCache.TryGetValue(key, out found))
        {
            found = FindCallback(type, method, args);
            callbackCache[key] = found;
        }
        if (found != null)
        {
            Invoke(target, found, found.GetParameters().Length == 0 ? null : args);
        }
    }

    private static MethodInfo FindCallback(Type type, string method, object[] args)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != method || m.IsAbstract || m.ContainsGenericParameters)
                {
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0 || (ps.Length == 1 && args.Length == 1 && Fits(ps[0].ParameterType, args[0])))
                {
                    return m;
                }
            }
        }
        return null;
    }

    private static bool Fits(Type type, object value)
    {
        return value == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(value);
    }

    private static void Invoke(object target, MethodInfo method, object[] args)
    {
        try
        {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
    }

    // ---- properties ----

    internal static void Merge(Hashtable target, Hashtable values)
    {
        foreach (KeyValuePair<object, object> pair in values)
        {
            if (pair.Value == null)
            {
                target.Remove(pair.Key);
            }
            else
            {
                target[pair.Key] = pair.Value;
            }
        }
    }

    private static bool Matches(Hashtable current, Hashtable expected)
    {
        return expected == null || expected.All(pair => Equals(current[pair.Key], pair.Value));
    }

    internal static Room RoomOf(PhotonPlayer player)
    {
        if (player == null)
        {
            return null;
        }
        if (player == local)
        {
            return room;
        }
        return rooms.FirstOrDefault(r => r.players.Contains(player));
    }

    internal static void SetPlayerProperties(PhotonPlayer player, Hashtable values, Hashtable expected, bool now = false)
    {
        if (values == null || values.Count == 0 || !Matches(player.customProperties, expected))
        {
            return;
        }
        Hashtable changed = (Hashtable)values.Clone();
        Merge(player.customProperties, values);
        if (room != null && RoomOf(player) == room)
        {
            Notify(now, "OnPhotonPlayerPropertiesChanged", new object[] { player, changed });
        }
    }

    internal static void SetRoomProperties(Room target, Hashtable values, Hashtable expected, bool now = false)
    {
        if (values == null || values.Count == 0 || !Matches(target.customProperties, expected))
        {
            return;
        }
        Hashtable changed = (Hashtable)values.Clone();
        Merge(target.customProperties, values);
        if (target == room)
        {
            Notify(now, "OnPhotonCustomRoomPropertiesChanged", changed);
        }
        if (values.Keys.Any(k => target.propertiesListedInLobby.Contains(k as string)))
        {
            RoomListChanged(target);
        }
    }

    private static void Notify(bool now, string method, object arg)
    {
        if (now)
        {
            Send(method, new object[] { arg });
        }
        else
        {
            Post(method, arg);
        }
    }

    /// <summary>A local client inside the lobby that lists this room gets OnReceivedRoomListUpdate.</summary>
    internal static void RoomListChanged(Room changed)
    {
        if (state == ClientState.JoinedLobby && changed.region == peer.CloudRegion && changed.lobby.SameAs(lobby))
        {
            Post("OnReceivedRoomListUpdate");
        }
    }

    internal static Room FindRoom(string name, CloudRegionCode region)
    {
        return rooms.FirstOrDefault(r => r.name == name && (region == CloudRegionCode.none || r.region == region));
    }

    /// <summary>Takes a player out of its room: a new master client if it was the master, the room closes when empty.
    /// Returns the new master client, or null when the master did not change.</summary>
    internal static PhotonPlayer RemovePlayer(Room from, PhotonPlayer player)
    {
        from.players.Remove(player);
        from.buffer.RemoveAll(e => e.ActorId == player.ID);
        PhotonPlayer newMaster = null;
        if (from.masterClientId == player.ID && from.players.Count > 0)
        {
            newMaster = from.players.OrderBy(p => p.ID).First();
            from.masterClientId = newMaster.ID;
        }
        if (from.players.Count == 0)
        {
            rooms.Remove(from);
        }
        RoomListChanged(from);
        return newMaster;
    }

    /// <summary>The local client leaves its room (if any) and goes offline; callbacks are left to the caller.</summary>
    internal static void DisconnectLocal()
    {
        LeaveRoomLocal();
        state = ClientState.Disconnected;
        peer.CloudRegion = CloudRegionCode.none;
        session++;
    }

    internal static void LeaveRoomLocal()
    {
        if (room == null)
        {
            return;
        }
        Room left = room;
        room = null;
        RemovePlayer(left, local);
        local.ID = -1;
        DestroyInstantiated(v => true);
    }

    // ---- views ----

    internal static int AllocateViewId(int ownerId)
    {
        int last;
        lastViewId.TryGetValue(ownerId, out last);
        // Ids start above ownerId * 1000 (owner 2 first gets 2001) and skip ids still held by live
        // views. Unlike PUN, which wraps within the owner's 999 sub-ids and throws once all are in
        // use, they never wrap or run out: after 2999, owner 2 gets 3000, 3001 and on.
        int id = Math.Max(last, ownerId * 1000) + 1;
        while (views.ContainsKey(id) && views[id] != null)
        {
            id++;
        }
        lastViewId[ownerId] = id;
        return id;
    }

    internal static void Register(PhotonView view)
    {
        PhotonView existing;
        // A second view with an id already taken is refused with a warning and the first view
        // keeps the id. PUN instead logs an error, destroys the old entry and registers the new
        // view.
        if (views.TryGetValue(view.viewID, out existing) && existing != null && !ReferenceEquals(existing, view))
        {
            Debug.LogWarning("PhotonView ID duplicate found: " + view.viewID + ". The view on " + view.name + " is not registered.");
            return;
        }
        views[view.viewID] = view;
    }

    internal static void Unregister(PhotonView view)
    {
        PhotonView existing;
        if (views.TryGetValue(view.viewID, out existing) && ReferenceEquals(existing, view))
        {
            views.Remove(view.viewID);
        }
    }

    internal static void DestroyView(PhotonView view)
    {
        if (view == null)
        {
            return;
        }
        view.removedFromLocalViewList = true;
        Unregister(view);
        UnityEngine.Object.Destroy(view.gameObject);
    }

    internal static void DestroyInstantiated(Func<PhotonView, bool> which)
    {
        foreach (PhotonView view in views.Values.ToList())
        {
            if (view != null && view.isRuntimeInstantiated && which(view))
            {
                DestroyView(view);
            }
        }
    }

    /// <summary>Creates the prefab from Resources with a PhotonView (added when missing) carrying fresh view ids, the owner and the data,
    /// activates it and calls OnPhotonInstantiate on its scripts.</summary>
    internal static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data, int ownerId, PhotonPlayer sender, int firstViewId)
    {
        GameObject template = Resources.Load<GameObject>(prefabName);
        if (template == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        bool wasActive = template.activeSelf;
        if (wasActive)
        {
            template.SetActive(false);
        }
        GameObject go = UnityEngine.Object.Instantiate(template, position, rotation);
        if (wasActive)
        {
            template.SetActive(true);
        }
        PhotonView[] found = go.GetComponentsInChildren<PhotonView>(true);
        // A prefab without a PhotonView gets one added here, where PUN's Instantiate logs an error
        // and returns null.
        if (found.Length == 0)
        {
            found = new[] { go.AddComponent<PhotonView>() };
        }
        for (int i = 0; i < found.Length; i++)
        {
            PhotonView view = found[i];
            view.ownerId = ownerId;
            view.CreatorActorNr = ownerId;
            view.group = group;
            view.instantiationData = data;
            view.isRuntimeInstantiated = true;
            view.viewID = i == 0 && firstViewId > 0 ? firstViewId : AllocateViewId(ownerId);
        }
        go.SetActive(true);
        object[] info = { new PhotonMessageInfo(sender, PhotonNetwork.time, found[0]) };
        foreach (UnityEngine.MonoBehaviour behaviour in go.GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (behaviour != null)
            {
                Call(behaviour, "OnPhotonInstantiate", info);
            }
        }
        return go;
    }

    // ---- RPCs ----

    /// <summary>Calls the [PunRPC] method of that name and argument count on every script of the view's GameObject.
    /// A trailing PhotonMessageInfo parameter gets the sender.</summary>
    internal static void ExecuteRpc(PhotonView view, string method, object[] args, PhotonPlayer sender)
    {
        if (view == null)
        {
            Debug.LogWarning("Received RPC \"" + method + "\" for a PhotonView that does not exist (anymore).");
            return;
        }
        args = args ?? new object[0];
        PhotonMessageInfo info = new PhotonMessageInfo(sender, PhotonNetwork.time, view);
        bool called = false;
        foreach (UnityEngine.MonoBehaviour behaviour in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
            {
                continue;
            }
            foreach (MethodInfo m in RpcMethods(behaviour.GetType(), method))
            {
                object[] callArgs = RpcArguments(m.GetParameters(), args, info);
                if (callArgs != null)
                {
                    called = true;
                    Invoke(behaviour, m, callArgs);
                    break;
                }
            }
        }
        if (!called)
        {
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + method + "\" marked with the [PunRPC] attribute that takes " + args.Length + " argument(s).");
        }
    }

    private static MethodInfo[] RpcMethods(Type type, string method)
    {
        string key = type.AssemblyQualifiedName + ":" + method;
        MethodInfo[] found;
        if (!rpcCache.TryGetValue(key, out found))
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == method && !m.IsAbstract && Attribute.IsDefined(m, typeof(PunRPC), true)
                        && !list.Any(known => known.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        list.Add(m);
                    }
                }
            }
            found = list.ToArray();
            rpcCache[key] = found;
        }
        return found;
    }

    private static object[] RpcArguments(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
    {
        bool withInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        int count = withInfo ? ps.Length - 1 : ps.Length;
        if (count != args.Length)
        {
            return null;
        }
        object[] callArgs = new object[ps.Length];
        for (int i = 0; i < count; i++)
        {
            if (!Fits(ps[i].ParameterType, args[i]))
            {
                return null;
            }
            callArgs[i] = args[i];
        }
        if (withInfo)
        {
            callArgs[count] = info;
        }
        return callArgs;
    }

    /// <summary>Whether an RPC sent to these targets reaches the given receiver.</summary>
    internal static bool Reaches(PhotonTargets target, PhotonPlayer targetPlayer, PhotonPlayer sender, PhotonPlayer receiver, Room inRoom)
    {
        if (targetPlayer != null)
        {
            return targetPlayer == receiver;
        }
        switch (target)
        {
            case PhotonTargets.Others:
            case PhotonTargets.OthersBuffered:
                return receiver != sender;
            case PhotonTargets.MasterClient:
                return inRoom != null && inRoom.masterClientId == receiver.ID;
            default:
                return true;
        }
    }

    /// <summary>The local client sends an RPC: it runs here at once (All, AllBuffered, MasterClient, to itself) or on the next frame (…ViaServer);
    /// simulated clients in the room record it.</summary>
    internal static void SendRpc(PhotonView view, string method, PhotonTargets target, PhotonPlayer targetPlayer, object[] args)
    {
        if (room == null || state != ClientState.Joined)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" gets executed locally only, if at all.");
            return;
        }
        foreach (PhotonRemoteClient client in clients)
        {
            if (client.Room == room && Reaches(target, targetPlayer, local, client.Player, room))
            {
                client.ReceivedRpcs.Add(new PhotonRemoteClient.RpcCall(view.viewID, method, args));
            }
        }
        if (!Reaches(target, targetPlayer, local, local, room))
        {
            return;
        }
        if (targetPlayer == null && (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer))
        {
            int id = view.viewID;
            Enqueue(() => ExecuteRpc(PhotonView.Find(id), method, args, local));
        }
        else
        {
            ExecuteRpc(view, method, args, local);
        }
    }
}
