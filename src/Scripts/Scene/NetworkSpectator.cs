/*
 * Drives a spectator's lobby connection. Start asks the spectator menu to switch to the configured
 * region unless already connected, reaching the master server joins the lobby, and joining a room
 * hides the menu and loads the level named in the room's LEVEL property. When a scene loads while
 * still in a room, the region is remembered and the room is left. Connection failures record a
 * message and rerun Start; SetRegion restarts UpdateRegion to disconnect and connect to another
 * region.
 */
using System.Collections;
using Galvivio.Framework.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkSpectator : NetworkMain
{
    private static readonly Logger Log = L.O.G(typeof(NetworkSpectator));

    public CloudRegionCode m_initialRegionConnect;

    protected override void Start()
    {
        if (PhotonNetwork.connectedAndReady)
            return;

        SpectatorMenuUI.Instance.ChangeRegion((int)m_initialRegionConnect);
    }

    public override void OnConnectedToMaster()
    {
        Log.Debug("Connected region: {0}", m_connectedRegion);
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby()
    {
        Log.Debug();
        SpectatorMenuUI.Instance.SetRefreshActive(false);
    }

    public override void OnCreatedRoom()
    {
        Log.Debug();
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        SpectatorMenuUI.Instance.SetActive(false);

        LevelLoader.Instance.LoadLevel((string)PhotonNetwork.room.customProperties[RoomProperty.LEVEL], 0f);
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Log.Warning();
        if (SpectatorMenuUI.Instance != null)
        {
            SpectatorMenuUI.Instance.FadeIn(0.25f, 0);
            SpectatorMenuUI.Instance.SceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        }
    }

    public override void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if (PhotonNetwork.room != null)
        {
            // The menu's region index is cast to CloudRegionCode, and none falls back to au, the
            // same fallback UpdateRegion uses.
            m_connectedRegion = (CloudRegionCode)SpectatorMenuUI.Instance.RegionIndex;
            if (m_connectedRegion == CloudRegionCode.none)
                m_connectedRegion = CloudRegionCode.au;
            if (SpectatorMenuUI.Instance != null)
                SpectatorMenuUI.Instance.m_refreshImage.gameObject.SetActive(true);
            PhotonNetwork.LeaveRoom();
        }

        base.SceneLoaded(scene, loadMode);
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        DisconnectCause = string.Format("Connection failed due to '{0}'!", cause.ToString());
        Log.Error("Connection fail cause {0}", cause.ToString());
        Start();
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        DisconnectCause = string.Format("Server issue: '{0}'!", cause.ToString());
        Log.Error("Connection fail cause {0}", cause.ToString());
        Start();
    }

    public void SetRegion(int regionIndex)
    {
        // Stopping and starting by name lets a new request cancel an UpdateRegion that is still
        // waiting for the lobby.
        StopCoroutine("UpdateRegion");
        StartCoroutine("UpdateRegion", regionIndex);
    }

    private IEnumerator UpdateRegion(int regionIndex)
    {
        SpectatorMenuUI.Instance.SetRefreshActive(true);
        if (PhotonNetwork.connectedAndReady)
            PhotonNetwork.Disconnect();

        CloudRegionCode region = (CloudRegionCode)regionIndex;
        if (region == CloudRegionCode.none)
            region = CloudRegionCode.au;

        ConnectToServer(region);

        // Polls the detailed connection state by name once per frame until it reads JoinedLobby;
        // stopping the coroutine early only ends this polling.
        var connectionStateString = PhotonNetwork.connectionStateDetailed.ToString();
        while (connectionStateString != "JoinedLobby")
        {
            yield return null;
            connectionStateString = PhotonNetwork.connectionStateDetailed.ToString();
        }
    }
}
