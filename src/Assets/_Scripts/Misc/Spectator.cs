/*
 * Drives the local spectator's view of a match: it positions one or two child cameras on wielders
 * or on fixed spectator points, moves the audio listener, and blends audio mixer snapshots from
 * the tiles the watched wielders stand on. OnEnable and OnDisable subscribe and unsubscribe the
 * same set of scene, input and network events. Start wires the spectator menu UI and enters
 * split-screen mode. Update then follows wielders every frame according to m_cameraMode. Player
 * connection changes and match end or reset events switch modes, drive the end screen and fades,
 * or leave the game.
 */
using System.Collections;
using UnityEngine;
using BeautifyEffect;
using Photon;

public class Spectator : Photon.MonoBehaviour
{
    [Header("General")]
    public AudioListener m_audioListener;
    public UnityEngine.Audio.AudioMixerSnapshot m_masterSnapshot;
    public Camera m_uiCamera;
    public int FPSIndex { get; private set; }

    public FreeFlyCam m_freeFlyCam;
    public CameraModes m_cameraMode;

    public Color m_suddenDeathColor;
    public Beautify[] m_beautify;
    public FXAA[] m_fxaa;
    
    Wielder m_currentWielder;
    /// <summary>
    /// Last snapshot index sent for each tracked wielder, so a transition is only requested when an
    /// index changes; starting at -1 makes the first real update always transition.
    /// </summary>
    int[]   m_prevSnapshots = new int[2] { -1, -1 };
    int     m_cameraIndex;
    /// <summary>
    /// Filled lazily by Cam01 with every child camera, inactive ones included; Start reads Cam01
    /// early, so later direct uses of m_cameras find it populated.
    /// </summary>
    Camera[] m_cameras;
    SpectatorMenuUI m_ui;
    LayerMask m_originalLayerMask;
    /// <summary>
    /// Match length in seconds; 210 is the 3 : 30 that ResetMatchTimeDisplay writes.
    /// </summary>
    float m_matchLength;

