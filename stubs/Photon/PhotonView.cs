// Stand-in for Photon PUN 1.x: PhotonView, Photon.MonoBehaviour and Photon.PunBehaviour (every PUN callback as a virtual method).
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// The network identity of a GameObject: view id, owner, instantiation data, RPCs. A view placed in a scene without an id
/// (added by code, as there is no editor here) gets a free scene view id when it wakes up.
/// </summary>
public class PhotonView : Photon.MonoBehaviour
{
    private int id;
    private object[] data;

    public int ownerId;
    public int group;
    public bool removedFromLocalViewList;
    internal int CreatorActorNr;
    internal bool isRuntimeInstantiated;

    public int viewID
    {
        get { return id; }
        set
        {
            if (id != 0)
            {
                PhotonCloud.Unregister(this);
            }
            id = value;
            if (id != 0)
            {
                PhotonCloud.Register(this);
            }
        }
    }

    public object[] instantiationData
    {
        get { return data; }
        set { data = value; }
    }

    public bool isSceneView
    {
        get { return CreatorActorNr == 0; }
    }

    public PhotonPlayer owner
    {
        get { return PhotonPlayer.Find(ownerId); }
    }

    public bool isOwnerActive
    {
        get { return ownerId != 0 && owner != null; }
    }

    /// <summary>Owned by the local player, or a view without an active owner on the master client.</summary>
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
    }

    private void Awake()
    {
        if (id == 0)
        {
            viewID = PhotonCloud.AllocateViewId(0);
        }
        else
        {
            PhotonCloud.Register(this);
        }
    }

    private void OnDestroy()
    {
        removedFromLocalViewList = true;
        PhotonCloud.Unregister(this);
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        TransferOwnership(newOwner == null ? 0 : newOwner.ID);
    }

    public void TransferOwnership(int newOwnerId)
    {
        ownerId = newOwnerId;
    }

    /// <summary>Calls the [PunRPC] method on this client when the targets include it (see PhotonCloud.SendRpc).</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonCloud.SendRpc(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonCloud.SendRpc(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }

    public static PhotonView Get(UnityEngine.Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    public static PhotonView Find(int viewID)
    {
        PhotonView view;
        if (PhotonCloud.views.TryGetValue(viewID, out view) && view != null)
        {
            return view;
        }
        PhotonCloud.views.Remove(viewID);
        return null;
    }

    public override string ToString()
    {
        return string.Format("View ({0}){1} on {2} {3}", viewID, isSceneView ? " (scene)" : string.Empty, this != null ? gameObject.name : "GO==null", isMine ? "(mine)" : "owner: " + ownerId);
    }
}

namespace Photon
{
    /// <summary>A MonoBehaviour with a cached photonView.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null || pvCache.gameObject != gameObject)
                {
                    pvCache = PhotonView.Get(this);
                }
                return pvCache;
            }
        }
    }

    /// <summary>Every PUN callback as an empty virtual method; PUN calls them by name on every script, overridden or not.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton()
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
        }

        public virtual void OnConnectionFail(DisconnectCause cause)
        {
        }

        public virtual void OnDisconnectedFromPhoton()
        {
        }

        public virtual void OnPhotonInstantiate(PhotonMessageInfo info)
        {
        }

        public virtual void OnReceivedRoomListUpdate()
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
        }

        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
        }

        public virtual void OnConnectedToMaster()
        {
        }
    }
}
