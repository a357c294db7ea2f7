/*
 * Runs the match-spectator view. When enabled it registers itself as the local spectator and
 * subscribes to pause, reset, match-end and sudden-death events; each frame it updates a countdown
 * clock and moves its cameras to follow wielders. There are three camera modes: free flight, first
 * person on one wielder, and split screen with two cameras that each follow a wielder.
 * SetCameraMode and OnModeChange set a mode up, Update keeps it running, and SetCameraView picks
 * the followed wielder and hides its body layer. Audio mixer snapshots follow the tiles the
 * wielders stand on, and the last indices are cached so transitions are not re-sent. WandsRegion
 * is a plain holder for a region code, its ping and its room list.
 */
namespace Assets.Scripts.Network
{
    using Assets.Scripts.Controllers;
    using Assets.Scripts.Enums;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.Tiles;
    using Assets.Scripts.Tween.Extensions;
    using DG.Tweening;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class Spectator : Photon.MonoBehaviour, IPauseObject
    {
        [Header("General")]
        public AudioListener m_audioListener;
        public UnityEngine.Audio.AudioMixerSnapshot m_masterSnapshot;
        public FreeFlyCam m_freeFlyCam;
        public CameraModes m_cameraMode;
        public Color m_suddenDeathColor;
        /// <summary>
        /// Index 0 is the main camera, which takes the left half in split screen, and index 1 is
        /// the right-hand split-screen camera; the split-screen code needs at least two entries.
        /// </summary>
        [SerializeField]
        private Camera[] m_cameras;
        private Wielder m_currentWielder;
        private int m_cameraIndex;
        private SpectatorMenuUI m_ui;
        /// <summary>
        /// Cam01's culling mask is captured in Start before any view hides a player layer, so
        /// free-flight mode can restore it.
        /// </summary>
        private LayerMask m_originalLayerMask;
        /// <summary>
        /// Holds the last snapshot indices sent for the first and second tracked tile. Starting at
        /// -1 differs from any valid index, so the first UpdateAudioSnapshot call always
        /// transitions.
        /// </summary>
        private int[] m_prevSnapshots = new int[] { -1, -1 };
        /// <summary>
        /// Match duration in seconds, set in OnEnable to 210 (3 minutes 30), which matches the text
        /// written by ResetMatchTimeDisplay.
        /// </summary>
        private float m_matchLength;


        public Camera Cam01
        {
            get
            {
                // When nothing was assigned, falls back to every child Camera, including inactive
                // ones; later calls reuse the cached array.
                if (this.m_cameras == null || this.m_cameras.Length == 0) this.m_cameras = this.GetComponentsInChildren<Camera>(true);
                return this.m_cameras[0];
            }
        }

        public SpectatorMenuUI UI
        {
            get
            {
                // Cached after the first scene search. UpdateView, UpdateInfo and
                // UpdateActiveSpell read m_ui directly, so they depend on this getter having run
                // first; Start touches it before calling UpdateView.
                if (this.m_ui == null) this.m_ui = FindObjectOfType<SpectatorMenuUI>();
                return this.m_ui;
            }
        }

        /// <summary>
        /// Holds the negative view index last followed by SetCameraView, for example -2 for the
        /// second wielder; SecondInputResponse reads it to toggle between -1 and -2.
        /// </summary>
        public int FPSIndex { get; private set; }

        public bool IsPaused { get; set; }


        private void OnEnable()
        {
            this.m_matchLength = 210f;

            PlayerManager.Instance.LocalSpectator = this;

            TileManager tm = PunSingleton<TileManager>.Instance;
            if (tm != null) tm.UpdateTileAvailability();

            // Each subscription here is undone in OnDisable, so a disabled spectator receives no
            // further pause or match events.
            PauseController.OnMatchPaused += this.OnPause;

            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchReset += this.ResetSpectator;
                PunSingleton<SceneControl>.Instance.OnMatchEnd += this.OnMatchEnd;
                PunSingleton<SceneControl>.Instance.OnSuddenDeath += this.OnSuddenDeath;
            }
        }

