/*
 * A mirror button that shows a sign-in or user-info error message and starts out non-interactable.
 * Enabling it writes the Google text on Daydream and the other text elsewhere, then turns its
 * collider on a second later through Invoke. Confirming a Normal button restores the mirror UI and
 * disables the button again.
 */
using UnityEngine;

public class BtnMirrorError : InteractBtn
{
    private const string ERROR_MSG_GOOGLE = "You are not signed in to\nGoogle Game Services!\n\n" +
                                            "Please make sure that\n'auto-sign in' is enabled in the\nPlay Games application.\n\n" +
                                            "Some progression and gameplay features will be disabled.";
    private const string ERROR_MSG_OCULUS = "Couldn't retrieve user info!\n\n" +
                                            "Please restart the application,\n\nif the problem occurs again please contact support.\n\n" +
                                            "Some progression and gameplay features will be disabled.";


    protected override void OnDisable()
    {
        base.OnDisable();
        // Cancels a pending SetColliderActive, so the collider is not turned back on after the
        // button is disabled.
        CancelInvoke();

    }

    public override void Start()
    {
        base.Start();
        SetInteractable(false);
    }

    public override void SetInteractable(bool active)
    {
        // While a level is loading, the button is forced inactive whatever was requested.
        if (LevelLoader.Instance.IsLoadingLevel) { active = false; }
        m_interactable = active;

        // Active state is false: prevent player input, but keep collider off for a little so we don't 
        // get spammed or invalid inputs.
        if (!active)
        {
            OnLookExit();
            // Disabling turns the collider off at once, whereas enabling waits for
            // SetColliderActive.
            if (Col != null) { Col.enabled = active; }
        }
        else
        {
            // show messag edepending on platform
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(-1f, GameControl.Platform.Type == PlatformTypes.Daydream ? ERROR_MSG_GOOGLE : ERROR_MSG_OCULUS);
            // only active after one second, to prevent accidental inputs.
            Invoke("SetColliderActive", 1.0f);
        }

        // These elements are slightly redundant, but are there for safety reasons
        if (m_highlightEffect != null) { m_highlightEffect.SetActive(active); }
        if (m_text != null) { m_text.gameObject.SetActive(active); }
    }

    private void SetColliderActive()
    {
        if (Col != null) { Col.enabled = true; }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        base.Interact(inputBtn);

        // base.Interact runs before the interactable check, so it fires even when this button
        // ignores the press.
        if (!IsInteractable) { return; }
        switch (m_btnType)
        {
            case BasicBtnTypes.Normal:
                MonoSingleton<UI_Mirus>.Instance.SetMirrorUIActive(true);
                SetInteractable(false);
                break;
            case BasicBtnTypes.Back:
                break;
            case BasicBtnTypes.Join:
                break;
            case BasicBtnTypes.MoreLeft:
                break;
            case BasicBtnTypes.MoreRight:
                break;
            case BasicBtnTypes.Options:
                break;
            default:
                break;
        }
    }
}
