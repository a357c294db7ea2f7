using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI.HUD;
using Assets.Scripts.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives one match: waiting for an opponent, countdown, play, sudden death, the end, and the
/// return to the lobby. Online, shared state lives in room properties and the master client makes
/// the decisions. Offline, local fields and direct calls stand in for both.
/// </summary>
public class SceneControl : PunSingleton<SceneControl>
{
    private const string MATCH_INFO_URL = "http://matches.example/api/v1/matches";

    private const string MATCH_INFO_FIELD = "Players";

    /// <summary>
    /// Static, so the list outlives this object and scene loads. Nothing here clears it.
    /// </summary>
    public static List<Move> sm_allMovingObjects = new List<Move>();

    [SerializeField]
    private UnityEngine.Object m_lobbyScene;

    private Coroutine m_awaitOpponentCoroutine;
    private bool m_suddenDeath;
    private bool m_matchStarted;
    private bool m_pendingGameOver;
    private bool m_gameOver;
    private bool m_resetting;

    // This is the unique ID that all clients would have for their wielder object.
    // It's not very useful at this moment, but may be useful in case of a draw and therefore,
    // no specific id is needed. Not sure yet.
    private int m_winnerViewId;

    private float m_rematchWaitTime;
    private bool m_opponentLeftWillingly;

    private TeleportShimmer m_teleportSfx;

    /// <summary>
    /// This is the length of the match, not including sudden death match time added,
    /// in seconds
    /// </summary>
    private float m_matchLengthActual;

    /// <summary>
    /// Action delegates
    /// </summary>
    public Action OnMatchReset;                     // All matches will need a reset, this is the method delegate to call for that

    public Action OnSuddenDeath;                    // Play appropriate sudden death stuff where in need (music)

    public Action OnMatchEnd;                       // Something that might be used for some notification stuff

    public Action<EndState> OnMatchEndResult;       // Somehting else that might be sued for music.... for now anyway


    /// <summary>
    /// Properties
    /// </summary>

    public bool MatchStarted
    {
        /// <summary>
        /// Used to determine if the match has officially started
        /// </summary>
        get
        {
            if (NetworkUtils.ConnectedToGame)
            {
                return (bool)RoomProperty.GetRoomProperty("C5");
            }
            return m_matchStarted;
        }
        set
        {
            if (NetworkUtils.ConnectedToGame)
            {
                // Online, only the room property is written and m_matchStarted goes stale. The
                // getter's answer therefore switches source with the connection state.
                RoomProperty.SetRoomProperty("C5", value);
            }
            else
            {
                m_matchStarted = value;
            }
        }
    }

    private Arena m_currentLevel = Arena.Unknown;
    public Arena CurrentLevel
    {
        get
        {
            // Unknown is retried on every read; once an arena is found it is cached. Enum.Parse
            // throws if C8 isn't an Arena name. An offline scene with any other name stays
            // Unknown.
            if (m_currentLevel == Arena.Unknown)
            {
                if (NetworkUtils.ConnectedToGame)
                {
                    m_currentLevel = (Arena)Enum.Parse(typeof(Arena), (string)RoomProperty.GetRoomProperty("C8"));
                }
                else if (Enum.IsDefined(typeof(Arena), SceneManager.GetActiveScene().name))
                {
                    m_currentLevel = (Arena)Enum.Parse(typeof(Arena), SceneManager.GetActiveScene().name);
                }
            }
            return m_currentLevel;
        }
    }

    private Transform m_relicIconParent;
    public Transform RelicIconParent
    {
        get
        {
            if (m_relicIconParent == null)
            {
                m_relicIconParent = transform.RetrieveChild("Relic_Icons");
            }
            return m_relicIconParent;
        }
    }

    public bool GameOver
    {
        get
        {
            // Counts a pending end as well, so Update and the end guards treat the match as over
            // from the first EndMatch call.
            return m_gameOver || m_pendingGameOver;
        }
    }

    /// <summary>
    /// Sfx references
    /// </summary>
    public TeleportShimmer TeleportSfx
    {
        get
        {
            if (m_teleportSfx == null)
            {
                m_teleportSfx = GetComponentInChildren<TeleportShimmer>();
            }
            return m_teleportSfx;
        }
    }

