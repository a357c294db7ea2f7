/*
 * ButtonToggler variant kept only on one headset model. When its option is unavailable, it hides
 * the icon's parent and turns off its collider rather than deactivating itself, and OnEnable
 * repeats that check each time the object is enabled.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Button
{
    public class WandGripButtonToggler : ButtonToggler
    {
        [SerializeField]
        private Collider m_buttonCollider;

        private void OnEnable()
        {
            ToggleButtonEnabled(Utils.ButtonUtils.GetShouldOptionBeEnabled(m_option));
        }

        protected override void Start()
        {
            // A device model name without the searched text deactivates the object; a null model
            // makes the comparison false, so the button stays active.
            if (UnityEngine.VR.VRDevice.model?.IndexOf("Rift") == -1)
            {
                gameObject.SetActive(false);
                return;
            }

            ToggleButtonEnabled(Utils.ButtonUtils.GetShouldOptionBeEnabled(m_option));

            m_enabled = Utils.ButtonUtils.GetOptionValue(m_option);
            UpdateGraphics();
        }

        private void ToggleButtonEnabled(bool enable)
        {
            m_iconImg.transform.parent?.gameObject.SetActive(enable);
            if(m_buttonCollider != null)
            {
                m_buttonCollider.enabled = enable;
            }
        }

        /// <summary>
        /// The tooltip is hidden after every toggle instead of being left showing the refreshed
        /// text.
        /// </summary>
        protected override void ToggleOption(bool enable)
        {
            base.ToggleOption(enable);
            if(m_toolTip != null)
            {
                m_toolTip.gameObject.SetActive(false);
            }
        }
    }
}
