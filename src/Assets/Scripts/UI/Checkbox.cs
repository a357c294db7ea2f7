/*
 * Toggleable gaze button whose RawImage shows its authored texture when unchecked, a hover texture
 * while looked at, and a checked texture once ticked; Checked holds the state.
 */
using Assets.Scripts.InteractObjects;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(RawImage))]
    public class Checkbox : InteractableButton
    {
        [SerializeField]
        private Texture m_checkedTexture;
        [SerializeField]
        private Texture m_hoverTexture;
        private Texture m_uncheckedTexture;
        private RawImage m_rawImage;
        public bool Checked { get; private set; }

        private void Start()
        {
            m_rawImage = GetComponent<RawImage>();
            // The texture set on the RawImage at start is kept as the unchecked look that LookExit
            // restores.
            m_uncheckedTexture = m_rawImage.texture;
        }

        public override void LookEnter()
        {
            if(!Checked)
            {
                m_rawImage.texture = m_hoverTexture;
            }

            base.LookEnter();
        }

        public override void LookExit()
        {
            if(!Checked)
            {
                m_rawImage.texture = m_uncheckedTexture;
            }

            base.LookExit();
        }

        public override void Interact()
        {
            Checked = !Checked;
            // After unchecking, the hover texture is shown because the gaze is still on the box;
            // Checked is flipped before base.Interact runs.
            m_rawImage.texture = Checked ? m_checkedTexture : m_hoverTexture;
            base.Interact();
        }
    }
}
