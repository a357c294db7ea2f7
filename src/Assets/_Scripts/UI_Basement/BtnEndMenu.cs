/*
 * An end-of-match menu button that acts on Confirm according to its configured option; only the
 * Quit option does anything here.
 */
using UnityEngine;

public class BtnEndMenu : InteractBtn
{
    [Header("End btn")]
    public HUDMenuOptions m_btnOption;
    private HUD m_hud;

    protected override void OnEnable()
    {
        base.OnEnable();
        // A button still marked highlighted when re-enabled gets LookExit, so it does not come
        // back lit.
        if (m_highlighted)
        {
            LookExit();
        }
    }

    public override void Start()
    {
        base.Start();
        m_hud = GetComponentInParent<HUD>();
        if (m_btnOption == HUDMenuOptions.Restart && GameControl.IsSinglePlayer) { m_text.Text = "Restart"; }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        // Only Confirm presses on Normal buttons go on, so base.Interact is skipped for everything
        // else.
        if (inputBtn != InputButtons.Confirm || m_btnType != BasicBtnTypes.Normal) { return; }
        base.Interact(inputBtn);

        switch (m_btnOption)
        {
            case HUDMenuOptions.Restart:
                // Deprecated for now.
                break;
            case HUDMenuOptions.Quit:
                // Quit acts only when the launch type is not Standard: it resets the HUD, reports
                // the opponent as gone and leaves after 0.1 s, passing true unless this object's
                // name contains Quit.
                if (GameControl.Platform.LaunchType != LaunchTypes.Standard)
                {
                    m_hud.ResetHUD();
                    SceneControl.Instance.OpponentLeft();
                    GameControl.Instance.LeaveGame(0.1f, !gameObject.name.Contains("Quit"));
                }
                break;
            default:
                break;
        }
    }
}
