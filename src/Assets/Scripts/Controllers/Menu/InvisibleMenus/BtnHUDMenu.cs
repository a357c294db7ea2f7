/*
 * Button in the HUD's options menu that reacts to the L input only. It uses the parent HUD found
 * in Start to resume play or leave the game, depending on m_btnOption. Options and Back do nothing
 * here beyond the base interaction.
 */
using UnityEngine;

public class BtnHUDMenu : InteractBtn
{
    [Header("Menu btn")]

    public HUDMenuOptions m_btnOption;

    private HUD m_hud;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Clears a highlight left over from before the button was disabled.
        if (m_highlighted)
        {
            LookExit();
        }
    }

    public override void Start()
    {
        base.Start();

        m_hud = GetComponentInParent<HUD>();

        if (m_btnOption == HUDMenuOptions.Back && GameControl.Platform.Type == PlatformTypes.Daydream)
        {
            transform.localPosition = new Vector3(0f, -.6f, 0f);
        }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (inputBtn != InputButtons.L || m_hud == null)
        {
            return;
        }

        base.Interact(inputBtn);

        // Menu info text is cleared before any option runs.
        m_hud.Menu.WriteInfo(string.Empty);

        switch (m_btnOption)
        {
            case HUDMenuOptions.Resume:
                if (!SceneControl.Instance.GameOver)
                {
                    m_hud.ToggleMenuActive(false);
                }
                break;
            case HUDMenuOptions.Options:
            case HUDMenuOptions.Back:
                break;
            case HUDMenuOptions.Quit:

                // Outside an Oculus launch, Quit closes and resets the HUD, reports the opponent
                // as gone and leaves after 0.1 s. The second argument is true unless this object's
                // name contains "Quit". On an Oculus launch it only writes a prompt.
                if (GameControl.Platform.LaunchType != GameControl.LaunchTypes.Oculus)
                {
                    m_hud.ToggleMenuActive(false);
                    m_hud.ResetHUD();
                    SceneControl.Instance.OpponentLeft();
                    GameControl.Instance.LeaveGame(.1f, !name.Contains("Quit"));
                }
                else
                {
                    m_hud.Menu.WriteInfo("Quit to:");
                }

                break;
        }
    }
}