    //==============================================================================================

    private void OnEnable()
    {
        NetworkMain.OnPlayerConnected += PhotonPlayerConnected;
        NetworkMain.OnPlayerDisconnected += PhotonPlayerDisconnected;
        CountdownHandler.OnCountdownEnd += OnCountdownEnd;
    }

    private void OnDisable()
    {
        // Also cancels a ReturnToLobby scheduled through Invoke.
        CancelInvoke();
        StopAllCoroutines();

        NetworkMain.OnPlayerConnected -= PhotonPlayerConnected;
        NetworkMain.OnPlayerDisconnected -= PhotonPlayerDisconnected;
        CountdownHandler.OnCountdownEnd -= OnCountdownEnd;
    }

    private void OnDestroy()
    {
        // Only the owning client removes this view's buffered RPCs.
        if (NetworkUtils.ConnectedToGame && photonView != null && photonView.isMine)
        {
            PhotonNetwork.RemoveRPCs(photonView);
        }
    }

    //==============================================================================================

    private void Awake()
    {
        // Sudden death is the last 60 s of this span. With 210 it starts once the clock passes 150
        // s, and the draw comes at 210 s.
        m_matchLengthActual = 210f; // 210 seconds = 3.5 minutes

        string DAYDREAM = GameControl.Instance.LobbyArenaControl.ToString();
    }

    private void Start()
    {
        // Make sure to activate any props that may have been disabled due to arena obstruction after the
        // matchfound room properties have been set so that incoming remote players won't have trouble
        // finding available tiles
        TileControl tileControl = TileControl.Instance;
        if (tileControl != null)
        {
            tileControl.SetAllPropsActive();
        }

        Resources.UnloadUnusedAssets();

        // Spawn the local player and wait for the opponent to spawn (multiplayer) before resetting the match
        PlayerManager.Instance.SpawnPlayer();
        StartWaitForOpponent();
    }

    private void Update()
    {
        // A missing PauseController counts as not paused, because null != true.
        if (MatchStarted && !GameOver && PunSingleton<PauseController>.Instance?.IsGamePaused != true)
        {
            if (!NetworkUtils.ConnectedToGame)
            {
                PunSingleton<TimeManager>.Instance.UpdateOfflineMatchTime();
            }

            // Only the master decides sudden death and the end. Other clients learn of both
            // through RPCs.
            if (!PhotonNetwork.isMasterClient)
            {
                return;
            }

            // m_suddenDeath makes this fire once per match. ResetStats clears it.
            if (PunSingleton<TimeManager>.Instance.CurrentMatchTime < m_matchLengthActual && PunSingleton<TimeManager>.Instance.CurrentMatchTime > m_matchLengthActual - 60 && !m_suddenDeath)
            {
                // match is in sudden death, a minute left after the match time is over
                SuddenDeath();
            }
            else if (PunSingleton<TimeManager>.Instance.CurrentMatchTime >= m_matchLengthActual && !GameOver)
            {
                // sudden death match time is over, we have a draw
                EndMatch(-1);
            }
        }
    }

    // =====================================================================

    private void OnCountdownEnd()
    {
        // Every client gets the countdown end, but only the master starts the match. The clock
        // reset and server message therefore happen once.
        if (PhotonNetwork.isMasterClient)
        {
            StartMatch();
        }
    }