    #region Unity Callbacks
    public Camera Cam01
    {
        get {
            // Cached on first access; index 0 is the first child camera found and acts as the main
            // or left-hand view.
            if (m_cameras == null|| m_cameras.Length == 0) m_cameras = GetComponentsInChildren<Camera>(true);
            return m_cameras[0];
        }
    }
    public SpectatorMenuUI UI
    {
        get
        {
            // Looked up once in the scene; several methods use m_ui directly and rely on this
            // getter having run first, as it does in Start.
            if (m_ui == null) m_ui = FindObjectOfType<SpectatorMenuUI>();
            return m_ui;
        }
    }
    private void OnEnable()
    {
        m_matchLength = 210f;
        // Registers itself with the scene before any event can arrive; OnDisable removes each of
        // these handlers so a disabled spectator gets no callbacks.
        SceneControl.Instance.LocalSpectator = this;
        SceneControl.Instance.UpdateTileAvailability();
        SceneControl.onReset += ResetSpectator;
        SceneControl.onMatchEnd += OnMatchEnd;
        SceneControl.onSuddenDeath += OnSuddenDeath;
        InputManager.InputHandler += InputHandler;
        NetworkMain.onPlayerConnected += OnPlayerConnectionChange;
        NetworkMain.onPlayerDisconnected += OnPlayerConnectionChange;
    }
    private void OnDisable()
    {
        // Stops AwaitWielderSpawn and Reset so they cannot act after the handlers are removed.
        StopAllCoroutines();
        CancelInvoke();
        SceneControl.onReset -= ResetSpectator;
        SceneControl.onMatchEnd -= OnMatchEnd;
        SceneControl.onSuddenDeath -= OnSuddenDeath;
        InputManager.InputHandler -= InputHandler;
        NetworkMain.onPlayerConnected -= OnPlayerConnectionChange;
        NetworkMain.onPlayerDisconnected -= OnPlayerConnectionChange;
    }
    private void InputHandler(object sender, System.EventArgs e)
    {
    }
    private void Start()
    {
        if (m_uiCamera == null)
        {
            // Without a UI camera the rest of the setup is skipped, so the canvas, cameras and
            // audio listener stay unconfigured.
            Debug.LogError("No UI camera set!", gameObject);
            return;
        }       
        // Hide circle UI elements
        if (SceneControl.Instance != null)
        {
            var _relicIcons = SceneControl.Instance.transform.RetrieveChild("Relic_Icons");
            if (_relicIcons != null)
                _relicIcons.gameObject.SetActive(false);
        }
        if (SceneControl.Instance.MatchStarted)
        {
            // Joining mid-match starts the music at the current match time so it stays in step
            // with the players.
            SoundManager.Instance.StartMusic(SceneControl.Instance.CurrentMatchTime);
        }

        // Saved so FreeFly mode can restore the full mask after first-person views have hidden a
        // player layer.
        m_originalLayerMask = Cam01.cullingMask;

        if (UI != null)
        {
            UI.GetComponent<Canvas>().worldCamera = m_uiCamera;
            UI.Spectator = this;
            UI.TogglePostEffects(UI.PostProcessEnabled);
        }

        UpdateView();
        SetCameraMode(CameraModes.SplitScreen);
        ResetMatchTimeDisplay();
        
        // The game's own listener is turned off so only m_audioListener is heard.
        GameControl.AudioListener.enabled = false;
        var details = GameObject.Find("details");
        if (details != null)
            for (int i = 0; i < details.transform.childCount; i++)
                details.transform.GetChild(i).gameObject.SetActive(true);

        //set dummy mesh flashes red
        foreach (var w in SceneControl.sm_allWielders)
            if (w.Dummy != null)
                w.Dummy.SetMaterial(2, Color.red);
    }
    #endregion
    #region User Interface
    void OnSuddenDeath()
    {
        if (UI == null) return;
        UI.m_spectatorInfo[1].color = m_suddenDeathColor;
    }
    public void ResetMatchTimeDisplay()
    {
        if (UI == null) return;
        UI.m_spectatorInfo[1].text = "3 : 30";
        UI.m_spectatorInfo[1].color = UI.m_spectatorInfo[0].color;
    }
    void DisplayMatchTime()
    {
        if (UI == null) return;
        // Remaining time, shown as minutes and zero-padded seconds: with 45 s elapsed, 210 - 45 =
        // 165 gives "2 : 45". Once time runs out the negative value clamps to "0 : 00".
        float CurrMatchTime = m_matchLength - SceneControl.Instance.CurrentMatchTime;
        var minString = Mathf.Clamp(Mathf.Floor(CurrMatchTime / 60), 0, 9).ToString("0");
        var secString = Mathf.Clamp(Mathf.Floor(CurrMatchTime % 60), 0, 60).ToString("00");
        UI.m_spectatorInfo[1].text = string.Format("{0} : {1}",minString,secString);
    }
    #endregion
    void Update()
    {
        // The clock only runs while the match is live and neither countdown nor warmup is showing.
        if (SceneControl.Instance.MatchStarted && !CountdownHandler.Instance.IsCountdownActive && !CountdownHandler.Instance.IsWarmupActive)
        {
            DisplayMatchTime();
        }

        switch (m_cameraMode)
        {
            case CameraModes.FreeFly:
                break;

            case CameraModes.FirstPerson:
                TrackWielder(m_currentWielder, Cam01.transform);
                UpdateAudioSnapshot(SceneControl.sm_allWielders[0].CurrentTile);
                break;

            case CameraModes.SplitScreen:
                if (m_audioListener != null)
                    m_audioListener.transform.position = MathUtils.GetMidPoint(m_cameras[0].transform, m_cameras[1].transform);
                if(SceneControl.sm_allWielders == null) break;
                // With only one wielder the main camera follows it alone and only its tile drives
                // the audio.
                if (SceneControl.sm_allWielders[1] == null)
                {
                    TrackWielder(SceneControl.sm_allWielders[0], Cam01.transform);
                    UpdateAudioSnapshot(SceneControl.sm_allWielders[0].CurrentTile);
                }
                else
                {
                    var wi = SceneControl.sm_allWielders[0];
                    var wj = SceneControl.sm_allWielders[1];
                    TrackWielder(wi, m_cameras[0].transform);
                    TrackWielder(wj, m_cameras[1].transform);
                    UpdateAudioSnapshot(wi.CurrentTile, wj.CurrentTile);
                }
                break;

            default:
                break;
        }
    }
    #region UI
    public void UpdateView(params Wielder[] wielders)
    {
        // A call with no wielders changes nothing.
        if (wielders == null || wielders.Length == 0)
            return;

        if (wielders.Length == 1)
        {
            // A single wielder fills the first info panel and the second panel is cleared.
            m_ui.m_playerInfo[0].SetInfo(wielders[0], SceneControl.Instance.MatchStarted);
            m_ui.m_playerInfo[1].SetInfo();
        }
        else if (wielders.Length > 1)
        {
            // scroll through all wielders
            for (int i = 0; i < wielders.Length; i++)
            {
                // Each wielder takes the panel with the same index, so there must be at least as
                // many panels as wielders.
                m_ui.m_playerInfo[i].SetInfo(wielders[i], SceneControl.Instance.MatchStarted);
            }
        }
    }
    void UpdateAudioSnapshot(params Tile[] tiles)
    {
        if (tiles == null || tiles.Length == 0)
        {            
            // No tiles falls back to snapshot 0, requested only once until another index is set.
            if (m_prevSnapshots[0] != 0)
            {
                m_prevSnapshots[0] = 0;
                SnapshotHandler.Instance.TransitionTo(0);
            }
        }
        else if (tiles.Length == 1)
        {
            if (tiles[0] == null)
            {
                if (m_prevSnapshots[0] != 0)
                {
                    m_prevSnapshots[0] = 0;
                    SnapshotHandler.Instance.TransitionTo(0);
                }
            }
            else if (m_prevSnapshots[0] != tiles[0].m_audioSnapShotIndex)
            {
                m_prevSnapshots[0] = tiles[0].m_audioSnapShotIndex;
                SnapshotHandler.Instance.TransitionTo(m_prevSnapshots[0]);
            }
        }
        else if (tiles.Length > 1  && tiles[0] != null && tiles[1] != null)
        {
            if (m_prevSnapshots[0] == tiles[0].m_audioSnapShotIndex && m_prevSnapshots[1] == tiles[1].m_audioSnapShotIndex)
            {
                
            }
            else
            {
                m_prevSnapshots[0] = tiles[0].m_audioSnapShotIndex;
                m_prevSnapshots[1] = tiles[1].m_audioSnapShotIndex;
                SnapshotHandler.Instance.TransitionToSnapshots((tiles[0] != null) ? tiles[0].m_audioSnapShotIndex : 0, (tiles[1] != null) ? tiles[1].m_audioSnapShotIndex : 0);
            }
        }
        else if (m_prevSnapshots[0] != 0)
        {
            m_prevSnapshots[0] = 0;
            SnapshotHandler.Instance.TransitionTo(0);
        }
    }
    public void UpdateActiveSpell(int wielderIndex, int spellIndex)
    {
        // A negative wielder index is ignored.
        if(wielderIndex >= 0)
            m_ui.m_playerInfo[wielderIndex].UpdateActiveSpell(spellIndex);
    }
    public void TogglePostEffects(bool enable)
    {
        // Both effect arrays must be non-empty; otherwise neither kind is toggled.
        if (m_beautify == null || m_beautify.Length == 0 || m_fxaa == null || m_fxaa.Length == 0) return;
        foreach (var b in m_beautify)
            b.enabled = enable;
        foreach (var f in m_fxaa)
            f.enabled = enable;
    }

