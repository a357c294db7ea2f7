/*
 * Manages a spectator client's Photon connection. On start, unless a connection is already ready,
 * it passes the initial region to the spectator menu. Region changes go through a coroutine that
 * disconnects, waits, and reconnects to the chosen region. Once connected, it joins the lobby, and
 * joining a room hides the menu and loads the arena named in the room's properties. When a scene
 * loads while still in a room, it stores the menu's region and leaves the room.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Galvivio.Framework.Logging;

namespace Assets.Scripts.Network
{
	public class NetworkSpectator : NetworkMain
	{
		//This region for the spectator mode mostly, since you won't be creating the room.
		public CloudRegionCode m_initialRegionConnect;
		private static readonly Logger Log = L.O.G(typeof(NetworkSpectator));

		private void Start()
		{
			// A connection that is already ready is kept, and the region is not reset.
			if (PhotonNetwork.connectedAndReady)
			{
				return;
			}
			SpectatorMenuUI.Instance.ChangeRegion((int)m_initialRegionConnect);
		}

		public override void OnConnectedToMaster()
		{
			Log.Debug("Connected region: {0}", m_connectedRegion);
			PhotonNetwork.player.name = "Spectator";
			PhotonNetwork.JoinLobby(m_sqlLobby);
		}

		public override void OnJoinedLobby()
		{
			Log.Debug(string.Empty);
			SpectatorMenuUI.Instance.SetRefreshActive(false);
		}

		public override void OnCreatedRoom()
		{
			Log.Debug(string.Empty);
			//Not needed for spectator
		}

		public override void OnJoinedRoom()
		{
			base.OnJoinedRoom();
			SpectatorMenuUI.Instance.SetActive(false);
			LevelLoader.Instance.LoadLevel((string)PhotonNetwork.room.customProperties[RoomProperty.ARENA]);
		}

		public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
			Log.Warning(string.Empty);
			if (SpectatorMenuUI.Instance != null)
			{
				SpectatorMenuUI.Instance.FadeIn(0.25F);
				SpectatorMenuUI.Instance.SceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
			}
		}

		public override void SceneLoaded(Scene scene, LoadSceneMode loadMode)
		{
			if (PhotonNetwork.room != null)
			{
				if (SpectatorMenuUI.Instance != null)
				{
					// The menu's region index is cast back to the region enum, so the stored
					// region matches the menu's selection.
					m_connectedRegion = (CloudRegionCode)SpectatorMenuUI.Instance.RegionIndex;
					SpectatorMenuUI.Instance.m_refreshImage.gameObject.SetActive(true);
				}
				PhotonNetwork.LeaveRoom();
			}
			base.SceneLoaded(scene, loadMode);
		}

		public override void OnConnectionFail(DisconnectCause cause)
		{
			DisconnectCause = string.Format("Connection failed due to '{0}'!", cause.ToString());
			Log.Error("Connection fail cause {0}", cause.ToString());
			// Calling Start again resets the region only if the connection is not ready.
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
			// Stopping by name first keeps only one UpdateRegion running. Starting it by name is
			// what lets the string form of StopCoroutine find it.
			StopCoroutine("UpdateRegion");
			StartCoroutine("UpdateRegion", regionIndex);
		}

		private IEnumerator UpdateRegion(int regionIndex)
		{
			SpectatorMenuUI.Instance.SetRefreshActive(true);
			if (PhotonNetwork.connectedAndReady)
			{
				PhotonNetwork.Disconnect();
				// Waits frame by frame until the disconnect finishes, so ConnectToServer never
				// runs on a live connection.
				while (PhotonNetwork.connected)
				{
					yield return null;
				}
			}

			var region = (CloudRegionCode)regionIndex;
			ConnectToServer(region);

			while (!PhotonNetwork.connectedAndReady)
			{
				yield return null;
			}
		}
	}
}
