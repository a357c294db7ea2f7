/*
 * In-game options buttons built on InteractBtn, each set to one of four kinds: music, controls
 * help, wand loadout or voice chat. Start and OnEnable bring each button's state and tooltip text
 * in line with the current settings. A primary press flips the setting or opens the related
 * screen. For voice buttons, the Normal button type controls the local microphone mute and any
 * other type controls the opponent mute.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BtnOptions : InteractBtn
{
    public enum BtnOptionsTypes
    {
        Sfx, Controls, Loadout, Voip
    }

    [Header("Options")]
    public BtnOptionsTypes m_btnOptionsType;
    public AudioMixerGroup m_musicOptional;

    SoundManager SoundMan
    {
        get { return SoundManager.Instance; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // A Loadout button is usable only during warmup when more than one wand is unlocked. This
        // check is repeated on every enable so the button reflects the warmup state at that
        // moment.
        if (m_btnOptionsType == BtnOptionsTypes.Loadout)
            SetActive(CountdownHandler.Instance.IsWarmupActive && GameControl.UnlockedWands.Count > 1);
    }

    public override void Start()
    {
        base.Start();
        switch (m_btnOptionsType)
        {
            case BtnOptionsTypes.Sfx:
                ToggleMusic(GameControl.Instance.MusicEnabled);
                break;
            case BtnOptionsTypes.Controls:
                // The controls button is hidden entirely when the platform type is Daydream.
                if (GameControl.Platform.Type == PlatformTypes.Daydream)
                    gameObject.SetActive(false);
                break;
            case BtnOptionsTypes.Loadout:
                SetActive(CountdownHandler.Instance.IsWarmupActive && GameControl.UnlockedWands.Count > 1);
                break;
            case BtnOptionsTypes.Voip:
                if (GameControl.Platform.Type == PlatformTypes.Daydream)
                {
                    gameObject.SetActive(false);
                    break;
                }

                // Without a VoIP instance, the button keeps its default tooltip and state.
                if (GameControl.Instance.VoIP == null) break;

                // Passes the current mute state, so the tooltip starts as "On" when that channel
                // is already muted.
                if (m_btnType == BasicBtnTypes.Normal)
                    ToggleVoIP(GameControl.Instance.VoIP.IsMicMuted, true);
                else
                    ToggleVoIP(GameControl.Instance.VoIP.IsOppMuted, false);
                break;
        }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (inputBtn != InputButtons.Primary || !m_enabled) return;

        base.Interact(inputBtn);

        switch (m_btnOptionsType)
        {
            case BtnOptionsTypes.Sfx:
                ToggleMusic(!GameControl.Instance.MusicEnabled);
                break;
            case BtnOptionsTypes.Controls:
                // Closes the HUD menu before showing the controls images. LookExit then restores
                // the normal text colour and hides the tooltip.
                SceneControl.Instance.HUD.Menu.ToggleMenu(false, null);
                ToggleControls();
                LookExit();
                break;
            case BtnOptionsTypes.Loadout:
                ToggleLoadout();
                SceneControl.Instance.HUD.Menu.ToggleMenu(false, null);
                break;
            case BtnOptionsTypes.Voip:
                // With no VoIP instance the press still plays the click sound but changes nothing.
                if (GameControl.Instance.VoIP == null) return;

                if (m_btnType == BasicBtnTypes.Normal)
                    ToggleVoIP(!GameControl.Instance.VoIP.IsMicMuted, true);
                else
                    ToggleVoIP(!GameControl.Instance.VoIP.IsOppMuted, false);
                break;
        }
    }

    /// <summary>
    /// Unlike the base class, the tooltip stays visible and is only recoloured: colour 1 while
    /// looked at, colour 0 otherwise.
    /// </summary>
    protected override void ToggleTooltip(bool active)
    {
        if (m_toolTip == null) return;

        m_toolTip.GetComponent<Renderer>().material.SetColor(COLOR_PROPERTY, m_textColors[active ? 1 : 0]);
    }

    void ToggleMusic(bool enable)
    {
        // The sound manager is updated only if it exists, but GameControl always records the
        // choice and the tooltip reads "On" or "Off".
        if (SoundManager.Instance != null) SoundManager.Instance.SetOptionalMusicEnabled(enable);

        GameControl.Instance.ToggleMusic(enable);
        m_toolTip.Text = enable ? "On" : "Off";
    }

    void ToggleLoadout()
    {
        // Opens wand selection placed at this button's position and rotation.
        MonoSingleton<LoadoutHandler>.Instance.SetWandSelectionActive(true, transform.position, transform.rotation);
    }

    void ToggleVoIP(bool mute, bool self)
    {
        if (GameControl.Instance.VoIP == null)
            return;

        if (self)
            GameControl.Instance.VoIP.ToggleSelfMute(mute);
        else
            GameControl.Instance.VoIP.ToggleOpponentMute(mute);

        // Here "On" means the channel is muted.
        m_toolTip.Text = mute ? "On" : "Off";
    }

    void ToggleControls()
    {
        SetIObjsActive(typeof(ControlsImg), true);
    }
}
