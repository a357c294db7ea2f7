/*
 * Handles one button of the spectator pause menu. Hovering plays a sound and turns the image
 * white, and leaving restores m_highlightColor. A left click on Resume toggles the options menu,
 * on Quit toggles it and returns to the lobby, and on Options does nothing; the Options button's
 * label is reset to off on every scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpectatorBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public enum ButtonTypes
    {
        Resume,
        Options,
        Quit
    }
    public ButtonTypes m_btnType;

    public PlaySfx m_sfxPlayer;

    public Color m_highlightColor;

    private const string PP_TOGGLE = "Post Process: ";

    /// <summary>
    /// Tracks hover so repeated enter or exit events neither replay the sound nor reset the colour
    /// twice.
    /// </summary>
    private bool m_highlighted = false;

    private Image m_img;

    private Image Image
    {
        get
        {
            if (m_img == null)
            {
                m_img = GetComponent<Image>();
            }
            return m_img;
        }
    }

    private Text m_txt;

    private Text Text
    {
        get
        {
            if (m_txt == null)
            {
                m_txt = GetComponentInChildren<Text>();
            }
            return m_txt;
        }
    }

    private SpectatorMenuUI UI { get { return SpectatorMenuUI.Instance; } }

    private void OnEnable()
    {
        // The scene-load handler is attached only while enabled, so a disabled button keeps its
        // label.
        SceneManager.sceneLoaded += SceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if (m_btnType == ButtonTypes.Options)
        {
            SetText(false);
        }
    }

    public void SetText(bool enable)
    {
        // Without a child Text component the label is left alone.
        if (Text != null)
            Text.text = PP_TOGGLE + (enable ? "On" : "Off");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (m_highlighted)
        {
            return;
        }

        if (m_sfxPlayer != null)
        {
            m_sfxPlayer.PlaySfxNow(1);
        }

        m_highlighted = true;
        Image.color = Color.white;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!m_highlighted)
        {
            return;
        }

        m_highlighted = false;
        // Here m_highlightColor is the resting colour and white marks the hover.
        Image.color = m_highlightColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right and middle clicks are ignored and make no sound.
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        if (m_sfxPlayer != null)
        {
            m_sfxPlayer.PlaySfxNow();
        }

        switch (m_btnType)
        {
            case ButtonTypes.Resume:
                SpectatorMenuUI.Instance.ToggleOptionsMenu();
                break;
            case ButtonTypes.Quit:
                SpectatorMenuUI.Instance.ToggleOptionsMenu();
                SpectatorMenuUI.Instance.ReturnToLobby();
                break;
        }
    }
}