    #endregion
    #region Camera Control Behaviour
    // make the spectator camera follow the Wielder specified, using camTf to represent the transform of the spectator camera
    void TrackWielder(Wielder w, Transform camTf)
    {
        if (w == null)
        {
            // A missing wielder in first person drops the camera back to the current spectator
            // point with all players highlighted.
            switch (m_cameraMode)
            {
                case CameraModes.FirstPerson:
                    SetCameraView(m_cameraIndex);
                    SceneControl.Instance.HighlightAll();
                    break;

                case CameraModes.SplitScreen:
                    break;
            }
        }
        else if (w.Dummy != null)
        {
            // Eye height is taken as 1.7 units above the dummy's root, looking where its head
            // tracker faces; a dummy takes precedence over a player.
            camTf.position = w.Dummy.transform.position + Vector3.up * 1.7f;
            camTf.rotation = w.Dummy.m_headTracker.rotation;
        }
        else if (w.Player != null)
        {
            camTf.position = w.Player.transform.position + Vector3.up * 1.7f;
            camTf.rotation = w.Player.CameraRig.rotation;
        }
    }
    public void SetCameraMode(CameraModes mode, int playerIndex = 0)
    {
        m_cameraMode = mode;
        OnModeChange(playerIndex);
    }
    void ChangeCameraMode()
    {
        // get numerical rep of current mode
        int curMode = (int)m_cameraMode;
        // Steps through modes by numeric value and wraps to 0 before the last declared value,
        // which this cycle never reaches.
        int nextMode = curMode + 1;

        if (nextMode >= System.Enum.GetValues(typeof(CameraModes)).Length - 1)
            nextMode = 0;

        m_cameraMode = (CameraModes)nextMode;
        OnModeChange();
    }
    void OnModeChange(int playerIndex = 0)
    {
        // set listener position to be 0 at all times
        if (m_audioListener != null)
            m_audioListener.transform.localPosition = Vector3.zero;

        switch (m_cameraMode)
        {
            case CameraModes.FreeFly:
                SceneControl.Instance.HighlightAll();
                ActivateSplitScreen(false);
                if(m_freeFlyCam != null)
                {
                    Cam01.cullingMask = m_originalLayerMask;
                    m_freeFlyCam.SetFreeFlyActive(true);
                }
                break;

            case CameraModes.FirstPerson:
                if (m_freeFlyCam != null) m_freeFlyCam.SetFreeFlyActive(false);
                ActivateSplitScreen(false);

                // Player index 0 maps to view -1, the first player; other indexes are passed
                // through unchanged.
                SetCameraView(playerIndex == 0 ? -1 : playerIndex);
                break;

            case CameraModes.SplitScreen:
                if (m_freeFlyCam != null) m_freeFlyCam.SetFreeFlyActive(false);
                ActivateSplitScreen(true);
                break;            
        }
    }
    void SecondInputResponse()
    {
        switch (m_cameraMode)
        {
            case CameraModes.FreeFly:
                break;

            case CameraModes.FirstPerson:
                SceneControl.Instance.HighlightAll();

                // With one wielder only the first player's view is allowed; with two, this
                // switches between views -1 and -2.
                if (SceneControl.sm_allWielders[1] == null)
                {
                    // allow only for the default spectator cam view (fixed view point UNDER the arena)
                    SetCameraView(-1);
                }
                else SetCameraView(FPSIndex == -1 ? -2 : -1);
                break;

            case CameraModes.SplitScreen:
                break;
        }
    }
    void ActivateSplitScreen(bool enable)
    {
        // Needs two cameras; split screen halves the main camera's width and shows the second
        // camera.
        if (m_cameras == null || m_cameras.Length < 2) return;
        var rect = Cam01.rect;
        rect.width = (enable) ? 0.5f : 1;
        Cam01.rect = rect;
        if (m_cameras.Length > 1) m_cameras[1].gameObject.SetActive(enable);
        if (enable)
        {
            if (SceneControl.sm_allWielders[1] == null)
            {
                // allow only for the default spectator cam view (fixed view point UNDER the arena)
                SetCameraView(-1);
            }
            else
            {
                for (int i = 1; i <= 2; i++)
                {
                    // Camera 0 follows player view -1 and camera 1 follows -2.
                    SetCameraView(i * -1, m_cameras[i - 1]);
                }
            }
        }
    }
    public void ScrollCameraView(int i)
    {
    }
    public void SetCameraView(int viewIndex)
    {
        bool b = false;
        SetCameraView(out b, viewIndex,Color.white, Cam01);
    }
    public void SetCameraView(int viewIndex, Camera cam)
    {
        bool b = false;
        SetCameraView(out b, viewIndex, Color.white, cam);
    }
    public void SetCameraView(out bool followPlayer, int viewIndex, Color col)
    {
        SetCameraView(out followPlayer, viewIndex, col, Cam01);
    }
    public void SetCameraView(out bool followPlayer, int viewIndex, Color col, Camera cam)
    {
        // If these conditions are met, retrieve player transform. If not, default to spectator view
        followPlayer = SceneControl.Instance.CanRetrievePlayerTf(out m_currentWielder, viewIndex * -1);
        if (followPlayer)
        {
            FPSIndex = viewIndex;
            if (m_currentWielder == null || m_currentWielder.Dummy == null) return;

            // display all other player meshes to reveal as much scene info as possible
            cam.cullingMask = ~(1 << LayerMask.NameToLayer("Player" + (viewIndex * -1).ToString()));
        }
        else
        {
            // setup spectator camera
            var spectPoint = SceneControl.Instance.m_spectatorCameraPoints[viewIndex >= 0 ? viewIndex : m_cameraIndex];
            var targetTf = spectPoint.transform;
            cam.cullingMask = -1;
            Cam01.transform.position = targetTf.position;
            Cam01.transform.rotation = targetTf.rotation;
        }
    }
    private void OnPlayerConnectionChange(PhotonPlayer player)
    {
        // Leaves when nobody remains, when there is no second wielder, or when the game is over.
        if (SceneControl.Instance.PlayerCount == 0 || SceneControl.sm_allWielders[1] == null)
        {
            GameControl.Instance.LeaveGame(0.1f);
        }
        else if(SceneControl.Instance.GameOver && SceneControl.sm_allWielders[1] != null)
        {
            GameControl.Instance.LeaveGame(0.1f);
        }
        else if(PhotonNetwork.room.playerCount > 2)
        {
            switch (m_cameraMode)
            {
                case CameraModes.SplitScreen:                   
                    // Started by name so that StopCoroutine by name can cancel an earlier wait
                    // before restarting it.
                    StopCoroutine("AwaitWielderSpawn");
                    StartCoroutine("AwaitWielderSpawn");
                    break;

                default:
                    break;
            }
        }

    }
    private IEnumerator AwaitWielderSpawn()
    {
        // Polls once per frame until the second wielder exists, then waits 0.25 s before choosing
        // the camera mode.
        while (SceneControl.sm_allWielders[1] == null)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.25f);
        UpdateCameraMode();
        yield break;
    }
    public void UpdateCameraMode()
    {
        // One wielder gets first person and two get split screen; each shown dummy's material slot
        // 2 turns red as a camera marker.
        if (SceneControl.sm_allWielders[1] == null)
        {
            // set to first person mode for 1 player matches
            SetCameraMode(CameraModes.FirstPerson);

            // only for first person camera view - mesh highlight indicates that the camera is pointing there
            SceneControl.sm_allWielders[0].Dummy.SetMaterial(2, Color.red);
        }
        else
        {
            // do split screen for 2 player matches
            SetCameraMode(CameraModes.SplitScreen);

            // only for split screen view
            foreach (var w in SceneControl.sm_allWielders)
            {
                w.Dummy.SetMaterial(2, Color.red);
            }
        }
    }
    public void OnMatchEnd()
    {
        UI.FadeOut(0.6f, 0.2f, 1);
        // Plays the "tie" track when there is no winner, otherwise "win".
        SoundManager.Instance.PlayMusic("music_match_" + ((SceneControl.Instance.Winner==null)?"tie":"win"), 1f);
        var winner = SceneControl.Instance.WinnerIndex;
        SetCameraMode(CameraModes.SplitScreen);
        // Winner index is clamped to 0..2 before it selects the end screen.
        UI.SetEndScreenActive(true, Mathf.Clamp(winner,0,2));
        if (SceneControl.Instance.PlayerCount == 1 && !NetworkMain.IsTestBuild)
        {
            // A one-player match leaves automatically after 5 s unless this is a test build.
            GameControl.Instance.LeaveGame(5f);
        }
    }
    public void ResetSpectator()
    {
        // Player panels refresh at once, while the fade and screen reset run over the following
        // frames.
        StartCoroutine(Reset());

        for (int i = 0; i < SceneControl.sm_allWielders.Count; i++)
        {
            m_ui.m_playerInfo[i].SetInfo(SceneControl.sm_allWielders[i], true);           
        }
    }
    public void ResetPlayerStats()
    {
        foreach (var pInfo in UI.m_playerInfo) pInfo.ResetStats();
    }
    IEnumerator Reset()
    {
        UI.FadeOut(1f, 0.5f, 0);
        // Waits until the first fade panel is fully opaque so the end screen is removed out of
        // sight.
        while (UI.m_fadePanels[0].alpha < 1f)
            yield return new WaitForEndOfFrame();

        UI.SetEndScreenActive(false);
        UI.WriteInfo(string.Empty);

        // reset player stats in spectator mode (e.g. when a player watches a round as a spectaor)
        if (SceneControl.sm_allWielders == null || SceneControl.sm_allWielders[0] == null)
            ResetPlayerStats();

        UI.FadeIn(0.5f, ScreenFadeSpeed.ScreenFade);
        UI.FadeIn(0.5f, ScreenFadeSpeed.MatchFade);
    }
    #endregion
}
