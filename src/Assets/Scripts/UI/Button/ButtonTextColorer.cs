/*
 * Gaze highlighter that switches a text's color to a highlight color while it is looked at and
 * back to a default color afterwards.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.UI.Button
{
    public class ButtonTextColorer : WandsButtonHighlighter
    {
        private TMP_Text m_text;
        [SerializeField]
        private Color m_highlightColor = Color.white;
        [SerializeField]
        public Color m_defaultColor = Colors.GetColor(35f, 35f, 35f, 255f);

        public override void LookEnter()
        {
            ChangeTextColor(true);
        }

        public override void LookExit()
        {
            ChangeTextColor(false);
        }

        /// <summary>
        /// Finds the TMP_Text on this same GameObject on the first call and caches it, so the text
        /// component must sit on this object.
        /// </summary>
        public void ChangeTextColor(bool highlight)
        {
            if (m_text == null)
            {
                m_text = GetComponent<TMP_Text>();
            }

            m_text.color = highlight ? m_highlightColor : m_defaultColor;
        }
    }
}
