/*
 * Handles networking inside a match or arena scene. Unless already connected or started from the
 * crib, it connects to the US region and creates a room for the current scene: Public when the
 * scene name parses as an Arena, otherwise InviteOnly. Accepting an invite moves the client to the
 * invite's region, joins the room and then loads the level named in the room's C8 property.
 * Connection failures and dropped players end the game for the local player and clean up buffered
 * RPCs.
 */
using Photon;
using Assets.Scripts.Utils;
using System;
using Assets.Scripts.Enums;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections.Generic;
using Assets.Scripts.UI.HUD;

namespace Assets.Scripts.Network
{
    public class NetworkScene : NetworkMain
    {
        /// <summary>
        /// Set only by the invite flow, so the next OnJoinedRoom loads the room's arena instead of
        /// staying in the current scene.
        /// </summary>
        private bool m_switchScene;

        #region Private MonoBehaviour Functions

        void Start()
		{
            if (PhotonNetwork.connectedAndReady || GameControl.Instance.StartedFromCrib)
            {
                return;
            }
            ConnectToServer(CloudRegionCode.us);
        }

        #endregion

        public override void OnJoinedRoom()
        {            
            // A full room is left at once, before any local state is changed.
            if (GetRoomIsFull())
            {
                GameControl.Instance.LeaveGame(0.0f, false);
                return;
            }

            SetActivePlayers();

            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.LeaveLobby();            
            PlayerProperty.SetPlayerProperty("G2", false);
            PlayerProperty.SetPlayerProperty("G3", false);

            StopAllCoroutines();

            // When switching scenes the queue stays paused until SceneLoaded resumes it in the new
            // level; otherwise it resumes here.
            if (m_switchScene)
            {
                m_switchScene = false;
                ConnectToMatch();
            }
            else
            {
                PhotonNetwork.isMessageQueueRunning = true;
            }
        }

        private void ConnectToMatch()
        {
            if(GetRoomIsFull())
            {
                GameControl.Instance.LeaveGame(0.0f, false);
                return;
            }            
            // "C8" holds the arena name written by GetRoomOptions and is used as the scene name to
            // load.
            string levelName = (string)PhotonNetwork.room.customProperties["C8"];
            LevelLoader.Instance.LoadLevel(levelName);
        }

        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
        }

        public override void OnConnectedToMaster()
        {
            if(GameControl.Instance.StartedFromCrib)
            {
                return;
            }
            
            Arena activeScene = Arena.None;

            if (Enum.TryParse<Arena>(SceneManagerHelper.ActiveSceneName, out activeScene))
            {
                // A null room name lets Photon choose one. On the InviteOnly path activeScene is
                // still Arena.None, so GetRoomOptions picks a random arena.
                CreateRoom(null, activeScene, MatchType.Public);
            }
            else
            {
                CreateRoom(null, activeScene, MatchType.InviteOnly);
            }                        
        }

        public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            base.OnPhotonPlayerConnected(newPlayer);
        }

        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            base.OnPhotonPlayerDisconnected(otherPlayer);

            // On the master client, buffered RPCs from the player who left, and those on the sound
            // manager's view, are cleared.
            if(PhotonNetwork.isMasterClient && otherPlayer != null)
            {
                PhotonNetwork.RemoveRPCs(otherPlayer);
                PhotonNetwork.RemoveRPCs(SoundManager.Instance.photonView);
            }
            
            //If local is spectator, no need to run rest
            if(PlayerManager.Instance?.LocalSpectator != null || otherPlayer == null)
            {
                return;
            }

            if (otherPlayer.customProperties["WI"] == null
                || !(bool)otherPlayer.customProperties["WI"])
            {
                return;
            }
        }

        public override void OnDisconnectedFromPhoton()
        {
            base.OnDisconnectedFromPhoton();
        }

        public override void OnConnectionFail(DisconnectCause cause)
        {
            DisconnectCause = string.Format("Connection failed due to '{0}'!", cause.ToString());
            EndGame(EndState.ConnectionLostClient);
        }

        public override void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            DisconnectCause = string.Format("Server issue: '{0}'!", cause.ToString()); 
            EndGame(EndState.ConnectionLostServer);
        }

        /// <summary>
        /// Ends play locally: the local player's input is toggled twice with different arguments,
        /// countdown coroutines stop, every Move object is paused, and the end menu opens with the
        /// given end state.
        /// </summary>
        public void EndGame(EndState endState)
        {
            PlayerManager.Instance.LocalPlayer?.ToggleInputActive(true);
            PlayerManager.Instance.LocalPlayer?.ToggleInputActive(false, true);
            CountdownHandler.Instance.StopAllCoroutines();

            Move[] entites = UnityEngine.Object.FindObjectsOfType<Move>();
            for (int i = 0; i < entites.Length; ++i)
            {
                entites[i].PauseMovement();
            }

            HUD.Instance?.SetEndMenuActive(true, endState);
        }

        public override void JoinInvite(string roomId, CloudRegionCode region)
        {
            HUD.Instance?.ShowNotification("HUD/Notification/InviteAccepted");
            GameControl.Instance.LeaveSocialGame();
            StartCoroutine(ConnectAndJoinInvite(roomId, region));
        }

        private IEnumerator ConnectAndJoinInvite(string roomId, CloudRegionCode region)
        {
            // A forced change always disconnects and reconnects, even if the invite is in the
            // current region.
            yield return ChangeServer(region, true);
            
            m_switchScene = true;
            JoinRoom(roomId);
        }
    }
}
