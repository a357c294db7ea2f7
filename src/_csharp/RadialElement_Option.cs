/*
 * Radial-menu option on the wand, one per RadialOptions value. Start sets the tooltips and
 * visibility for its option. A primary press performs the matching HUD, scene or game action and
 * then clears the HUD menu's info line. Music and mute options show one of two icon renderers
 * under the radial parent's "icon" child to reflect the current state. Menu and Loadout options
 * act by registering themselves as the wand UI's highlighted relic and closing the radial UI.
 */
using UnityEngine;

public class RadialElement_Option : RadialElement
{
    public enum RadialOptions
    {
        None, Back, Menu, Loadout, Resume, Forfeit, Quit, Options, ToggleMusic, Controls, MuteSelf, MuteOpponent, Rematch
    }

    [Header("Option")]
    public RadialOptions m_option;

    HUD m_hud;
    Renderer[] m_icons;
    /// <summary>
    /// Set on the first Rematch press so later presses send no further request. It is reset only in
    /// Start.
    /// </summary>
    bool m_rematchPending = false;

    HUD HUD
    {
        get
        {
            if (m_hud == null) m_hud = SceneControl.Instance.HUD;
            return m_hud;
        }
    }

    protected override void OnEnable()
    {
        // Does nothing when no SceneControl instance exists.
        if (SceneControl.Instance == null) return;

        // Loadout is hidden once the match has started.
        if (m_option == RadialOptions.Loadout && SceneControl.Instance.MatchStarted)
            SetElementActive(false);
    }

    public override void Start()
    {
        base.Start();

        // The normal tooltip is the enum name, and the alternate adds " (Locked)". Both calls do
        // nothing when the wand UI hides text.
        SetTooltip(m_option.ToString());
        SetTooltip(m_tooltip + " (Locked)", true);

        switch (m_option)
        {
            case RadialOptions.None:
                SetElementActive(false);
                break;
            case RadialOptions.Menu:
                SetInteractable(false);
                break;
            case RadialOptions.Back:
                break;
            case RadialOptions.Resume:
                break;
            case RadialOptions.Forfeit:
                if (GameControl.InBasement) SetTooltip("Leave Basement");
                break;
            case RadialOptions.Rematch:
                m_rematchPending = false;
                // The tooltip is stored as "Rematch (0/2)", but the display is cleared until the
                // element is highlighted.
                SetTooltip("Rematch (0/2)");
                WriteTooltip(string.Empty);
                break;
            case RadialOptions.Loadout:
                // challenge counts the wands, among the first three WandTypes, that are unlocked
                // and have a complete loadout. With three unlocked wands and two complete loadouts
                // it reaches 2, so the element stays visible. Fewer than 2, or a single unlocked
                // wand, hides it.
                int challenge = 2;
                if (GameControl.UnlockedWands.Count > 1)
                {
                    challenge = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        if (!GameControl.UnlockedWands.Contains((WandTypes)i)) continue;
                        if (!WandManager.LoadoutIsComplete(i)) continue;
                        challenge++;
                    }
                }

                if (GameControl.UnlockedWands.Count == 1 || challenge < 2)
                    SetElementActive(false);

                // Even when shown, Loadout starts non-interactable.
                SetInteractable(false);
                break;
            case RadialOptions.Quit:
                // Quit is offered only when the platform launch code is GUARDIANINTENT.
                if (GameControl.Platform.LaunchType != Platform.LaunchCode.GUARDIANINTENT)
                {
                    SetElementActive(false);
                    return;
                }
                break;
            case RadialOptions.Options:
                HUD.Menu.ToggleOptions(false);
                break;
            case RadialOptions.ToggleMusic:
                // Icon 0 stands for music on and icon 1 for off.
                m_icons = m_radialParent.RetrieveChild("icon").GetComponentsInChildren<Renderer>();
                ToggleMusic(GameControl.Instance.MusicEnabled);
                break;
            case RadialOptions.MuteSelf:
            case RadialOptions.MuteOpponent:
                m_icons = m_radialParent.RetrieveChild("icon").GetComponentsInChildren<Renderer>();
                
                if (GameControl.Platform.Type == PlatformTypes.Daydream || GameControl.Instance.VoIP == null)
                {
                    SetElementActive(false);
                    return;
                }

                // Start only mirrors the current mute state onto the icons and tooltip.
                ToggleVoIP(m_option == RadialOptions.MuteSelf ? GameControl.Instance.VoIP.IsMicMuted : GameControl.Instance.VoIP.IsOppMuted, m_option);
                break;
        }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (!m_interactable || inputBtn != InputButtons.Primary) return;
        