        private void OnDisable()
        {
            // Stops a pending AwaitWielderSpawn or Reset coroutine so it cannot act after the
            // object is disabled.
            this.StopAllCoroutines();

            PauseController.OnMatchPaused -= this.OnPause;

            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchReset -= this.ResetSpectator;
                PunSingleton<SceneControl>.Instance.OnMatchEnd -= this.OnMatchEnd;
                PunSingleton<SceneControl>.Instance.OnSuddenDeath -= this.OnSuddenDeath;
            }
        }

        private void Start()
        {
            if (PunSingleton<SceneControl>.Instance != null)
            {
                Transform _traitParent = PunSingleton<SceneControl>.Instance.transform.RetrieveChild("Relic_Icons", false, false);
                if (_traitParent != null) _traitParent.gameObject.SetActive(false);
            }

            if (PunSingleton<SceneControl>.Instance != null && PunSingleton<SceneControl>.Instance.MatchStarted)
            {
                // A spectator joining after the match has started resumes battle music at the
                // current match time.
                PunSingleton<SoundManager>.Instance.PlayBattleMusic(PunSingleton<TimeManager>.Instance.CurrentMatchTime);
            }

            // Must run before SetCameraMode below, because first-person views overwrite
            // Cam01.cullingMask.
            this.m_originalLayerMask = Cam01.cullingMask;

            if (this.UI != null) this.UI.Spectator = this;

            this.UpdateView(PlayerManager.Instance.AllWielders.ToArray());
            this.SetCameraMode(CameraModes.FirstPerson);
            this.ResetMatchTimeDisplay();

            GameControl.Instance.AudioListener.enabled = false;

            GameObject _details = GameObject.Find("details");
            if (_details != null)
            {
                for (int i = 0; i < _details.transform.childCount; i++)
                {
                    _details.transform.GetChild(i).gameObject.SetActive(true);
                }
            }

            for (int i = 0; i < PlayerManager.Instance.AllWielders.Count; i++)
            {
                Wielder _wielder = PlayerManager.Instance.AllWielders[i];
                if (_wielder != null && _wielder.Dummy != null)
                {
                    // Gives every dummy the red highlight material.
                    _wielder.Dummy.SetMaterial(DummyMaterialType.Highlight, Color.red, false);
                }
            }
        }

        private void OnSuddenDeath()
        {
            if (this.UI == null) return;

            // Element 1 of m_spectatorInfo is the match clock text; it keeps this tint until
            // ResetMatchTimeDisplay restores it.
            this.UI.m_spectatorInfo[1].color = this.m_suddenDeathColor;
        }

        public void ResetMatchTimeDisplay()
        {
            if (this.UI == null) return;

            UI.m_spectatorInfo[1].text = "3 : 30";
            // Copies the colour of element 0 back onto the clock, undoing the sudden-death tint.
            UI.m_spectatorInfo[1].color = UI.m_spectatorInfo[0].color;
        }

        private void DisplayMatchTime()
        {
            if (this.UI == null || IsPaused) return;

            // Example: with 75.4 s elapsed, 134.6 s remain and the clock reads "2 : 14".
            float _timeLeft = this.m_matchLength - PunSingleton<TimeManager>.Instance.CurrentMatchTime;

            // Minutes are clamped to 0–9 so the field stays one digit. Once time runs out, both
            // parts clamp to zero and the clock shows "0 : 00" rather than a negative value; C# %
            // keeps the sign, so -5 % 60 is -5 before clamping.
            UI.m_spectatorInfo[1].text = string.Format("{0} : {1}",
                                                        Mathf.Clamp(Mathf.Floor(_timeLeft / 60), 0, 9).ToString("0"),
                                                        Mathf.Clamp(Mathf.Floor(_timeLeft % 60), 0, 60).ToString("00"));
        }

        private void Update()
        {
            if (PunSingleton<SceneControl>.Instance == null) return;
            // The clock only advances after countdown and warmup, so the reset "3 : 30" text stays
            // up during them.
            if (PunSingleton<SceneControl>.Instance.MatchStarted && !CountdownHandler.Instance.IsCountdownActive && !CountdownHandler.Instance.IsWarmupActive)
            {
                this.DisplayMatchTime();
            }

            switch (this.m_cameraMode)
            {
                case CameraModes.FreeFly:
                    break;
                case CameraModes.FirstPerson:

                    // m_currentWielder is whatever SetCameraView last retrieved. The audio
                    // snapshot follows the first wielder's tile whichever wielder the camera
                    // follows.
                    if (this.m_currentWielder != null) this.TrackWielder(this.m_currentWielder, Cam01.transform);
                    if (PlayerManager.Instance.AllWielders != null && PlayerManager.Instance.AllWielders.Count > 0)
                        this.UpdateAudioSnapshot(PlayerManager.Instance.AllWielders[0].CurrentTile);
                    break;

                case CameraModes.SplitScreen:

                    // Places the listener halfway between the two cameras, so audio is heard from
                    // between the two followed views.
                    if (this.m_audioListener != null)
                        this.m_audioListener.transform.position = MathUtils.GetMidPoint(this.m_cameras[0].transform, this.m_cameras[1].transform);

                    if (PlayerManager.Instance.AllWielders == null)
                    {
                        // Without a wielder list there is nothing to split, so the view drops back
                        // to first person.
                        this.SetCameraMode(CameraModes.FirstPerson);
                    }
                    else
                    {
                        // With a single wielder, both halves show the same view.
                        if (PlayerManager.Instance.WielderCount == 1)
                        {
                            this.TrackWielder(PlayerManager.Instance.AllWielders[0], Cam01.transform);
                            this.TrackWielder(PlayerManager.Instance.AllWielders[0], this.m_cameras[1].transform);
                            this.UpdateAudioSnapshot(PlayerManager.Instance.AllWielders[0].CurrentTile);
                        }
                        else if (PlayerManager.Instance.WielderCount > 1)
                        {
                            for (int i = 0; i < PlayerManager.Instance.AllWielders.Count; i++)
                            {
                                // A destroyed wielder entry triggers a list refresh and is skipped
                                // this frame.
                                if (PlayerManager.Instance.AllWielders[i] == null)
                                {
                                    PlayerManager.Instance.UpdateWielderList();
                                    continue;
                                }

                                // Camera choice: GetIndex() 1 maps to camera 0, 2 maps to camera
                                // 1, and any higher index clamps to camera 1.
                                this.TrackWielder(PlayerManager.Instance.AllWielders[i],
                                                    this.m_cameras[(int)Mathf.Clamp01(PlayerManager.Instance.AllWielders[i].GetIndex() - 1)].transform);
                            }

                            // The first two entries' tiles feed the two-slot snapshot blend.
                            this.UpdateAudioSnapshot(PlayerManager.Instance.AllWielders[0].CurrentTile,
                                                        PlayerManager.Instance.AllWielders[1].CurrentTile);
                        }
                    }
                    break;
            }
        }
        
        public void UpdateView(params Wielder[] wielders)
        {
            // A single wielder fills player panel 0 and clears panel 1, while more wielders are
            // handed to UpdateInfo. Loadouts are shown only once the match has started.
            if (wielders == null || wielders.Length == 0) return;
            if (wielders.Length == 1)
            {
                m_ui.m_playerInfo[0].SetInfo(wielders[0], PunSingleton<SceneControl>.Instance.MatchStarted);
                m_ui.m_playerInfo[1].SetInfo(null, false);
            }
            else if (wielders.Length > 1)
            {
                this.UpdateInfo(PunSingleton<SceneControl>.Instance.MatchStarted, wielders);
            }
        }

        private void UpdateInfo(bool showLoadout, params Wielder[] wielders)
        {
            if (wielders == null || wielders.Length == 0) return;

            // Panel i shows wielder i, so m_playerInfo needs at least as many entries as wielders
            // passed.
            for (int i = 0; i < wielders.Length; i++)
            {
                this.m_ui.m_playerInfo[i].SetInfo(wielders[i], showLoadout);
            }
        }

        private void UpdateAudioSnapshot(params Tile[] tiles)
        {
            // No tile, or a single null tile, means default snapshot 0, which is sent only if slot
            // 0 is not already 0.
            if (tiles == null || tiles.Length == 0)
            {
                if (this.m_prevSnapshots[0] != 0)
                {
                    this.m_prevSnapshots[0] = 0;
                    MonoSingleton<SnapshotHandler>.Instance.TransitionTo(0);
                }
            }
            else if (tiles.Length == 1)
            {
                if (tiles[0] == null)
                {
                    if (this.m_prevSnapshots[0] != 0)
                    {
                        this.m_prevSnapshots[0] = 0;
                        MonoSingleton<SnapshotHandler>.Instance.TransitionTo(0);
                    }
                }
                else if (this.m_prevSnapshots[0] != tiles[0].m_audioSnapShotIndex)
                {
                    // Example: with m_prevSnapshots {-1, -1}, a tile with index 3 gives {3, -1}
                    // and TransitionTo(3); later frames on the same tile send nothing.
                    this.m_prevSnapshots[0] = tiles[0].m_audioSnapShotIndex;
                    MonoSingleton<SnapshotHandler>.Instance.TransitionTo(this.m_prevSnapshots[0]);
                }
            }
            else if (tiles.Length > 1)
            {
                if (tiles[0] != null && tiles[1] != null)
                {
                    // The call is skipped only when both indices match, so a change on either tile
                    // re-sends the pair.
                    if (this.m_prevSnapshots[0] == tiles[0].m_audioSnapShotIndex &&
                        this.m_prevSnapshots[1] == tiles[1].m_audioSnapShotIndex)
                        return;

                    this.m_prevSnapshots[0] = tiles[0].m_audioSnapShotIndex;
                    this.m_prevSnapshots[1] = tiles[1].m_audioSnapShotIndex;

                    MonoSingleton<SnapshotHandler>.Instance.TransitionToSnapshots(tiles[0] != null ? tiles[0].m_audioSnapShotIndex : 0,
                                                                                   tiles[1] != null ? tiles[1].m_audioSnapShotIndex : 0);
                    return;
                }
                else if (this.m_prevSnapshots[0] != 0)
                {
                    // When either tile is null, only slot 0 falls back to snapshot 0; slot 1 keeps
                    // its old value.
                    this.m_prevSnapshots[0] = 0;
                    MonoSingleton<SnapshotHandler>.Instance.TransitionTo(0);
                }
            }
        }

        public void UpdateActiveSpell(int wielderIndex, int spellIndex)
        {
            // Negative indices are ignored; a non-negative index must fall within m_playerInfo.
            if (wielderIndex >= 0)
            {
                this.m_ui.m_playerInfo[wielderIndex].UpdateActiveSpell(spellIndex);
            }
        }

        private void TrackWielder(Wielder w, Transform camTf)
        {
            if (w == null)
            {
                // In first-person mode, a missing wielder re-applies the view in m_cameraIndex and
                // highlights every wielder; the other modes leave the camera where it is.
                switch (this.m_cameraMode)
                {
                    case CameraModes.FreeFly:
                        break;

                    case CameraModes.FirstPerson:
                        this.SetCameraView(this.m_cameraIndex);
                        PlayerManager.Instance.HighlightAll();

                        break;

                    case CameraModes.SplitScreen:

                        break;
                }
                return;
            }

            // A dummy takes precedence over a player. The camera sits 1.7 units above the dummy's
            // root and copies its head IK rotation; for a player the rotation comes from its
            // camera pivot.
            if (w.Dummy != null)
            {
                camTf.position = (w.Dummy.transform.position + Vector3.up * 1.7f);
                camTf.rotation = w.Dummy.Movement.HeadIk.rotation;
            }
            else if (w.Player != null)
            {
                camTf.position = (w.Player.transform.position + Vector3.up * 1.7f);
                camTf.rotation = w.Player.CameraPivotTransform.rotation;
            }
        }

        public void SetCameraMode(CameraModes mode, int playerIndex = 0)
        {
            this.m_cameraMode = mode;
            this.OnModeChange(playerIndex);
        }

        private void ChangeCameraMode()
        {
            // Steps to the next CameraModes value and wraps to 0 once the next index reaches the
            // value count minus one, so cycling never reaches the highest index. For example, with
            // four values the cycle is 0, 1, 2, 0.
            int _camModeIndex = (int)this.m_cameraMode;
            int _newModeIndex = _camModeIndex + 1;

            if (_newModeIndex >= Enum.GetValues(typeof(CameraModes)).Length - 1) _newModeIndex = 0;
            this.m_cameraMode = (CameraModes)_newModeIndex;

            this.OnModeChange();
        }

        private void OnModeChange(int playerIndex = 0)
        {
            // Undoes the split-screen midpoint placement made in Update.
            if (this.m_audioListener != null) this.m_audioListener.transform.localPosition = Vector3.zero;
            // View indices are negated wielder numbers, so the valid range is -WielderCount to 0.
            // For example, with two wielders 5 becomes 0 and -3 becomes -2.
            playerIndex = Mathf.Clamp(playerIndex, PlayerManager.Instance.WielderCount * -1, 0);

            switch (this.m_cameraMode)
            {
                case CameraModes.FreeFly: //Initialize Fly-Cam
                    PlayerManager.Instance.HighlightAll();
                    this.ActivateSplitScreen(false);

                    if (this.m_freeFlyCam != null)
                    {
                        // Restores the full mask that first-person views narrowed.
                        Cam01.cullingMask = this.m_originalLayerMask;
                        this.m_freeFlyCam.SetFreeFlyActive(true);
                    }
                    break;

                case CameraModes.FirstPerson: //Initialize First-Person-Cam
                    if (this.m_freeFlyCam != null) this.m_freeFlyCam.SetFreeFlyActive(false);

                    this.ActivateSplitScreen(false);
                    // 0 means no wielder was chosen, so the first wielder (-1) is followed.
                    SetCameraView(playerIndex == 0 ? -1 : playerIndex);
                    break;

                case CameraModes.SplitScreen: //Initialize Dual-Cam
                    if (this.m_freeFlyCam != null) this.m_freeFlyCam.SetFreeFlyActive(false);

                    this.ActivateSplitScreen(true);
                    break;
            }
        }

        private void SecondInputResponse()
        {
            switch (this.m_cameraMode)
            {
                case CameraModes.FreeFly:

                    break;

                case CameraModes.FirstPerson:
                    PlayerManager.Instance.HighlightAll();
                    // A single wielder is simply re-selected. With several, the followed wielder
                    // toggles between the first (-1) and the second (-2) based on FPSIndex.
                    if (PlayerManager.Instance.WielderCount == 1)
                    {
                        this.SetCameraView(-1);
                    }
                    else if (PlayerManager.Instance.WielderCount > 1)
                    {
                        this.SetCameraView(this.FPSIndex == -1 ? -2 : -1);
                    }
                    break;
                case CameraModes.SplitScreen:

                    break;
            }
        }

        private void ActivateSplitScreen(bool enable)
        {
            // Split screen needs two cameras; with fewer, nothing changes.
            if (this.m_cameras == null || this.m_cameras.Length < 2) return;

            Rect _camRect = Cam01.rect;
            // Only the width changes, so Cam01 keeps its x position and takes the left half.
            _camRect.width = enable ? 0.5f : 1f;
            Cam01.rect = _camRect;

            if (this.m_cameras.Length > 1)
            {
                this.m_cameras[1].gameObject.SetActive(enable);
            }

            if (enable)
            {
                // One wielder goes on Cam01 only. With more, the wielder whose GetIndex is n is
                // shown as view -n on camera n-1, so indices must be 1 or 2 for a two-camera
                // array.
                if (PlayerManager.Instance.WielderCount == 1) this.SetCameraView(-1);
                else if (PlayerManager.Instance.WielderCount > 1)
                {
                    for (int i = 0; i < PlayerManager.Instance.AllWielders.Count; i++)
                    {
                        this.SetCameraView(PlayerManager.Instance.AllWielders[i].GetIndex() * -1, this.m_cameras[PlayerManager.Instance.AllWielders[i].GetIndex() - 1]);
                    }
                }
            }
        }

        public void ScrollCameraView(int i)
        {

        }

        public void SetCameraView(int viewIndex)
        {
            bool _followPlayer = false;
            this.SetCameraView(out _followPlayer, viewIndex, Color.white, Cam01);
        }

        public void SetCameraView(int viewIndex, Camera cam)
        {
            bool _followPlayer = false;
            this.SetCameraView(out _followPlayer, viewIndex, Color.white, cam);
        }

        public void SetCameraView(out bool followPlayer, int viewIndex, Color col)
        {
            this.SetCameraView(out followPlayer, viewIndex, col, Cam01);
        }

        public void SetCameraView(out bool followPlayer, int viewIndex, Color col, Camera cam)
        {
            // The view index is negated into a player number for the lookup. m_currentWielder
            // receives the result, and Update tracks it in first-person mode.
            followPlayer = PlayerManager.Instance.CanRetrievePlayerTf(out this.m_currentWielder, viewIndex * -1);

            //Hide FPS player's renderer
            if (followPlayer)
            {
                this.FPSIndex = viewIndex;

                if (m_currentWielder == null || m_currentWielder.Dummy == null) return;

                // Renders every layer except that player's own; for example, view -2 hides layer
                // "Player2". When no player can be followed, the mask is left unchanged.
                cam.cullingMask = ~(1 << LayerMask.NameToLayer(string.Format("Player{0}", viewIndex * -1)));
            }
        }

        public void OnPlayerConnectionChange(PhotonPlayer player)
        {
            // Leaves after 0.1 s when no other Photon players remain, the player count is zero, or
            // the game is over with at most one wielder left.
            if (PhotonNetwork.otherPlayers.Length == 0 || PlayerManager.Instance.PlayerCount == 0 || (PunSingleton<SceneControl>.Instance.GameOver && PlayerManager.Instance.WielderCount <= 1))
            {
                GameControl.Instance.LeaveGame(0.1f, false, false);
            }
            else if (PunSingleton<SceneControl>.Instance.GameOver && PlayerManager.Instance.WielderCount <= 1)
            {
                GameControl.Instance.LeaveGame(0.1f, false, false);
            }
            else if (this.m_cameraMode == CameraModes.SplitScreen)
            {
                if (PlayerManager.Instance.IsGameFull)
                {
                    // Restarting by name keeps a single waiting coroutine; Unity's
                    // StopCoroutine(string) only stops coroutines started with the string
                    // overload.
                    this.StopCoroutine("AwaitWielderSpawn");
                    this.StartCoroutine("AwaitWielderSpawn");
                }
                else this.UpdateCameraMode();
            }
        }

        /// <summary>
        /// Polls every frame until a second wielder exists, then waits a further 0.25 s before
        /// choosing the camera mode.
        /// </summary>
        private IEnumerator AwaitWielderSpawn()
        {
            while (PlayerManager.Instance.WielderCount <= 1) yield return null;
            yield return new WaitForSeconds(0.25f);
            this.UpdateCameraMode();
        }

        public void UpdateCameraMode()
        {
            // The wielder count picks the mode: one gives first person, more give split screen,
            // and zero changes nothing. Each handled dummy gets the red highlight again.
            if (PlayerManager.Instance.WielderCount == 1)
            {
                this.SetCameraMode(CameraModes.FirstPerson);
                PlayerManager.Instance.AllWielders[0].Dummy.SetMaterial(DummyMaterialType.Highlight, Color.red, false);
            }
            else if (PlayerManager.Instance.WielderCount > 1)
            {
                this.SetCameraMode(CameraModes.SplitScreen);
                for (int i = 0; i < PlayerManager.Instance.WielderCount; i++)
                {
                    Wielder _wielder = PlayerManager.Instance.AllWielders[i];
                    if (_wielder != null && _wielder.Dummy != null)
                    {
                        _wielder.Dummy.SetMaterial(DummyMaterialType.Highlight, Color.red, false);
                    }
                }
            }
        }

        public void OnMatchEnd()
        {
            UI.FadeOut(0.6f, 0.2f, 1);
            // The music cue name depends on whether a winner exists, giving "music_match_tie" or
            // "music_match_win".
            PunSingleton<SoundManager>.Instance.PlayMusic(string.Format("music_match_{0}", PlayerManager.Instance.Winner == null ? "tie" : "win"), 1f);

            this.SetCameraMode(CameraModes.SplitScreen);
            // The winner index is clamped to 0–2 before the end screen is chosen.
            this.UI.SetEndScreenActive(true, Mathf.Clamp(PlayerManager.Instance.WinnerIndex, 0, 2));

            // With a single player and no Debug connection, the spectator leaves 5 s after the
            // match ends.
            if (PlayerManager.Instance.PlayerCount == 1 && !NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
            {
                GameControl.Instance.LeaveGame(5f, false, false);
            }
        }

        public void ResetSpectator()
        {
            // Reset runs over several frames, while the player info below is refreshed at once
            // with loadouts shown.
            this.StartCoroutine(this.Reset());
            this.UpdateInfo(true, PlayerManager.Instance.AllWielders.ToArray());
        }

        public void ResetPlayerStats()
        {
            foreach (SpectatorPlayerInfo _p in this.UI.m_playerInfo)
            {
                _p.ResetStats();
            }
        }

        private IEnumerator Reset()
        {
            UI.FadeOut(1f, 0.5f, 0);

            // Waits until panel 0 is fully opaque, so the end screen and info text are swapped
            // while hidden.
            while (UI.m_fadePanels[0].alpha < 1f)
            {
                yield return new WaitForEndOfFrame();
            }

            UI.SetEndScreenActive(false, 0);
            UI.WriteInfo(string.Empty);

            // Stats are cleared only when the first wielder entry is null.
            if (PlayerManager.Instance.AllWielders[0] == null)
            {
                ResetPlayerStats();
            }

            // Fades in both panel 0 and panel 1; OnMatchEnd faded out panel 1.
            UI.FadeIn(0.5f, 0);
            UI.FadeIn(0.5f, 1);
        }

        public void OnPause(bool pause)
        {
            // DisplayMatchTime checks this flag, so the clock freezes while paused.
            this.IsPaused = pause;
        }
    }

    public class WandsRegion
    {
        public CloudRegionCode RegionCode { get; set; }
        public int Ping { get; set; }
        public RoomInfo[] Rooms { get; set; }
    }
}
