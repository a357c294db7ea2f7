/*
 * Lets a spectator HUD button pick a camera mode and shows whether that mode is current. Update
 * tints the image with m_highlightColor while the mode is active, with first person also needing
 * the matching player index, and otherwise restores the colour captured in Start. Hover feedback
 * is skipped while the mode is active, and a left click maps free fly, first person and split
 * screen to SetCameraMode 0, 1 and 2.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SpectatorHUDBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public CameraModes m_btnControlType;
    public int m_playerIndex;

    public PlaySfx m_sfxPlayer;

    public Color m_highlightColor;
    private Color m_startColor;

    private bool m_highlighted = false;

    private RawImage m_img;

    private RawImage Image
    {
        get
        {
            if (m_img == null)
            {
                m_img = GetComponent<RawImage>();
            }
            return m_img;
        }
    }

    private SpectatorMenuUI UI { get { return SpectatorMenuUI.Instance; } }

    private bool ModeActive
    {
        get
        {
            // With no spectator, no button counts as active.
            if (UI.Spectator == null)
            {
                return false;
            }

            switch (m_btnControlType)
            {
                case CameraModes.FreeFly:
                case CameraModes.SplitScreen:
                    return UI.Spectator.m_cameraMode == m_btnControlType;
                case CameraModes.FirstPerson:
                    return UI.Spectator.m_cameraMode == m_btnControlType && UI.Spectator.FPSIndex == m_playerIndex;
            }

            // Any other camera mode is never treated as active.
            return false;
        }
    }

    private void Start()
    {
        m_startColor = Image.color;
    }

    private void Update()
    {
        if (ModeActive)
        {
            // Colour is written only on a change, not every frame.
            if (Image.color != m_highlightColor)
            {
                SetColor(true);
            }
        }
        else if (Image.color != m_startColor)
        {
            SetColor(false);
        }
    }

    private void SetColor(bool selected)
    {
        Image.color = selected ? m_highlightColor : m_startColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (m_highlighted || ModeActive)
        {
            return;
        }

        if (m_sfxPlayer != null)
        {
            m_sfxPlayer.PlaySfxNow(1);
        }

        m_highlighted = true;
        SetColor(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // While active the exit is ignored, so the selection tint stays.
        if (!m_highlighted || ModeActive)
        {
            return;
        }

        m_highlighted = false;
        SetColor(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        if (m_sfxPlayer != null)
        {
            m_sfxPlayer.PlaySfxNow();
        }

        // Tints straight away, before Update sees the new mode.
        SetColor(true);

        switch (m_btnControlType)
        {
            case CameraModes.FreeFly:
                UI.SetCameraMode(0);
                break;
            case CameraModes.FirstPerson:
                // The player index is set before switching mode; ModeActive also requires FPSIndex
                // to match m_playerIndex.
                UI.SetPlayerIndex(m_playerIndex);
                UI.SetCameraMode(1);
                break;
            case CameraModes.SplitScreen:
                UI.SetCameraMode(2);
                break;
        }
    }
}
