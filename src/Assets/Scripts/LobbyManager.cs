using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI.Lobby;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Handles pre- and post-match functionality and interactive scenery.
    /// </summary>
    public class LobbyManager : PunSingleton<LobbyManager>
    {
        #region Variables
        public delegate void LobbyEvent();
        public static LobbyEvent OnEnterPreMatch; // When map enters pre-match state
        public static LobbyEvent OnEnterPostMatch; // When map enters post-match state

        /// <summary>
        /// When ready or rematch pings come from both sides this reaches 2, which the pending
        /// coroutines wait for. It is kept within 0..2.
        /// </summary>
        public int ReadyRematchCount { get; private set; } // Count of opponents ready for rematch
        public bool IsReady { get; private set; } // True if player's opponent is detected
        /// <summary>
        /// Reads room property C6 (MatchActive) and unboxes it, so C6 must be set to a bool before
        /// this is read. Pre-match lasts while C6 is false.
        /// </summary>
        public bool IsPreMatchActive { get { return !(bool)RoomProperty.GetRoomProperty("C6"); } }

        /// <summary>
        /// Cached so that each 0.5 s wait doesn't allocate a new instance.
        /// </summary>
        private WaitForSeconds m_opponentWait = new WaitForSeconds(0.5f);
        private bool m_rematchPending; // True if rematch confirmed
        private float m_readyRematchWaitTime; // Max time to wait for rematch confirm
        private Coroutine m_awaitOpponentCoroutine;
        #endregion // Variables

        #region Event Functions
        // Called when object is enabled
        private void OnEnable()
        {
            // Sub to Photon player events
            NetworkMain.OnPlayerConnected += PhotonPlayerConnected; // Opponent connected
            NetworkMain.OnPlayerDisconnected += PhotonPlayerDisconnected; // Opponent disconnected
            CountdownHandler.OnCountdownEnd += OnCountdownEnd; // Countdown ended
        }

        // Called when object is disabled
        private void OnDisable()
        {
            // Stop pending waits first so none of them starts a countdown or sends an RPC after
            // the lobby is disabled.
            StopAllCoroutines();

            // Unsub from Photon player events
            NetworkMain.OnPlayerConnected -= PhotonPlayerConnected; // Opponent connected
            NetworkMain.OnPlayerDisconnected -= PhotonPlayerDisconnected; // Opponent disconnected
            CountdownHandler.OnCountdownEnd -= OnCountdownEnd; // Countdown ended
        }

        // Called when object is loaded
        private void Awake()
        {
            TileManager.Instance.UpdateLobbyTileParentRotation();
            // The result is discarded. The call only touches TimeManager.Instance during Awake.
            TimeManager.Instance.ToString();
        }

        // Called before first frame update
        private void Start()
        {
            // The lobby player is spawned before either scenery branch runs.
            PlayerManager.Instance.SpawnPlayer("LobbyWielder");

            if (IsPreMatchActive) // Pre-match currently active
            {
                ShowLobbyScenery(); // Show lobby scenery
            }
            else // Match currently active
            {
                StartCoroutine(ShowPostMatchScenery()); // Show post-match scenery
            }
        }
        #endregion // Event Functions

        #region Photon Events
        // Called when other player connects to room
        private void PhotonPlayerConnected(PhotonPlayer otherPlayer)
        {
            // Only the master client drives the lobby flow. Other clients ignore joins here.
            if (!PhotonNetwork.isMasterClient) // Room not master client
            {
                return;
            }

            // Zeroed before the wait so time sync restarts for the new pair.
            PlayerProperty.SetPlayerProperty("SC", 0); // Reset player's time sync value
            LobbyUI.Instance.PlayerConnected(IsPreMatchActive); // Update lobby UI
            StartWaitForOpponent(true); // Wait for opponent to start match
        }

        // Called when other player disconnects from room
        private void PhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            // Stop all ongoing coroutines
            StopAllCoroutines();

            // Cancel any pending match
            CountdownHandler.Instance.CancelCountdown();

            // Update lobby UI
            LobbyUI.Instance.PlayerDisconnected(IsPreMatchActive);

            // Update rematch value
            if (ReadyRematchCount > 0)
            {
                // One player has left, so at most the local player's ping can remain. A count of 2
                // becomes 1, and 1 becomes 0.
                ReadyRematchCount = Mathf.Clamp(ReadyRematchCount - 1, 0, 1);
            }
        }
        #endregion // Photon Events

        #region Scenery Change Functions
        // Called when both players are ready
        private void StartCountdown()
        {
            CountdownHandler.Instance.TryStartCountdown(); // Start countdown
        }

        // Called to wait for opponent before warmup
        private void StartWaitForOpponent(bool showMsg = false)
        {
            // Only one AwaitOpponent may run, so a new call restarts the wait.
            if (m_awaitOpponentCoroutine != null)
                StopCoroutine(m_awaitOpponentCoroutine);

            m_awaitOpponentCoroutine = StartCoroutine(AwaitOpponent());
        }

        // Called to show pre-match scenery
        [PunRPC]
        private void ShowLobbyScenery() // Called via Start() and RPC from InitiateRematch()
        {
            // Invoked by name through photonView.RPC in InitiateRematch, so renaming it breaks
            // that call. The same holds for every PunRPC method here.
            ResetVariables(); // Reset variables
            OnEnterPreMatch?.Invoke(); // LobbyEvent
        }

        // Called when lobby is setup
        private IEnumerator ShowPostMatchScenery()
        {
            // Polls each frame. The post-match event fires only once every player is available.
            while (!PlayerManager.Instance.IsEveryoneAvailable)
            {
                yield return null;
            }

            OnEnterPostMatch?.Invoke(); // LobbyEvent
        }

        // Called when rematch is initiated
        private void ResetRoomProperties() // Called via InitiateRematch()
        {
            // Both flags are cleared so that IsPreMatchActive reads true after the rematch.
            RoomProperty.SetRoomProperty("C5", false); // Reset CoreCollided room property
            RoomProperty.SetRoomProperty("C6", false); // Reset MatchActive room property

            // Randomize arena (to ensure no repeat)
            Arena activeArena = Arena.None;
            // C8 holds the current arena name, which is passed so GetRandomArena can avoid it. A
            // missing or unparsable name passes Arena.None.
            Arena randomArena = PunSingleton<NetworkMain>.Instance.GetRandomArena(System.Enum.TryParse((string)RoomProperty.GetRoomProperty
            ("C8"), out activeArena) ? activeArena : Arena.None); // Randomize Arena (to ensure no repeat)
            RoomProperty.SetRoomProperty("C8", randomArena.ToString()); // Reset arena name room property
        }

        // Called when lobby state is reset
        private void ResetVariables() // Called via ShowLobbyScenery() and InitiateRematch()
        {
            IsReady = false;
            m_rematchPending = false;
            ReadyRematchCount = 0;
        }
        #endregion // Scenery Change Functions

        #region Rematch Functions
        // Called when local player clicks on rematch
        public void RequestRematch() // Called via LobbyUI::RequestRematchBtn.onClick
        {
            // Repeat clicks are ignored until ResetVariables clears the flag.
            if (m_rematchPending)
            {
                return;
            }
            m_rematchPending = true;

            GameControl.Instance.LoadLeaderboards();

            // Others receive localRequest false. The local call then counts this player too, so
            // each client's count covers both players.
            photonView.RPC("PunPingRematch", PhotonTargets.Others, false); // Ping other player to enter rematch
            PunPingRematch(true);

            if (PhotonNetwork.isMasterClient) // Is room master client
            {
                // Cancels AwaitOpponent or PendingReady so neither can start warmup or a countdown
                // during a rematch.
                StopAllCoroutines();
                m_readyRematchWaitTime = 0f;
                StartCoroutine(PendingRematch());
            }
        }

        // Called when other player confirms rematch confirmation
        [PunRPC]
        private void PunPingRematch(bool localRequest)
        {
            ReadyRematchCount = Mathf.Clamp(ReadyRematchCount + 1, 0, 2);
            LobbyUI.Instance.UpdateRematchMessage(0, localRequest); // Change rematch text
            LobbyUI.Instance.SetBeaconActive(localRequest, true); // Activate player iteration
        }

        // Called when local player is in pending rematch queue
        private IEnumerator PendingRematch()
        {
            // Always waits at least 2 s, even if both pings arrived sooner. If the count reaches 2
            // at 0.3 s, the rematch still starts near 2 s.
            while (m_readyRematchWaitTime < 2f)
            {
                m_readyRematchWaitTime += Time.deltaTime;
                yield return null;
            }

            // Then waits with no time limit until both pings arrive. A disconnect stops this
            // through StopAllCoroutines.
            while (ReadyRematchCount < 2)
            {
                GameControl.PrintDebug($"Rematch pings: {ReadyRematchCount}");
                yield return null;
            }

            // Passing true restarts the opponent wait after the reset.
            InitiateRematch(true);
        }
        #endregion // Rematch Functions

        #region Ready Functions
        // Called when local player clicks on lobby bell
        public void ToggleReady() // Called via lobby UI
        {
            // The bell can't be toggled once the countdown runs.
            if (CountdownHandler.Instance.IsCountdownActive) // Countdown is active
            {
                return;
            }

            IsReady = !IsReady;

            photonView.RPC("PunPingReady", PhotonTargets.Others, IsReady, false); // Ping other player to toggle bell
            LobbyUI.Instance.SetBeaconActive(true, IsReady); // Activate player iteration

            // Non-master clients only notify and don't count their own toggle, so only the
            // master's count tracks both players.
            if (!PhotonNetwork.isMasterClient) // Room not master client
            {
                return;
            }

            // Drops an earlier PendingReady, so un-ringing the bell cancels the wait.
            StopAllCoroutines();
            PunPingReady(IsReady, true);

            if (IsReady) // Opponent confirmed ready
            {
                StartCoroutine(PendingReady()); // Wait for remaining player to ready
            }
        }

        // Called when other player toggles bell
        [PunRPC]
        private void PunPingReady(bool isReady, bool localRequest)
        {
            // Update respective counter
            ReadyRematchCount = Mathf.Clamp(ReadyRematchCount + (isReady ? 1 : -1), 0, 2);

            // The count moves by one per toggle within 0..2. The opponent's beacon is updated only
            // for remote toggles, since ToggleReady already set the local one.
            if (!localRequest) // Not local request
            {
                LobbyUI.Instance.SetBeaconActive(false, isReady); // Activate player iteration
            }
        }

        // Called when local player is in pending ready queue
        private IEnumerator PendingReady()
        {
            while (ReadyRematchCount < 2)
            {
                yield return null;
            }

            StartCountdown();
        }
        #endregion // Ready Functions

        #region Match Functions
        // Called when opponent is connected
        private IEnumerator AwaitOpponent()
        {
            // Both wielders must exist before the 0.5 s pause and the warmup.
            while (PlayerManager.Instance.WielderCount < 2)
            {
                yield return null;
            }

            yield return m_opponentWait;
            StartWarmupPeriod();
        }

        // Called when both players are present
        private void StartWarmupPeriod()
        {
            // No warmup starts while a rematch is pending.
            if (m_rematchPending)
            {
                return;
            }

            if (NetworkUtils.ConnectedToGame)
            {
                // The start time is fixed now as room time + 0.5 s, so the delay counts from this
                // request rather than from RPC arrival. Offline, the call runs directly.
                photonView.RPC("PunStartWarmup", PhotonTargets.MasterClient, TimeManager.Instance.CurrentRoomTime + 0.5f);
            }
            else
            {
                PunStartWarmup(TimeManager.Instance.CurrentRoomTime + 0.5f);
            }
        }

        [PunRPC]
        private void PunStartWarmup(float latentStartTime)
        {
            StartCoroutine(LatentWarmupStart(latentStartTime));
        }

        // Called to start warmup after latent time
        private IEnumerator LatentWarmupStart(float startTime)
        {
            // Waits on the shared room clock, not on local frame time.
            while (TimeManager.Instance.CurrentRoomTime < startTime)
            {
                yield return null;
            }

            CountdownHandler.Instance.SetWarmupNotificationActive(true);
        }

        // Called when countdown is finished
        private void OnCountdownEnd()
        {
            // Only the master clears objects and switches the scene. The other client follows its
            // RPCs.
            if (PhotonNetwork.isMasterClient) // Is room master client
            {
                StartMatch(); // Start match
            }
        }

        // Called when countdown is finished on master client
        private void StartMatch()
        {
            ClearPlayerObjects(); // Clear player objects
            StartCoroutine(AwaitWielderDestroyed()); // Wait for player prefab to be destroyed
        }

        // Called when match is starting
        private void ClearPlayerObjects()
        {
            PlayerManager.Instance.LocalPlayer.ToggleInputActive(false, false); // Deactivate input
            Wielder opponentWielder;

            if (PlayerManager.Instance.CanGetOpponentWielder(out opponentWielder)) // Opponent wielder exists
            {
                // Buffered RPCs are removed before the objects are destroyed so they aren't
                // replayed for them. The opponent is optional, but the local wielder must exist.
                PhotonNetwork.RemoveRPCs(opponentWielder.Owner); // Remove all owner RPCs
                PhotonNetwork.RemoveRPCs(opponentWielder.photonView); // Remove all RPC calls for particular view
                PhotonNetwork.DestroyPlayerObjects(opponentWielder.Owner.ID); // Destroy other player's networked objects
            }

            Wielder wielder = PlayerManager.Instance.LocalPlayer.Wielder;
            PhotonNetwork.RemoveRPCs(wielder.Owner); // Remove all owner RPCs
            PhotonNetwork.RemoveRPCs(wielder.photonView); // Remove all RPC calls for particular view
            PhotonNetwork.DestroyPlayerObjects(wielder.Owner.ID); // Destroy local player's networked objects
        }

        // Called when player objects are being cleared
        private IEnumerator AwaitWielderDestroyed() // Called via StartMatch()
        {
            // Refreshes the list once a second until every wielder is gone, then waits one more
            // second before the scene change.
            while (PlayerManager.Instance.WielderCount > 0)
            {
                PlayerManager.Instance.UpdateWielderList();
                GameControl.PrintDebug($"Wielder count: {PlayerManager.Instance.WielderCount}");
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(1f);
            InitiateSceneryChange();
        }
        #endregion // Match Functions

        #region Room Functions
        // Called when local player is master client and wants to initiate rematch
        public void InitiateRematch(bool startWaitForOpponent)
        {
            ResetVariables(); // Reset variables
            ResetRoomProperties(); // Reset room properties
            // AllViaServer runs ShowLobbyScenery on every client, the sender included, in server
            // order.
            photonView.RPC("ShowLobbyScenery", PhotonTargets.AllViaServer); // Show pre-match scenery for all

            if (startWaitForOpponent)
            {
                StartWaitForOpponent();
            }
        }

        // Called when all wielders are destroyed to switch scene
        public void InitiateSceneryChange() // Called via AwaitWielderDestroyed()
        {
            photonView.RPC("PunLoadRematchLevel", PhotonTargets.AllViaServer, GetNextArenaName()); // Switch scene for all
        }

        // Called to get the arena to load next
        private string GetNextArenaName() // Called via InitiateSceneryChange()
        {
            string arenaName = (string)RoomProperty.GetRoomProperty("C8"); // Get arena name
            // An empty or missing C8 falls back to the AspisPrison arena name.
            return (string.IsNullOrEmpty(arenaName)) ? "" + Arena.AspisPrison : arenaName; // Return arena name or state root arena
        }

        // Called to load the next level for all players
        [PunRPC]
        private void PunLoadRematchLevel(string level)
        {
            LevelLoader.Instance.LoadLevel(level); // Request rematch
        }
        #endregion // Room Functions
    }
}