        base.Interact(inputBtn);
        // Clears the highlight and snaps the scale back before acting.
        SetHighlighted(false, false, true);
        
        switch (m_option)
        {
            case RadialOptions.None:
                break;
            case RadialOptions.Menu:
            case RadialOptions.Loadout:
                if (Wand != null)
                {
                    Wand.UI.HighlightedRelic = this;
                    Wand.UI.ToggleUI(false);
                }
                // Returns early, so the HUD info line is not cleared for these options.
                return;
            case RadialOptions.Rematch:
                if (m_rematchPending) break;
                m_rematchPending = true;
                SceneControl.Instance.RequestRematch();
                break;
            case RadialOptions.Back:
                // Back first dismisses an open notification, and leaves the options page only when
                // no notification is showing.
                if (HUD.m_notificationParent.gameObject.activeSelf)
                    HUD.DisableNotification(true);
                else
                    HUD.Menu.ToggleOptions(false);
                break;
            case RadialOptions.Options:
                HUD.Menu.ToggleOptions(true);
                break;
            case RadialOptions.Resume:
                // After game over, Resume leaves the menu open.
                if (!SceneControl.Instance.GameOver)
                    HUD.ToggleMenuActive(false);
                break;
            case RadialOptions.Forfeit:
            case RadialOptions.Quit:
                // Forfeit and Quit share one leave path. They close and reset the HUD, notify the
                // scene that the opponent left, and call LeaveGame with 0.1 and whether the option
                // was Quit.
                HUD.ToggleMenuActive(false);
                HUD.ResetHUD();
                SceneControl.Instance.OpponentLeft();
                GameControl.Instance.LeaveGame(0.1f, m_option == RadialOptions.Quit);
                break;
            case RadialOptions.ToggleMusic:
                ToggleMusic(!GameControl.Instance.MusicEnabled);
                break;
            case RadialOptions.Controls:
                SceneControl.Instance.HUD.Menu.ToggleMenu(false, null);
                ToggleControls();
                LookExit();
                break;
            case RadialOptions.MuteSelf:
            case RadialOptions.MuteOpponent:
                if (GameControl.Platform.Type == PlatformTypes.Daydream || GameControl.Instance.VoIP == null) break;

                ToggleVoIP(m_option == RadialOptions.MuteSelf ? !GameControl.Instance.VoIP.IsMicMuted : !GameControl.Instance.VoIP.IsOppMuted, m_option);
                break;
        }

        HUD.Menu.WriteInfo(string.Empty);
    }

    protected override void SetHighlighted(bool value, bool force, bool reset = false)
    {
        if (!force && m_highlighted == value) return;

        // The base class handles the sound, tooltip and scaling. reset is not passed on, so the
        // base animates the scale.
        base.SetHighlighted(value, force);

        switch (m_option)
        {
            case RadialOptions.Menu:
            case RadialOptions.Loadout:
                if (value)
                {
                    if (Wand != null)
                    {
                        Wand.UI.HighlightedRelic = this;
                    }
                }
                else if (Wand.UI.HighlightedRelic == this)
                {
                    // Clears the relic only if this element still holds it, so losing highlight
                    // here does not clear another element's claim.
                    Wand.UI.HighlightedRelic = null;
                    WriteTooltip(string.Empty);
                }
                break;
        }
    }

    void ToggleMusic(bool enable)
    {
        if (SoundManager.Instance != null) SoundManager.Instance.SetOptionalMusicEnabled(enable);

        GameControl.Instance.ToggleMusic(enable);
        SetTooltip(m_option.ToString().SplitCamelCase());

        // Shows icon 0 when music is enabled and icon 1 otherwise.
        for (int i = 0; i < m_icons.Length; i++)
            m_icons[i].gameObject.SetActive(i == (enable ? 0 : 1));
    }

    void ToggleVoIP(bool mute, RadialOptions option)
    {
        if (GameControl.Instance.VoIP == null) return;

        if (option == RadialOptions.MuteSelf)
            GameControl.Instance.VoIP.ToggleSelfMute(mute);
        else
            GameControl.Instance.VoIP.ToggleOpponentMute(mute);

        SetTooltip(m_option.ToString().SplitCamelCase());
        // Shows icon 0 when muted and icon 1 otherwise.
        for (int i = 0; i < m_icons.Length; i++)
            m_icons[i].gameObject.SetActive(i == (mute ? 0 : 1));
    }

    void ToggleControls()
    {
        SetIObjsActive(typeof(ControlsImg), true);
    }
}