    // Master object will wait for all available wizards to verify before starting up the match people
    private void StartWaitForOpponent(bool showMsg = false)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (m_awaitOpponentCoroutine != null)
        {
            StopCoroutine(m_awaitOpponentCoroutine);
        }
        StartCoroutine(AwaitOpponent());
    }

    private IEnumerator AwaitOpponent()
    {
        // just an extra layer of security
        while (!PlayerManager.Instance.IsEveryoneAvailable)
        {
            yield return null;
        }
        yield return new CustomWaitForSeconds(1f);
        ResetMatch(); // start up a match where in we can
    }

    // --------------------------------------------------------------------

    public void StartMatch()
    {
        PunSingleton<TimeManager>.Instance.ResetMatchTime();

        // An empty or null ticket is reported as "Unknown match".
        string playerTicket = (string)RoomProperty.GetRoomProperty("P1");

        GameControl.Instance.ServerBridge?.SendToServer(ServerBridge.ServerCommands.MatchInfo, MATCH_INFO_FIELD, string.IsNullOrEmpty(playerTicket) ? "Unknown match" : playerTicket);

        // Set last, so Update's timing checks only ever see the freshly reset clock.
        MatchStarted = true;
    }

    public void SuddenDeath()
    {
        m_suddenDeath = true;

        if (NetworkUtils.ConnectedToGame)
        {
            // Buffered, so players who join later also receive it. The master runs it when the
            // server sends it back, not immediately.
            photonView.RPC("PunSuddenDeath", PhotonTargets.AllBufferedViaServer);
        }
        else
        {
            PunSuddenDeath();
        }
    }

    /// <summary>
    /// Sudden death
    /// </summary>
    [PunRPC]
    private void PunSuddenDeath()
    {
        OnSuddenDeath?.Invoke();
    }

    public void EndMatchPause()
    {
        // Cleared first, otherwise a pending EndMatch would make GameOver true and this method
        // would return early. This local end always reports Lost, tells no other client and
        // doesn't return to the lobby.
        m_pendingGameOver = false;

        if (GameOver)
        {
            return;
        }

        m_gameOver = true;

        MatchStarted = false;

        CountdownHandler.Instance.StopAllCoroutines();

        GameControl.Instance.Player.IncrementMatchesPlayed();

        GameControl.Instance.IncrementAchievement(WandsAchievement.Duelist, 1);

        EndState endState = EndState.Lost;

        // Tell everyone it's over man...
        OnMatchEndResult?.Invoke(endState);

        MonoSingleton<HUD>.Instance?.SetEndMenuActive(true, endState);
    }

    public void EndMatch(int winnerViewId)
    {
        // The first call wins. Later calls are dropped until PunEndMatchAll, EndMatchPause or an
        // arriving player clears the flag; ResetStats doesn't clear it.
        if (m_pendingGameOver)
        {
            return;
        }

        // place limit on game events during the end process
        m_pendingGameOver = true;
        m_winnerViewId = winnerViewId;

        // Check if online with opponent still there or offline
        if (!NetworkUtils.ConnectedToGame || PlayerManager.Instance.PlayerCount < 2)
        {
            // Offline, or with the opponent gone, there are no remote stats to wait for, so the
            // end completes here.
            PunSetWielderStats();
            PunMasterEndMatch();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            PunSetWielderStats();
            // The master's end step then waits for StatsUpdated, which sends PunMasterEndMatch.
            photonView.RPC("PunSetWielderStats", PhotonTargets.Others);
        }
        else
        {
            // A non-master only forwards its winner. The master then runs this same method.
            photonView.RPC("PunEndMatch", PhotonTargets.MasterClient, winnerViewId);
        }
    }

    [PunRPC]
    private void PunEndMatch(int winnerViewId)
    {
        EndMatch(winnerViewId);
    }

    /// <summary>
    /// Cleans up whatever needs so the match can end smoothly
    /// </summary>
    [PunRPC]
    private void PunSetWielderStats()
    {
        if (PlayerManager.Instance.LocalPlayer.Wielder != null)
        {
            PlayerManager.Instance.LocalPlayer.Wielder.SetStats();
        }
    }

    // Opponent stats are updated, now update the master's copy
    public void StatsUpdated()
    {
        photonView.RPC("PunMasterEndMatch", PhotonTargets.MasterClient);
    }

    /// <summary>
    /// Master object does all necessary cleanup and managment when the match finishes
    /// </summary>
    [PunRPC]
    private void PunMasterEndMatch()
    {
        // C6 is a room-wide latch, so end processing runs once per match. ResetStats clears it.
        if ((bool)RoomProperty.GetRoomProperty("C6"))
        {
            return;
        }
        PunSingleton<TimeManager>.Instance.SetMatchEndTime();

        RoomProperty.SetRoomProperty("C6", true);

        CountdownHandler.Instance.StopAllCoroutines();

        // May change m_winnerViewId, so the broadcast and the analytics use the verified id.
        PlayerManager.Instance.UpdateWielderMatchStatsAndVerifyWinnerID(ref m_winnerViewId);

        // Send rpc to all
        if (NetworkUtils.ConnectedToGame && PlayerManager.Instance.PlayerCount > 1)
        {
            photonView.RPC("PunEndMatchAll", PhotonTargets.AllBufferedViaServer, m_winnerViewId);
            // Flushes the queued RPC now instead of at the next network service tick.
            PhotonNetwork.networkingPeer.SendOutgoingCommands();
        }
        else
        {
            PunEndMatchAll(m_winnerViewId);
        }

        Dictionary<string, object> analyticEvent = new Dictionary<string, object>();
        analyticEvent["level"] = (string)RoomProperty.GetRoomProperty("C8");
        analyticEvent["match-time"] = Mathf.CeilToInt(PunSingleton<TimeManager>.Instance.CurrentMatchTime);
        analyticEvent["draw"] = m_winnerViewId <= 0;
        analyticEvent["pickups"] = GetPickupsUsedTotal();
        // A single remaining wielder is recorded as an opponent disconnect.
        analyticEvent["opponent-disconnect"] = (PlayerManager.Instance.WielderCount == 1);
        WandsAnalytics.RaiseAnalyticsEvent("MatchEnd", analyticEvent);
    }

    [PunRPC]
    private void PunEndMatchAll(int winnerViewId)
    {
        // Cleared first for the same reason as in EndMatchPause. The GameOver guard below then
        // makes a repeated delivery do nothing.
        m_pendingGameOver = false;

        if (GameOver)
        {
            return;
        }

        m_gameOver = true;

        MatchStarted = false;

        CountdownHandler.Instance.StopAllCoroutines();

        PunSingleton<PauseController>.Instance?.PunOnUnPause(winnerViewId);

        GameControl.Instance.Player.IncrementMatchesPlayed();

        GameControl.Instance.IncrementAchievement(WandsAchievement.Duelist, 1);

        PunSingleton<TileManager>.Instance?.UpdateTileAvailability();

        if (winnerViewId < 0)
        {
            //Draw
            OnMatchEndResult?.Invoke(EndState.Draw);

            OnMatchEnd?.Invoke();
        }
        else
        {
            // Just a way to set whoever is the winner to something usable at the end sequence, this is necessary
            // as all local wielders seem to reference the same object, and thus, meaning one wins all and that's not the case everytime
            if (NetworkUtils.ConnectedToGame)
            {
                // Online, the winner is looked up by view id. If that view isn't found, null is
                // passed.
                PlayerManager.Instance.SetWinnerWielder(PhotonView.Find(winnerViewId)?.GetComponent<Wielder>());
            }
            else if (PlayerManager.Instance.WielderCount > 1)
            {
                for (int i = 0; i < PlayerManager.Instance.WielderCount; i++)
                {
                    Wielder wielder = PlayerManager.Instance.AllWielders[i];

                    if (wielder.ViewID == winnerViewId)
                    {
                        PlayerManager.Instance.SetWinnerWielder(wielder);
                        break;
                    }
                }
            }
            else
            {
                // Set the only wielder we have as the winner, you can't lose when you're playing yourself :P.
                if (winnerViewId == PlayerManager.Instance.LocalPlayer.Wielder.ViewID)
                {
                    PlayerManager.Instance.SetWinnerWielder(PlayerManager.Instance.LocalPlayer.Wielder);
                }
            }

            EndState gameState = PlayerManager.Instance.IsWinner ? EndState.Won : EndState.Lost;

            // Tell everyone it's over man...
            OnMatchEndResult?.Invoke(gameState);

            OnMatchEnd?.Invoke();
        }

        if (PhotonNetwork.isMasterClient)
        {
            // Called by name, so renaming ReturnToLobby silently breaks this call. CancelInvoke in
            // OnDisable cancels it. Only the master schedules it.
            Invoke("ReturnToLobby", 1f);
        }
    }

    private int GetPickupsUsedTotal()
    {
        int totalPickups = 0;
        foreach (Wielder wielder in PlayerManager.Instance.AllWielders)
        {
            // Destroyed wielders still in the list compare equal to null and are skipped.
            if (wielder == null)
            {
                continue;
            }
            totalPickups += (int)PlayerProperty.GetPlayerProperty("PU", wielder.Owner);
        }
        return totalPickups;
    }

    /// <summary>
    /// Return to the waiting room for more glory!
    /// </summary>
    private void ReturnToLobby()
    {
        // Does nothing if a reset has run since this call was scheduled.
        if (!GameOver)
        {
            return;
        }

        // Also stops AwaitOpponent and any other coroutine on this object before the cleanup.
        StopAllCoroutines();

        ClearPlayerObjects();

        StartCoroutine(AwaitWielderDestroyed());
    }

    private void ClearPlayerObjects()
    {
        PlayerManager.Instance.LocalPlayer.ToggleInputActive(false);

        Wielder opponent = null;
        // In PUN, destroying another player's objects requires master client rights.
        if (PlayerManager.Instance.CanGetOpponentWielder(out opponent))
        {
            // Master tryna clean up opponent obj
            PhotonNetwork.RemoveRPCs(opponent.Owner);
            PhotonNetwork.RemoveRPCs(opponent.photonView);
            PhotonNetwork.DestroyPlayerObjects(opponent.Owner.ID);
        }

        Wielder local = PlayerManager.Instance.LocalPlayer.Wielder;
        PhotonNetwork.RemoveRPCs(local.Owner);
        PhotonNetwork.RemoveRPCs(local.photonView);
        PhotonNetwork.DestroyPlayerObjects(local.Owner.ID);
    }

    private IEnumerator AwaitWielderDestroyed()
    {
        // Wait until all wielders have been destroyed...
        float t = 0f;
        // No timeout: the scene change waits until the count reaches zero. Every 3 s the list is
        // refreshed if it holds destroyed entries, and the count is logged.
        while (PlayerManager.Instance.WielderCount > 0)
        {
            t += Time.deltaTime;

            if (t > 3f)
            {
                // Check for legit null wizards if any
                if (PlayerManager.Instance.AllWielders.Where(x => x == null).ToList().Count > 0)
                {
                    PlayerManager.Instance.UpdateWielderList();
                }
                GameControl.PrintDebug("Wielder count: " + PlayerManager.Instance.WielderCount);
                t = 0f;
            }

            yield return null;
        }

        yield return new WaitForSeconds(1f);

        InitiateSceneryChange();
    }

    // Load new scene and clean up our mess by which resources we grabbed from loading the wand start
    public void InitiateSceneryChange()
    {
        if (NetworkUtils.ConnectedToGame && PlayerManager.Instance.IsGameFull)
        {
            // Not buffered, so only players in the room right now load the lobby. Otherwise only
            // this client loads it.
            photonView.RPC("PunLoadLobby", PhotonTargets.AllViaServer);
        }
        else
        {
            PunLoadLobby();
        }
    }

    [PunRPC]
    private void PunLoadLobby()
    {
        // Falls back to the scene name "Lobby" when no scene asset is assigned.
        if (m_lobbyScene == null)
        {
            LevelLoader.Instance.LoadLevel("Lobby");
        }
        else
        {
            LevelLoader.Instance.LoadLevel(m_lobbyScene.name);
        }
    }

    // --------------------------------------------------------------------

    // Scene is reset prior to starting another match
    public void ResetMatch()
    {
        //Sometimes a main player can accidentally end up in a match this far down the process
        //causing reset calls to go through again
        if (MatchStarted)
        {
            return;
        }

        // Written before the guards below, so it happens even when the reset is refused.
        RoomProperty.SetRoomProperty("G0", -1);
        // Stopping by name only affects coroutines that were started by name.
        StopCoroutine("PendingRematch");

        if (m_resetting || CountdownHandler.Instance.IsCountdownActive)
        {
            return;
        }

        PlayerManager.Instance.SetWinnerWielder(null);

        // Send to server that it's waiting for no match, so people won't get in
        if (NetworkUtils.ConnectedToGame)
        {
            // Not buffered. Each client runs OnReset and applies its own guards.
            photonView.RPC("OnReset", PhotonTargets.AllViaServer);
        }
        else
        {
            OnReset();
        }
    }

    [PunRPC]
    private void OnReset()
    {
        StopCoroutine("PendingRematch");

        if (m_resetting || CountdownHandler.Instance.IsCountdownActive)
        {
            return;
        }
        // Re-entrancy guard: a ResetMatch triggered from an OnMatchReset handler is refused. Every
        // exit below clears the flag.
        m_resetting = true;

        ResetStats();

        PunSingleton<SoundManager>.Instance.OnReset();

        PunSingleton<TimeManager>.Instance.ResetMatchTime();

        // In the basement, stats and time are reset but OnMatchReset isn't raised.
        if (GameControl.InBasement)
        {
            m_resetting = false;
            return;
        }
        else
        {
            OnMatchReset?.Invoke();
        }
        m_resetting = false;
    }

    private void ResetStats()
    {
        m_suddenDeath = false;
        MatchStarted = false;
        m_gameOver = false;

        RoomProperty.SetRoomProperty("R3", 0);
        // Re-arms the once-per-match latch checked in PunMasterEndMatch.
        RoomProperty.SetRoomProperty("C6", false);
    }

    // Mark opponent left as purposeful so we don't wait on them anymore
    public void OpponentLeft()
    {
        // Acts only with an opponent present. It makes the opponent show "left" instead of
        // "disconnected".
        if (!PlayerManager.Instance.IsGameFull)
        {
            return;
        }
        photonView.RPC("PunOpponentLeft", PhotonTargets.Others);
    }

    [PunRPC]
    private void PunOpponentLeft()
    {
        m_opponentLeftWillingly = true;
    }

    // --------------------------------------------------------------------
    // Network events

    private void PhotonPlayerConnected(PhotonPlayer otherPlayer)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // Only players whose WI property is true count as arriving opponents, and a count above
        // two is ignored.
        if (!(bool)PlayerProperty.GetPlayerProperty("WI", otherPlayer))
        {
            return;
        }

        if (PlayerManager.Instance.PlayerCount > 2)
        {
            return;
        }

        PunSingleton<SoundManager>.Instance.PlayLocalSound("opponent_enters");

        // Clears the pending end too, unlike ResetStats.
        m_gameOver = false;
        m_pendingGameOver = false;
        MatchStarted = false;

        HUD.Instance.ResetHUD();

        PlayerProperty.SetPlayerProperty("SC", 0);
    }

    private void PhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // Once the end menu is up, a leaver changes nothing, including the SC reset at the bottom.
        if (HUD.Instance.IsEndMenuActive)
        {
            return;
        }
        if (MatchStarted || CountdownHandler.Instance.IsCountdownActive)
        {
            // NetworkMain has dropped the leaver already; PlayerManager's handler, which counts the players, may run after this one
            PlayerManager.Instance.PlayerCount = NetworkMain.Instance.GetActivePlayers().Count;
            // During play or countdown, the player left behind is reported as the winner.
            EndMatch(PlayerManager.Instance.LocalPlayer.Wielder.ViewID);
            return;
        }
        else
        {
            CountdownHandler.Instance.SetWarmupNotificationActive(false);
            HUD.Instance.UpdateNotificationMessage("STATUS_CAUSE", m_opponentLeftWillingly ? ScriptLocalization.HUD_Notification_Status.OpponentLeft : ScriptLocalization.HUD_Notification_Status.OpponentDisconnected, false);
            ResetStats();
            HUD.Instance.ShowNotification("HUD/Notification/NoOpponentMsg", "STATUS_EFFECT", ScriptLocalization.HUD_Notification_Status.Waiting, 5f);
        }
        PlayerProperty.SetPlayerProperty("SC", 0);
    }
}
