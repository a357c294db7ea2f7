/*
 * Drives the startup menu scene. After the logo it loads the chosen next scene with activation
 * held back until assets are loaded, the logo has shown long enough, the screen has faded out and,
 * except for the Workshop, the client is connected to a game. On invite-capable platforms, joining
 * a room sets the next scene to Lobby and publishes the player's level and spell count. For
 * coordinated launches, it connects to the US region and joins or creates the room by ID, falling
 * back to a plain join if that fails.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;
using Assets.Scripts.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;

namespace Assets.Scripts.Network
{
    public class NetworkMenu : NetworkMain
    {
        #region Fields

        [SerializeField]
        private float m_minimumTimeToShowLogo = 3.0f;
        [Header("Network Menu")]
        [SerializeField]
        private TMPro.TextMeshPro m_debugComponent;

        private float m_startTime;
        private string m_levelToLoad;
        private string m_oculusRoomId;
        #endregion

        #region Private MonoBehaviour Functions

        void Start()
        {
            if (VRDevice.isPresent && GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android))
            {
                InputTracking.Recenter();
            }

            FadeHandler.Instance.FadeIn(1.0f);
            StartCoroutine(StartLoad());
        }
        #endregion

        public void WriteDebug(string message)
        {
            if(m_debugComponent != null && IsExpectedConnectionType(ConnectionType.Debug))
            {
                m_debugComponent.text = message;
            }
        }

        private IEnumerator StartLoad()
        {
            // Marks the earliest moment the next scene may activate. For example, 3 seconds of
            // logo time from a start at 0.2 seconds gives 3.2.
            float minimumTimeEnd = Time.timeSinceLevelLoad + m_minimumTimeToShowLogo;

            while (Time.timeSinceLevelLoad < 1.0f)
            {
                yield return null;
            }
            // Waits until SetLevelToLoad is called; OnJoinedRoom does this through LoadLobby on
            // invite platforms.
            while (string.IsNullOrEmpty(m_levelToLoad))
            {
                yield return null;
            }

            var asyncOp = SceneManager.LoadSceneAsync(m_levelToLoad);

            asyncOp.allowSceneActivation = false;

            while (!asyncOp.isDone)
            {
                float progress = Mathf.Clamp01(asyncOp.progress / 0.9f);

                // With activation disabled, Unity holds async progress at 0.9 until activation is
                // allowed, so this branch runs once loading is otherwise done.
                if (Mathf.Approximately(asyncOp.progress, 0.9f))
                {
                    while (!AssetHandler.Instance.HasLoaded)
                    {
                        yield return null;
                    }

                    if (Time.timeSinceLevelLoad < minimumTimeEnd)
                    {
                        yield return new WaitForSeconds(minimumTimeEnd - Time.timeSinceLevelLoad);
                    }
                    FadeHandler.Instance.FadeOut(1.0f);
                    yield return new WaitForSeconds(1.0f);

                    if (m_levelToLoad != "Workshop")
                    {
                        while (!NetworkUtils.ConnectedToGame)
                        {
                            yield return null;
                        }
                    }                                                                             
                    // Activating the scene lets the async operation finish, which ends the outer
                    // loop.
                    asyncOp.allowSceneActivation = true;
                }
                yield return null;
            }
        }

        private void LoadWorkshop()
        {
            SetLevelToLoad("Workshop");
        }

        private void LoadLobby()
        {
            SetLevelToLoad("Lobby");
        }

        public void SetLevelToLoad(string levelName)
        {
            m_levelToLoad = levelName;
        }

        #region Oculus Connection Functions
        
        /// <summary>
        /// Always connects to the US region and stores the room ID for the coroutine and for the
        /// room-failure fallbacks.
        /// </summary>
        public void CoordinateLaunch(string roomId)
        {            
            ConnectToServer(CloudRegionCode.us);
            m_oculusRoomId = roomId;
            StartCoroutine(LaunchWhenPossibleCoordinated());
        }

        private IEnumerator LaunchWhenPossibleCoordinated()
        {
            while (!PhotonNetwork.connectedAndReady)
            {
                GameControl.PrintDebug("Not connected yet", true);
                yield return null;
            }

            Arena level = GetRandomArena();

            if (Application.isEditor)
            {
                CreateRoom(m_oculusRoomId, level, MatchType.InviteOnly);
            }
            else
            {
                // On devices, only GearVr goes on to join or create the room; other platforms stop
                // here.
                if (GameControl.Instance.Platform.Type != PlatformType.GearVr)
                {
                    yield break;
                }
            }

            JoinOrCreateRoom(m_oculusRoomId, level, MatchType.InviteOnly);
        }
        #endregion

        public override void OnConnectedToMaster()
        {
            // Falls back to "Unknown" when the platform gives no account ID.
            string accountID = string.IsNullOrEmpty(GameControl.Instance.Platform.AccountID) ? "Unknown" : GameControl.Instance.Platform.AccountID;
            SetPlayerInfo(accountID);

            if(GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Invite))
            {
                // Joining the lobby fills the room list that GetRoomInfo searches.
                PhotonNetwork.JoinLobby();              
            }                        
        }

        public override void OnJoinedRoom()
        {
            //Sets same game player props and loads lobby
            base.OnJoinedRoom();

            if(!GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Invite))
            {
                return;
            }

            LoadLobby();
            // "PL" is the level that CheckExhibitionCriteria reads from the opponent on the master
            // client.
            PlayerProperty.SetPlayerProperty("PL", GameControl.Instance.Player.Data.LevelData.Level);
            PlayerProperty.SetPlayerProperty("UN", GameControl.Instance.Player.Data.UnlockedData.UnlockedSpells.Count);
            PlayerProperty.SetPlayerProperty("G0", false);
        }

        public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            if(!string.IsNullOrEmpty(m_oculusRoomId))
            {
                JoinRoom(m_oculusRoomId);
            }
        }

        /// <summary>
        /// Clears the stored ID before retrying, so a second join failure finds it empty and does
        /// not retry again.
        /// </summary>
        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            if (!string.IsNullOrEmpty(m_oculusRoomId))
            {
                string roomId = m_oculusRoomId;
                m_oculusRoomId = null;
                JoinRoom(roomId);
            }
        }
    }
}
