/*
 * A menu button that reacts to being looked at: it recolors its text, shows a tooltip and plays
 * click sounds on interaction. Start puts the object on the "InteractObj" layer and builds a
 * three-entry color table. LookEnter and LookExit swap between the first two entries and toggle
 * the tooltip. SetActive switches between the normal and inactive entries and blocks the look
 * handlers while disabled. Tooltip text comes from either a plain label or a localized-term
 * component, and the plain label wins when both are assigned.
 */
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.WandsInput;
using Assets.Scripts.InteractObjects;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI {
    public class InteractBtn : InteractObject {
        [Header("Button")]
        [SerializeField]
        protected TextMeshProUGUI m_text;
        [SerializeField]
        protected TextMeshProUGUI m_toolTip;
        [SerializeField]
        protected I2.Loc.Localize m_toolTipLocalize;

        /// <summary>
        /// Indexed 0 normal, 1 highlighted, 2 inactive. It stays null until Start runs, so
        /// SetActive, LookEnter and LookExit called earlier do nothing, and an override of
        /// SetTextColors must supply at least three colors.
        /// </summary>
        protected Color[] m_textColors;
        /// <summary>
        /// While false, LookEnter and LookExit return early, so a disabled button keeps its
        /// inactive color.
        /// </summary>
        protected bool m_enabled = true;

        public override void Start() {
            gameObject.layer = LayerMask.NameToLayer("InteractObj");
            SetTextColors();
            ToggleTooltip(false);
        }

        protected virtual void SetTextColors() {
            m_textColors = new Color[] { Colors.TextGold, Colors.TextHighlight, Colors.TextInactive };
        }

        protected override void Interact() {
            SoundManager.Instance.PlayLocalSoundAtPoint("menu_click01", 1, transform.position, 1);
        }

        protected override void Interact(InputButtons inputBtn) {
            SoundManager.Instance.PlayLocalSoundAtPoint("menu_click01", 1, transform.position, 1);
        }
        protected override void LookEnter() {
            // The _isHighlighted check stops the hover sound from replaying on repeated enter
            // events.
            if (!m_enabled || m_textColors == null || m_textColors.Length < 3 || _isHighlighted) {
                return;
            }
            _isHighlighted = true;
            SoundManager.Instance.PlayLocalSoundAtPoint("menu_click02", 1, transform.position, 1);
            SetColor(m_textColors[1]);
            ToggleTooltip(true);
        }
        protected override void LookExit() {
            // Unlike LookEnter this does not test _isHighlighted, so it restores the normal color
            // and hides the tooltip even without a prior enter.
            if (!m_enabled || m_textColors == null || m_textColors.Length < 3) {
                return;
            }
            _isHighlighted = false;
            SetColor(m_textColors[0]);
            ToggleTooltip(false);
        }

        public virtual void SetActive(bool enable) {
            if (m_textColors == null || m_textColors.Length < 3) {
                return;
            }
            m_enabled = enable;
            // Re-enabling always sets the normal color, never the highlight, even if the button is
            // still being looked at.
            SetColor(m_textColors[enable ? 0 : 2]);
        }

        /// <summary>
        /// Only one object is toggled: when the plain label is assigned, the localized tooltip is
        /// never touched.
        /// </summary>
        protected virtual void ToggleTooltip(bool active) {
            if (m_toolTip != null) {
                m_toolTip.gameObject.SetActive(active);
            } else if (m_toolTipLocalize != null) {
                m_toolTipLocalize.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Works only with the plain label; passing false for enableTooltip leaves visibility as it
        /// was rather than hiding it.
        /// </summary>
        public void SetTooltip(string newTooltip, bool enableTooltip = false) {
            if (m_toolTip == null) {
                return;
            }
            m_toolTip.text = newTooltip;
            if (enableTooltip) {
                ToggleTooltip(true);
            }
        }

        /// <summary>
        /// Works only with the localize component; with the default false, the tooltip's visibility
        /// is not changed.
        /// </summary>
        public void SetTooltipTerm(string newTerm, bool enableTooltip = false) {
            if (m_toolTipLocalize == null) {
                return;
            }

            m_toolTipLocalize.SetTerm(newTerm);
            if (enableTooltip) {
                ToggleTooltip(true);
            }
        }

        public void SetText(string newText) {
            if (m_text == null) {
                return;
            }
            m_text.text = newText;
        }

        /// <summary>
        /// Falls back to white when no label is assigned.
        /// </summary>
        public Color GetColor() {
            if (m_text == null) {
                return Color.white;
            }
            return m_text.color;
        }

        public virtual void SetColor(Color newColor) {
            if (m_text == null) {
                return;
            }
            m_text.color = newColor;
        }
    }
}
