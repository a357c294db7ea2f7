/*
 * Icon-and-tooltip button bound to one Option. Start hides the whole object if ButtonUtils says
 * the option should not be offered, then reads the option's current value and refreshes the
 * graphics. ToggleOption flips the value, refreshes the icon and the tooltip from
 * ButtonUtils.GetTooltip, and stores the new value back through ButtonUtils.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Hashtable;

namespace Assets.Scripts.UI.Button
{
    public class ButtonToggler : MonoBehaviour
    {
        [SerializeField]
        protected Option m_option;
        [SerializeField]
        protected TextMeshPro m_toolTip;
        [SerializeField]
        protected Image m_iconImg;
        [SerializeField]
        protected Sprite[] m_icons;

        protected virtual void Start()
        {
            gameObject.SetActive(ButtonUtils.GetShouldOptionBeEnabled(m_option));

            m_enabled = ButtonUtils.GetOptionValue(m_option);
            UpdateGraphics();
        }

        protected bool m_enabled;
        public void ToggleOption()
        {
            ToggleOption(!m_enabled);
        }

        protected virtual void ToggleOption(bool enable)
        {
            m_enabled = enable;
            UpdateGraphics();
            ButtonUtils.SetOptionValue(m_option, m_enabled);
        }

        protected void UpdateGraphics()
        {
            UpdateIcon();
            UpdateTooltip();
        }

        private void UpdateIcon()
        {
            if (m_iconImg == null || m_icons.IsNullOrEmpty())
                return;

            // Index 0 is the enabled sprite and index 1 the disabled one, so a non-empty array
            // needs at least two entries.
            m_iconImg.sprite = m_icons[m_enabled ? 0 : 1];
        }

        private void UpdateTooltip()
        {
            if (m_toolTip == null)
                return;

            m_toolTip.text = ButtonUtils.GetTooltip(m_option, m_enabled);
        }
    }
}
