/*
 * Drives a world-space player HUD. Every frame it pins itself to a tracked position and a fixed
 * rotation. It shows timed notifications in front of the local player, and it opens an
 * end-of-match panel when SceneControl raises its match-end event. OnMatchEnd picks Draw, Won or
 * Lost, closes the options menu and calls SetEndMenuActive. That method writes the result text and
 * score, places the panel through UpdatePosition and starts DelayedEndMenuPopup, which reveals the
 * radial menu after three seconds. Only one notification coroutine is tracked, so a new
 * notification stops the older one, and SceneControl's reset event returns everything to idle
 * through ResetHUD.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

public class HUD : MonoBehaviour
{
    public Color m_hudColor;

    [Header("Notification")]

    public Transform m_notificationParent;
    public TypogenicText m_notificationText;
    public TypogenicText[] m_notificationWingsText;

    [Header("Menu")]

    public TypogenicText m_menuInfo;
    public TypogenicText m_menuTooltip;
    public TypogenicText m_rematchTooltip;
    public UI_PlayerInfo[] m_playerInfo;

    [Header("Score")]

    public TypogenicText m_score;

    [Header("End Menu")]

    public Transform m_endMenuParent;

    public GameObject m_radialMenu;

    public RadialElement_Option m_rematchBtn;

    [SerializeField]
    private ScoreTracker m_scoreTracker;

    /// <summary>
    /// World rotation captured in Awake; LateUpdate restores it every frame, so rotation of the
    /// parent never carries over to the HUD.
    /// </summary>
    private Quaternion m_startRotation;

    /// <summary>
    /// World position the HUD is pinned to; it starts at the Awake position and changes only
    /// through SetTrackPosition.
    /// </summary>
    private Vector3 m_trackPosition;

    /// <summary>
    /// The running ActivateNotification coroutine, or null once it has finished; ShowNotification
    /// stops it before starting a newer one.
    /// </summary>
    private Coroutine m_notificationCoroutine;

    /// <summary>
    /// Tooltip texts chosen by UpdateRematchMessage: index 0 for a pingAddon of -1, index 1 for any
    /// other negative value.
    /// </summary>
    private string[] m_rematchInfoText;

    /// <summary>
    /// Renderers whose material exposes COLOR_PROPERTY, filled by the first ResetColor call and
    /// reused afterwards.
    /// </summary>
    private List<Renderer> m_typoRenderers;

    /// <summary>
    /// Rematch request count shown as "Rematch (n/2)"; only UpdateRematchMessage changes it.
    /// </summary>
    private int m_rematchRequests = 0;

    private HUDMenu m_optionsMenu;
    /// <summary>
    /// Found among the children on first access and cached afterwards.
    /// </summary>
    public HUDMenu Menu
    {
        get
        {
            if (m_optionsMenu == null)
            {
                m_optionsMenu = GetComponentInChildren<HUDMenu>();
            }

            return m_optionsMenu;
        }
    }

    public Wielder Wielder
    {
        get;
        set;
    }

    public bool IsMenuActive
    {
        get
        {
            return Menu.IsActive;
        }
    }

    public bool IsEndMenuActive
    {
        get
        {
            return m_endMenuParent != null && m_endMenuParent.gameObject.activeSelf;
        }
    }

    public bool HasOpponentLeft
    {
        get;
        set;
    }

    public EndStates EndState
    {
        get;
        private set;
    }

    public bool GetAnyMenuOpen()
    {
        return IsMenuActive || IsEndMenuActive;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the static SceneControl events from
    /// reaching a disabled HUD. Disabling also stops any running notification or end-menu
    /// coroutine.
    /// </summary>
    private void OnEnable()
    {
        SceneControl.onReset += ResetHUD;
        SceneControl.onMatchEnd += OnMatchEnd;
    }

    private void OnDisable()
    {
        SceneControl.onReset -= ResetHUD;
        SceneControl.onMatchEnd -= OnMatchEnd;

        StopAllCoroutines();
    }

    private void Awake()
    {
        m_trackPosition = transform.position;
        m_startRotation = transform.rotation;

        if (m_notificationParent != null)
        {
            // The notification stays hidden until ActivateNotification turns it on.
            m_notificationParent.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        m_rematchInfoText = new[] { "Opponent disconnected", "Opponent retreated" };

        SetMenuActive(false, true);
        ResetColor();

        if (m_rematchTooltip != null)
        {
            m_rematchTooltip.Text = string.Empty;
        }

        if (m_score != null)
        {
            m_score.Text = string.Empty;
        }
    }

    /// <summary>
    /// Runs after the frame's Update calls, so the stored pose overrides any movement applied to
    /// the HUD earlier in the frame. While the player stands on an elevator tile, the tracked
    /// position follows that tile.
    /// </summary>
    private void LateUpdate()
    {
        if (Wielder == null)
        {
            return;
        }

        if (Wielder.Player != null && Wielder.Player.Movement.m_onElevatorTile)
        {
            SetTrackPosition(Wielder.Player.Movement.GetCurrentTile().transform.position);
        }

        transform.position = m_trackPosition;
        transform.rotation = m_startRotation;
    }

    /// <summary>
    /// On the first call, or while the cache is empty, this walks all child renderers, including
    /// inactive ones. It keeps those whose material has COLOR_PROPERTY. Later calls reuse that
    /// cache. Each matching material is set to black and then to m_hudColor, so it ends on
    /// m_hudColor.
    /// </summary>
    public void ResetColor()
    {
        if (m_typoRenderers == null || m_typoRenderers.Count == 0)
        {
            m_typoRenderers = new List<Renderer>();
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.material.HasProperty(UI_ProjectorScreen.COLOR_PROPERTY))
                {
                    continue;
                }

                renderer.material.SetColor(UI_ProjectorScreen.COLOR_PROPERTY, Color.black);
                renderer.material.SetColor(UI_ProjectorScreen.COLOR_PROPERTY, m_hudColor);

                if (!m_typoRenderers.Contains(renderer))
                {
                    m_typoRenderers.Add(renderer);
                }
            }
        }
        else
        {
            foreach (Renderer renderer in m_typoRenderers)
            {
                if (!renderer.material.HasProperty(UI_ProjectorScreen.COLOR_PROPERTY))
                {
                    continue;
                }

                renderer.material.SetColor(UI_ProjectorScreen.COLOR_PROPERTY, Color.black);
                renderer.material.SetColor(UI_ProjectorScreen.COLOR_PROPERTY, m_hudColor);
            }
        }
    }

    private void SetScoreActive(bool enable)
    {
        if (m_score != null)
        {
            // Toggles the parent of the score text, so the panel around it is shown or hidden with
            // it.
            m_score.transform.parent.gameObject.SetActive(enable);
        }
    }

    public void SetTrackPosition(Vector3 position)
    {
        m_trackPosition = position;
    }

    /// <summary>
    /// Subscribed to SceneControl.onReset: closes both menus, clears score and tooltip text, resets
    /// the rematch button text to 0/2 and clears the opponent-left flag for the next match.
    /// </summary>
    public void ResetHUD()
    {
        Menu.ToggleMenu(false);

        SetMenuActive(false, true);

        if (m_score != null)
        {
            m_score.Text = string.Empty;
        }

        if (m_menuTooltip != null)
        {
            m_menuTooltip.Text = string.Empty;
        }

        if (m_rematchBtn != null)
        {
            m_rematchBtn.SetTooltip("Rematch (0/2)", false, false);
        }

        HasOpponentLeft = false;
    }

    /// <summary>
    /// Does nothing when no notification is running. Without force it cancels only while a
    /// countdown is active; with force it cancels in any case.
    /// </summary>
    public void DisableNotification(bool force = false)
    {
        if (m_notificationCoroutine == null)
        {
            return;
        }

        if (!force && !CountdownHandler.Instance.IsCountdownActive)
        {
            return;
        }

        StopCoroutine(m_notificationCoroutine);
        ResetNotification();
    }

    /// <summary>
    /// Only the parents of wing entries 0 and 3 are toggled, so the array must hold at least four
    /// entries.
    /// </summary>
    private void SetWingsEnabled(bool enable)
    {
        m_notificationWingsText[0].transform.parent.gameObject.SetActive(enable);
        m_notificationWingsText[3].transform.parent.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Writes info[i] into wing i, so info needs at least as many entries as
    /// m_notificationWingsText.
    /// </summary>
    public void EnableWarmupNotification(params string[] info)
    {
        SetWingsEnabled(true);

        for (int i = 0; i < m_notificationWingsText.Length; ++i)
        {
            m_notificationWingsText[i].Text = info[i];
        }
    }

    /// <summary>
    /// Ignored without a wielder, a player or the notification references. The end-menu parent is
    /// moved to the same pose as the notification: the local player's aim forward point, facing
    /// along the line from the camera rig. The player's aim stays hidden until the coroutine
    /// restores it.
    /// </summary>
    public void ShowNotification(string message, float time, float delay = .01f)
    {
        if (Wielder == null || Wielder.Player == null)
        {
            return;
        }

        if (m_notificationParent == null || m_notificationText == null)
        {
            return;
        }

        if (m_notificationCoroutine != null)
        {
            StopCoroutine(m_notificationCoroutine);
        }

        m_notificationText.Text = string.Empty;

        Wielder.Player.Aim.SetActive(false);

        SetWingsEnabled(false);

        Vector3 pos = SceneControl.Instance.LocalPlayer.Aim.GetForwardPoint(1.2f, 1.5f);
        Quaternion rot = Quaternion.LookRotation(pos - Wielder.Player.CameraRig.position);

        m_endMenuParent.position = pos;
        m_endMenuParent.rotation = rot;

        m_notificationCoroutine = StartCoroutine(ActivateNotification(message, time, delay, pos, rot));
    }

    public void UpdateNotificationMessage(string newMessage)
    {
        if (m_notificationText == null)
        {
            return;
        }

        m_notificationText.Text = newMessage;
    }

    /// <summary>
    /// Waits delay seconds, shows the message at the pose chosen by ShowNotification, then hides it
    /// after time seconds. The aim is then restored: shown when there is no wand, otherwise
    /// following the active spell's ShowAim. Example: EnableAwaitOpponent shows its text after 0.5
    /// s, for 5 s.
    /// </summary>
    private IEnumerator ActivateNotification(string message, float time, float delay, Vector3 pos, Quaternion rot)
    {
        yield return new WaitForSeconds(delay);

        m_notificationText.Text = string.Empty;

        m_notificationParent.transform.position = pos;
        m_notificationParent.transform.rotation = rot;

        m_notificationText.Text = message;
        SetNotificationActive(true);

        yield return new WaitForSeconds(time);

        ResetNotification();

        Wielder.Player.Aim.SetActive(Wielder.Player.Wand != null ? Wielder.Player.Wand.ActiveSpell.ShowAim : true);

        m_notificationCoroutine = null;
    }

    private void SetNotificationActive(bool enable)
    {
        if (m_notificationParent != null)
        {
            m_notificationParent.gameObject.SetActive(enable);
        }
    }

    private void ResetNotification()
    {
        m_notificationText.Text = string.Empty;
        SetWingsEnabled(false);
        SetNotificationActive(false);
    }

    public void EnableAwaitOpponent()
    {
        ShowNotification("Waiting for opponent!", 5f, .5f);
    }

    /// <summary>
    /// Ignored without a wielder and player. Player info panels are shown before the end menu
    /// opens.
    /// </summary>
    private void OnMatchEnd()
    {
        if (Wielder == null || Wielder.Player == null)
        {
            return;
        }

        foreach (UI_PlayerInfo player in m_playerInfo)
        {
            player.ShowPlayerInfo();
        }

        // A WinnerIndex of zero or less counts as a draw; otherwise the result depends on whether
        // this HUD's wielder is SceneControl's winner.
        EndStates endState = SceneControl.Instance.WinnerIndex <= 0 || Wielder == null ? EndStates.Draw : Wielder == SceneControl.Instance.Winner ? EndStates.Won : EndStates.Lost;

        // Called without force, so a notification is cancelled here only while a countdown runs.
        DisableNotification();
        Menu.ToggleMenu(false);

        SetEndMenuActive(true, endState);

        ELOTracker tracker = GetComponent<ELOTracker>();

        if (tracker != null)
        {
            // Ratings are read before GetUpdatedRatings, giving each player's previous value. Both
            // arrays are indexed by m_playerInfo position, so they must be at least that long. A
            // positive change shows the update, while a zero or negative change hides that
            // player's rating panel.
            int[] oldRatings = tracker.PlayerScores;
            int[] rateChanges = tracker.GetUpdatedRatings(endState);

            for (int i = 0; i < m_playerInfo.Length; ++i)
            {
                if (rateChanges[i] > 0)
                {
                    m_playerInfo[i].UpdateRating(oldRatings[i], rateChanges[i]);
                }
                else
                {
                    m_playerInfo[i].m_rating.transform.parent.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hides the radial menu for three seconds, then shows it again with the rematch button set for
    /// the outcome. Match results allow a rematch only while more than one wielder is registered,
    /// and lost connections never allow one.
    /// </summary>
    private IEnumerator DelayedEndMenuPopup(EndStates endState)
    {
        if (m_radialMenu == null)
        {
            yield break;
        }

        m_radialMenu.SetActive(false);

        var wait = new WaitForSeconds(3f);
        yield return wait;

        switch (endState)
        {
            case EndStates.Draw:
            case EndStates.Won:
            case EndStates.Lost:
            case EndStates.Close:
                ToggleRematchBtn(SceneControl.sm_allWielders.Count > 1);
                break;
            case EndStates.ConnectionClient:
            case EndStates.ConnectionServer:
                ToggleRematchBtn(false);
                break;
        }

        m_radialMenu.SetActive(true);
    }

    public void ToggleRematchBtn(bool active)
    {
        if (m_rematchBtn == null)
        {
            return;
        }

        m_rematchBtn.SetElementActive(active);
    }

    /// <summary>
    /// A running countdown keeps its notification; otherwise the notification is cleared before the
    /// options menu is toggled.
    /// </summary>
    public void ToggleMenuActive(bool enable)
    {
        if (!CountdownHandler.Instance.IsCountdownActive)
        {
            ResetNotification();
        }

        Menu.ToggleMenu(enable);
    }

    /// <summary>
    /// Shows or hides the end-menu parent; when showing, it is first moved to pos and rot.
    /// </summary>
    private void SetMenuActive(bool enable, bool includeBtns, Vector3 pos, Quaternion rot)
    {
        if (m_endMenuParent == null)
        {
            return;
        }

        if (enable)
        {
            m_endMenuParent.position = pos;
            m_endMenuParent.rotation = rot;
        }

        m_endMenuParent.gameObject.SetActive(enable);
    }

    private void SetMenuActive(bool enable, bool includeBtns)
    {
        if (m_endMenuParent == null)
        {
            return;
        }

        m_endMenuParent.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Builds the end screen for endState. It clears the score tracker, closes the options menu and
    /// the notification, stores EndState and writes a message for the outcome. Every outcome except
    /// Close starts DelayedEndMenuPopup; Close only toggles the end menu. With enable true the
    /// panel is placed in front of the local player. With enable false the message and score text
    /// are cleared.
    /// </summary>
    public void SetEndMenuActive(bool enable, EndStates endState)
    {
        if (m_endMenuParent == null || Wielder == null || Wielder.Player == null)
        {
            return;
        }

        string message = string.Empty;
        // Set only when CanGetOpponentWielder succeeds; otherwise the opponent's score shows as 0.
        Wielder opp = null;
        // Match time split into whole minutes and seconds. Example: 135.7 s gives minutes 2, and
        // 135.7 % 120 = 15.7, so seconds 15. 42.3 s gives 0 and 42.
        var minutes = Mathf.FloorToInt(SceneControl.Instance.CurrentMatchTime / 60);
        var seconds = Mathf.FloorToInt(minutes > 0 ? (SceneControl.Instance.CurrentMatchTime % (60 * minutes)) : SceneControl.Instance.CurrentMatchTime);

        if (m_scoreTracker != null)
        {
            m_scoreTracker.ResetScore();
        }

        ToggleMenuActive(false);
        ResetNotification();

        EndState = endState;

        switch (endState)
        {
            case EndStates.Draw:

                if (m_score != null)
                {
                    m_score.Text = string.Empty;
                }

                // Single-player hides the score panel and every player info body.
                if (GameControl.IsSinglePlayer)
                {
                    SetScoreActive(false);

                    if (m_playerInfo != null)
                    {
                        foreach (UI_PlayerInfo player in m_playerInfo)
                        {
                            player.m_body.SetActive(false);
                        }
                    }

                    message = "Practice ends in draw!";
                }
                else if (SceneControl.Instance.CanGetOpponentWielder(out opp))
                {
                    message = string.Format("Match ends in draw!");
                }

                StartCoroutine(DelayedEndMenuPopup(endState));
                break;
            case EndStates.Won:
            case EndStates.Lost:

                if (m_score != null)
                {
                    m_score.Text = string.Empty;
                }

                bool won = endState == EndStates.Won;

                if (GameControl.IsSinglePlayer)
                {
                    SetScoreActive(false);

                    if (m_playerInfo != null)
                    {
                        foreach (UI_PlayerInfo player in m_playerInfo)
                        {
                            player.m_body.SetActive(false);
                        }
                    }

                    message = string.Format("You {0} after:\n{1} min {2} sec!", won ? endState.ToString() : "were defeated", minutes, seconds);
                }
                else if (SceneControl.Instance.CanGetOpponentWielder(out opp))
                {
                    message = string.Format("You {0} after:\n{1} min {2} sec", endState, minutes, seconds);
                }
                else if (SceneControl.sm_allWielders.Count == 1)
                {
                    message = won ? "Opponent left...\nVictory!" : "You Lost!";
                }

                StartCoroutine(DelayedEndMenuPopup(endState));
                break;
            case EndStates.ConnectionClient:
            case EndStates.ConnectionServer:

                // A lost connection starts a fade to black and hides all player info, whatever the
                // game mode.
                FadeHandler.Instance.FadeOut(.2f, .6f, Color.black, true);

                if (m_score != null)
                {
                    m_score.Text = string.Empty;
                }

                if (m_playerInfo != null)
                {
                    for (int i = 0; i < m_playerInfo.Length; ++i)
                    {
                        m_playerInfo[i].m_body.SetActive(false);
                    }
                }

                // ConnectionClient reports a lost internet connection; ConnectionServer reports a
                // lost server connection.
                message = endState == EndStates.ConnectionClient ? "Internet connection lost!" : "Server connection lost,\nif this problem persists please contact support!";

                DisableNotification();

                StartCoroutine(DelayedEndMenuPopup(endState));
                break;
            case EndStates.Close:
                SetMenuActive(enable, false);
                break;
        }

        if (m_menuInfo != null)
        {
            m_menuInfo.Text = enable ? message : string.Empty;
        }

        if (m_score != null)
        {
            // Own score first, then the opponent's, each read from the "SC" player property and
            // cast to int, e.g. "3 - 1".
            m_score.Text = enable ? string.Format("{0} - {1}", (int)PlayerProperty.GetPlayerProperty("SC", Wielder.Owner), opp != null ? (int)PlayerProperty.GetPlayerProperty("SC", opp.Owner) : 0) : string.Empty;
        }

        if (enable)
        {
            // ControlsImg interactables are hidden while the end menu is up.
            InteractObject.SetIObjsActive(typeof(ControlsImg), false);
            DisableNotification();

            // During a teleport the wand UI is also hidden once the panel is placed.
            if (SceneControl.Instance.LocalPlayer.Wielder.Teleport.IsTeleporting)
            {
                UpdatePosition();
                SceneControl.Instance.LocalPlayer.Wand.UI.HideUI();
            }
            else
            {
                UpdatePosition();
            }
        }
    }

    /// <summary>
    /// Places the end-menu parent at the point that Aim.GetForwardPoint returns for 1.2 and 1.5. It
    /// is rotated to face along the line from the camera rig and activated if hidden. Does nothing
    /// without a local player.
    /// </summary>
    public void UpdatePosition()
    {
        var lp = SceneControl.Instance.LocalPlayer;

        if (lp == null)
        {
            return;
        }

        Vector3 pos = lp.Aim.GetForwardPoint(1.2f, 1.5f);
        Quaternion rot = Quaternion.LookRotation((pos - lp.CameraRig.position).normalized);

        m_endMenuParent.position = pos;
        m_endMenuParent.rotation = rot;

        if (!m_endMenuParent.gameObject.activeSelf)
        {
            SetMenuActive(true, true, pos, rot);
        }
    }

    /// <summary>
    /// A negative pingAddon reports why no rematch is possible, zero resets the counter, and a
    /// positive value adds to it. Example: from 0, calls with 1 and then 1 show "Rematch (1/2)" and
    /// then "Rematch (2/2)", and a call with 0 shows "Rematch (0/2)". Single-player, or a missing
    /// button, ignores the call.
    /// </summary>
    public void UpdateRematchMessage(int pingAddon)
    {
        if (GameControl.IsSinglePlayer || m_rematchBtn == null)
        {
            return;
        }

        if (pingAddon < 0)
        {
            m_rematchBtn.SetTooltip(m_rematchInfoText[pingAddon == -1 ? 0 : 1], false, true);

            if (m_rematchTooltip != null)
            {
                m_rematchTooltip.Text = m_rematchInfoText[pingAddon == -1 ? 0 : 1];
            }
        }
        else
        {
            m_rematchRequests = pingAddon > 0 ? m_rematchRequests + pingAddon : 0;

            var message = string.Format("Rematch ({0}/2)", m_rematchRequests);

            m_rematchBtn.SetTooltip(message, false, true);

            if (m_rematchTooltip != null)
            {
                m_rematchTooltip.Text = message;
            }
        }
    }

    /// <summary>
    /// Requires m_score to be assigned; writes the text and shows the score panel.
    /// </summary>
    public void DisplayScore(string score)
    {
        m_score.Text = score;
        SetScoreActive(true);
    }

    /// <summary>
    /// Draw, Won and Lost come from match results, ConnectionClient and ConnectionServer from lost
    /// connections, and Close only hides the end menu.
    /// </summary>
    public enum EndStates { Draw, Won, Lost, ConnectionClient, ConnectionServer, Close }
}
