/*
 * A button that toggles the blackboard on Confirm and swaps its label between two captions
 * depending on tutorial state.
 */
using UnityEngine;

public class BtnBlackboard : InteractBtn
{
    private string[] m_textTooltips;
    protected override void Interact(InputButtons inputBtn)
    {
        base.Interact(inputBtn);
        if (inputBtn == InputButtons.Confirm)
        {
            MonoSingleton<UI_Blackboard>.Instance.ToggleBlackboard();
        }
    }

    public void ToggleText(bool tutorialEnabled)
    {
        if (m_text == null) { return; }
        // The captions are built on first use; index 1 shows when the tutorial is enabled, index 0
        // otherwise.
        if (m_textTooltips == null || m_textTooltips.Length == 0) { ChangeBtnText(); }
        m_text.Text = tutorialEnabled ? m_textTooltips[1] : m_textTooltips[0];
    }

    private void ChangeBtnText()
    {
        m_textTooltips = new string[]
        {
            "How to play",
            "Leaderboards"
        };
    }
}
