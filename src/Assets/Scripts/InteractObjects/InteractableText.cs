/*
 * Interactable text that turns Colors.TextHighlight while looked at and returns to its previous
 * colour afterwards.
 */
using Assets.Scripts.UI;
using UnityEngine;
using TMPro;

namespace Assets.Scripts.InteractObjects
{
    public class InteractableText : Interactable
    {
        [SerializeField]
        protected TMP_Text m_textComponent;


        private Color m_defaultColor;

        public override void LookEnter()
        {
            if (LookLocked)
            {
                return;
            }

            // The colour is captured at each look enter, and LookExit restores it, so a SetColor
            // call made while the text is looked at is overwritten on exit.
            m_defaultColor = m_textComponent.color;
            m_textComponent.color = Colors.TextHighlight;

            base.LookEnter();
        }

        public override void LookExit()
        {
            if (LookLocked)
            {
                return;
            }

            m_textComponent.color = m_defaultColor;

            base.LookExit();
        }

        public void SetColor(Color color)
        {
            m_textComponent.color = color;
        }

        public Color GetColor()
        {
            return m_textComponent.color;
        }
    }
}
