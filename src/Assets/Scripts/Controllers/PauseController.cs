/*
 * Coordinates match pausing across networked clients. Pause decides whether a pause or unpause is
 * allowed, then sends PunOnPause or PunOnUnPause as buffered RPCs through the server, or calls
 * them directly when not connected to a game. PunOnPause stores the sender's network time and the
 * pausing wielder; on the master client it also stores the raw match time. Update counts down from
 * that network time and calls PunEndMatch once 15 seconds pass. An unpause resumes only when
 * neither the local nor the opponent flag is still set, running a three-second ResumeCountdown
 * before ResumeMatch corrects the match clock.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Inventory;
using Assets.Scripts.Network;
using Assets.Scripts.UI.HUD;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    /// <summary>
    /// A PhotonView is required because photonView.RPC sends PunEndMatch, PunOnPause and
    /// PunOnUnPause from this component.
    /// </summary>
    [RequireComponent(typeof(PhotonView))]
    //! Controls pausing matches
    public class PauseController : PunSingleton<PauseController>
    {
        #region Instanced Members
        /// <summary>
        /// Invoked with true when PunOnPause applies a pause, and with false on resume, on match
        /// end, or when a pause arrives after game over; each call site checks for null first.
        /// </summary>
        public static Action<bool> OnMatchPaused;

        /// <summary>
        /// Seconds counted down by ResumeCountdown before ResumeMatch runs, and the first value
        /// shown in the resume notification.
        /// </summary>
        private const int COUNTDOWN = 3;
        /// <summary>
        /// Value handed to the paused HUD notification; Update and GetEndMatchCriteriaMet use their
        /// own 15-second literals.
        /// </summary>
        private const float PAUSE_AUTORESUME_TIME = 15f;

        /// <summary>
        /// View ID of the wielder currently holding the pause; PunOnUnPause moves it to the other
        /// side when both had paused.
        /// </summary>
        private int m_pauseId;
        /// <summary>
        /// m_initialPauseTime is the raw match time saved by the master at the first pause, with 0
        /// meaning none saved. m_pauseTime is the network time of the latest pause, with 0 meaning
        /// no pause timer runs, which Update checks first.
        /// </summary>
        private double m_initialPauseTime = 0.0, m_pauseTime = 0.0;
        /// <summary>
        /// Local realtimeSinceStartup of the last pause taken during a live match; 0 means unset,
        /// which GetEndMatchCriteriaMet treats as not expired.
        /// </summary>
        private float m_pauseTimeSeconds = 0;
        /// <summary>
        /// Separate flags let one side's unpause leave the match paused while the other side still
        /// holds its pause.
        /// </summary>
        private bool m_playerPaused = false, m_opponentPaused = false;
        /// <summary>
        /// Pause budget, spent only while the match or its start countdown runs. The fourth such
        /// pause drops it to -1, which ends the match for the other side.
        /// </summary>
        private int m_pausesLeft = 3;

        /// <summary>
        /// Set true at the end of PunOnPause and false on unpause, on timeout unpause or on match
        /// end.
        /// </summary>
        public bool IsGamePaused { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Subscribes only if SceneControl exists at enable time; OnDisable repeats the same check
        /// before removing the handler.
        /// </summary>
        private void OnEnable()
        {
            if (PunSingleton<SceneControl>.Instance != null)
            {
                //! Clear pause state if the match is ended
                PunSingleton<SceneControl>.Instance.OnMatchEnd += OnMatchEnd;
            }
        }

        private void OnDisable()
        {
            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchEnd -= OnMatchEnd;
            }
        }

        /// <summary>
        /// Clears both pause times so Update stops its countdown, stops pause and resume
        /// coroutines, and hides the notification. The player flags and m_pausesLeft are left
        /// unchanged.
        /// </summary>
        private void OnMatchEnd()
        {
            IsGamePaused = false;
            m_pauseTime = 0.0;
            m_initialPauseTime = 0.0;
            m_pauseTimeSeconds = 0;
            
            StopAllCoroutines();

			HUD hud = HUD.Instance;
			if (hud != null)
				hud.DisableNotification(true);

			if (OnMatchPaused == null)
				return;

#pragma warning disable 618
            OnMatchPaused(false);
#pragma warning restore 618

        }

        private void Update()
        {
            //! If timer is raised, draw a countdown
            if (m_pauseTime == 0.0 || PlayerManager.Instance == null)
                return;

            // Example: paused at network time 100.0, now 106.3 gives 15 - 6.3 = 8.7, and the
            // ceiling shows 9. From 115.0 on, the else branch runs.
            if ((PhotonNetwork.time - m_pauseTime) < 15.0)
            {
                if (PlayerManager.Instance.LocalPlayer != null)
                {
                    //! Local player, write the countdown to the hud
                    HUD hud = HUD.Instance;
                    if (hud == null)
                        return;

                    hud.UpdateNotificationMessage("TIMER", Mathf.CeilToInt((float)(15.0 - (PhotonNetwork.time - m_pauseTime))).ToString(), true);
                }
                else if (PlayerManager.Instance.LocalSpectator != null)
                {
                    //! Spectator has no hud, write text to spectator ui
                    PlayerManager.Instance.LocalSpectator.UI.m_spectatorInfo[(int)SpectatorInfoType.MATCH_STATUS].text = string.Format("Match paused, resumes in {0} s", (Mathf.CeilToInt((float)(15.0 - (PhotonNetwork.time - m_pauseTime))).ToString()));
                }
            }
            else
            {
                // Cleared before PunEndMatch so the next frame returns early instead of ending the
                // match again.
                m_pauseTime = 0.0;
                PunEndMatch();
            }
        }

        /// <summary>
        /// Punned RPC invoked remotely by the Pause function. This removes the need of doing quitgame RPCs for both sides
        /// </summary>
        [PunRPC]
        private void PunEndMatch()
        {
            // Takes the master client role locally, then kicks the opponent's wielder. It runs
            // locally from Update on timeout, or remotely when the other side spends its fourth
            // pause.
            if (PunSingleton<SceneControl>.Instance == null)
                return;

            //! Assign master client to the local player
            PunSingleton<NetworkMain>.Instance.AssignMasterClientToLocal();
            
            PlayerManager.Instance.KickOpponentWielder();
        }

        /// <summary>
        /// True when the pause budget is below zero, or when the last recorded pause began at least
        /// 15 real seconds ago. Example: paused at realtime 40 and unpausing at 56 gives 16 ≥ 15,
        /// so the result is true.
        /// </summary>
        private bool GetEndMatchCriteriaMet()
        {
            if (PunSingleton<SceneControl>.Instance == null)
                return false;

            if (m_pausesLeft < 0)
            {
                GameControl.PrintDebug("pauses left: "+m_pausesLeft, true);
                return true;
            }

            GameControl.PrintDebug( m_pauseTimeSeconds+", all good, NO? "+ (Time.realtimeSinceStartup - m_pauseTimeSeconds), true);
            return (m_pauseTimeSeconds > 0) && (Time.realtimeSinceStartup - m_pauseTimeSeconds) >= 15.0f;
        }
        /// <summary>
        /// Main function for pausing the game
        /// </summary>
        public void Pause(bool pause)
        {
            //Can't pause in certain matches
            if(GameControl.InMainMenu || GameControl.InWorkshop || GameControl.InBasement )
            {
                return;
            }
            // Exploration matches cannot be paused.
            if(PunSingleton<NetworkMain>.Instance.CurrentMatchType == MatchType.Exploration)
            {
                return;
            }

            GameControl.PrintDebug("Pause "+pause, true);
            if (pause)
            {
                //! Inexcusable to pause the game while the match is over
                if (PunSingleton<SceneControl>.Instance?.GameOver == true)
                    return;

                if (PunSingleton<SceneControl>.Instance != null)
                {
                    // The budget and the real-time stamp apply only once the match or its start
                    // countdown is running; earlier pauses cost nothing.
                    if (PunSingleton<SceneControl>.Instance.MatchStarted || CountdownHandler.Instance.IsCountdownActive)
                    {
                        m_pauseTimeSeconds = Time.realtimeSinceStartup;
                        // Example: with 1 left, a pause leaves 0 and goes ahead. The next pause
                        // finds 0, drops to -1, sends PunEndMatch to the others and does not pause
                        // locally.
                        if(m_pausesLeft>0)
                        {
                            m_pausesLeft--;
                        }else if(m_pausesLeft==0)
                        {
                            m_pausesLeft--;
                            photonView.RPC("PunEndMatch", PhotonTargets.Others);
                            // Flushes the RPC at once rather than on the next send tick, because
                            // the method returns immediately after.
                            PhotonNetwork.networkingPeer.SendOutgoingCommands();
                            return;
                        }
                        
                    }
                }
            }
            else if (GetEndMatchCriteriaMet())
            {
                // On a timed-out or exhausted pause, no unpause RPC is sent. The pause state is
                // cleared locally and SceneControl.EndMatchPause is called.
                IsGamePaused = false;
                SetWaitActive(false);
                PunSingleton<SceneControl>.Instance.EndMatchPause();
                return;
            }

            // Without a local player there is no wielder ViewID to send, so nothing further
            // happens.
            if (PlayerManager.Instance.LocalPlayer == null)
                return;

            //! RPCs are needed for online games to send info 
            if (NetworkUtils.ConnectedToGame)
            {
                if(pause)
                {
                    // Before pausing, a master client hands the master role to the opponent's
                    // owner.
                    if (PhotonNetwork.isMasterClient && PlayerManager.Instance.GetOpponentWielder() != null)
                    {
                        PhotonNetwork.SetMasterClient(PlayerManager.Instance.GetOpponentWielder().Owner);

                    }
                    // AllBufferedViaServer runs the RPC on every client, this one included, in
                    // server order and buffers it for later joiners; the sender's network time
                    // becomes the shared countdown reference.
                    photonView.RPC("PunOnPause", PhotonTargets.AllBufferedViaServer, PlayerManager.Instance.LocalPlayer.Wielder.ViewID, PhotonNetwork.time);
                }
                else
                {
                    photonView.RPC("PunOnUnPause", PhotonTargets.AllBufferedViaServer, PlayerManager.Instance.LocalPlayer.Wielder.ViewID);
                }
                PhotonNetwork.networkingPeer.SendOutgoingCommands();
            }
            else
            {
                if (pause)
                {
                    // When not connected to a game, the handlers are called directly with the same
                    // arguments.
                    PunOnPause(PlayerManager.Instance.LocalPlayer.Wielder.ViewID, PhotonNetwork.time);
                }
                else
                {
                    PunOnUnPause(PlayerManager.Instance.LocalPlayer.Wielder.ViewID);
                }
            }

            //! Stop the message queue while paused in the editor
            if (Application.isEditor)
            {
                // In the editor, incoming network messages are held while paused and released on
                // unpause.
                PhotonNetwork.isMessageQueueRunning = !pause;
            }
        }

        [PunRPC]
        public void PunOnUnPause(int pauseId)
        {
            IsGamePaused = false;
            //! If player that pressed pause goes from pauseId to notPauseId
            //! Else if player that went to pause is notPauseId and pauseId is same, just unpause
            if (PlayerManager.Instance.LocalPlayer != null)
            {
                // Example: both sides paused and the local player unpauses. m_playerPaused becomes
                // false, the opponent flag is still set, so the pause ID moves to the opponent and
                // the method returns with timers kept.
                if (pauseId == PlayerManager.Instance.LocalPlayer.Wielder.ViewID)
                {
                    m_playerPaused = false;
                    if (m_opponentPaused == true)
                    {
                        Wielder w = null;
                        if(PlayerManager.Instance.CanGetOpponentWielder(out w))
                        {
                            m_pauseId = w.ViewID;
                        }
                        return;
                    }
                }
                else
                {
                    m_opponentPaused = false;
                    if (m_playerPaused == true)
                    {
                        m_pauseId = PlayerManager.Instance.LocalPlayer.Wielder.ViewID;
                        return;
                    }
                }
            }

            // Reached when no side still holds a pause, or when there is no local player.
            m_pauseTime = 0.0;
            StopAllCoroutines();

            // A started, unfinished match gets the resume notification and the countdown
            // coroutine; otherwise the match resumes at once.
            if (PunSingleton<SceneControl>.Instance != null && PunSingleton<SceneControl>.Instance.MatchStarted && PunSingleton<SceneControl>.Instance.GameOver == false)
            {
                //! If local player, write countdown to ui
                if (PlayerManager.Instance.LocalPlayer != null && HUD.Instance != null)
                {
                    HUD.Instance.DisableNotification(false);
                    StopAllCoroutines();
                    HUD.Instance.ShowNotification("HUD/Notification/CountdownResume", "TIMER", String.Format("{0}",COUNTDOWN), COUNTDOWN, 0.01f);
                }

                PunSingleton<SoundManager>.Instance.PlayMusic("music_match_resumes", 1.0f);
                StartCoroutine(ResumeCountdown());
            }
            else
            {
                ResumeMatch();
            }
        }

        /// <summary>
        /// Only the master adjusts the clock. It passes the current raw match time minus the raw
        /// time saved at the first pause, then clears the saved value so a later pause records a
        /// fresh one.
        /// </summary>
        private void ResumeMatch()
        {
            //! Override match time
            if (PhotonNetwork.isMasterClient)
            {
                PunSingleton<TimeManager>.Instance.RecalculateMatchTime(PunSingleton<TimeManager>.Instance.CurrentMatchTimeRaw - m_initialPauseTime);
                m_initialPauseTime = 0.0;
            }

            SetWaitActive(false);
            if (OnMatchPaused == null)
                return;
#pragma warning disable 618
            OnMatchPaused(false);
#pragma warning restore 618
        }

        /// <summary>
        /// Resumes the match once ready
        /// </summary>
        private IEnumerator ResumeCountdown()
        {
            // One WaitForSeconds is reused; the loop shows 3, 2, 1 a second apart, then calls
            // ResumeMatch.
            WaitForSeconds wait = new WaitForSeconds(1.0f);
            for (int i = COUNTDOWN; i > 0; i--)
            {
                if (PlayerManager.Instance.LocalPlayer != null)
                {
                    HUD.Instance?.UpdateNotificationMessage("TIMER",String.Format("{0}", i),true);
                }
                else if (PlayerManager.Instance.LocalSpectator != null)
                {
                    PlayerManager.Instance.LocalSpectator.UI.m_spectatorInfo[(int)SpectatorInfoType.MATCH_STATUS].text = string.Format("Match resumes in: {0}",i);
                }
                yield return wait;
            }

            ResumeMatch();

            HUD.Instance?.DisableNotification(false);
        }

        /// <summary>
        /// Triggered on pause mode 
        /// </summary>
        [PunRPC]
        private void PunOnPause(int pauseId, double pauseTime)
        {
            //! Do not try to pause if the game is already over
            if (PunSingleton<SceneControl>.Instance?.GameOver == true)
            {
                // A pause arriving after game over only reports false to listeners and records no
                // pause state.
                if (OnMatchPaused == null)
                    return;
#pragma warning disable 618
                OnMatchPaused(false);
#pragma warning restore 618
                return;
            }
            
            //! Save pause state
            if (PlayerManager.Instance.LocalPlayer != null)
            {
                //! Store the pause time and the pausing player
                m_pauseTime = pauseTime;
                m_pauseId = pauseId;

                // Only the first pause of an overlapping sequence records the match time, because
                // ResumeMatch is what clears it.
                if (m_initialPauseTime == 0.0 && PhotonNetwork.isMasterClient)
                {
                    m_initialPauseTime = PunSingleton<TimeManager>.Instance.CurrentMatchTimeRaw;
                }

                //! Local pause state
                if (pauseId == PlayerManager.Instance.LocalPlayer.Wielder.ViewID)
                {
                    m_playerPaused = true;
                }
                else
                {
                    m_opponentPaused = true;
                }
            }

            // Cancels a running resume countdown, so pausing during the resume countdown stops it.
            StopAllCoroutines();
            SetWaitActive(true);

            
            if (OnMatchPaused == null)
                return;
#pragma warning disable 618
            OnMatchPaused(true);
#pragma warning restore 618
            IsGamePaused = true;
        }

        /// <summary>
        /// Displays waiting text
        /// </summary>
        private void SetWaitActive(bool active)
        {
            // Spectators get a plain status text instead of the HUD notification the local player
            // sees.
            if (PlayerManager.Instance == null)
                return;

            if (active)
            {
                if (PunSingleton<SceneControl>.Instance != null && PlayerManager.Instance.LocalPlayer != null)
                {
                    //! If local player, write countdown to ui
                    StopAllCoroutines();
                    // Started by name; it waits until the local player stands still before showing
                    // the paused notification.
                    StartCoroutine("SetCountDownPosition");
                }
                else if (PlayerManager.Instance?.LocalSpectator != null)
                {
                    PlayerManager.Instance.LocalSpectator.UI.m_spectatorInfo[(int)SpectatorInfoType.MATCH_STATUS].text = string.Format("Match paused");
                }
            }
            else
            {
                if (PunSingleton<SceneControl>.Instance != null && PlayerManager.Instance.LocalPlayer != null)
                {
                    StopAllCoroutines();
                    HUD.Instance?.DisableNotification(false);
                }
                else if (PlayerManager.Instance?.LocalSpectator != null)
                {
                    PlayerManager.Instance.LocalSpectator.UI.m_spectatorInfo[(int)SpectatorInfoType.MATCH_STATUS].text = string.Empty;
                }
            }
        }
        
        /// <summary>
        /// Polls once per frame until LocalPlayer.Movement.IsStationary is true, then shows the
        /// paused notification with PAUSE_AUTORESUME_TIME.
        /// </summary>
        private IEnumerator SetCountDownPosition()
        {
            while (PlayerManager.Instance.LocalPlayer.Movement.IsStationary == false)
                yield return null;

            //! text for when the game is paused
            HUD.Instance?.ShowNotification("HUD/Notification/Paused", "TIMER", PAUSE_AUTORESUME_TIME.ToString(), PAUSE_AUTORESUME_TIME, 0.01f);
        }
        #endregion
    }
}
