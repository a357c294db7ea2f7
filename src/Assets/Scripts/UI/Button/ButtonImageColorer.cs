/*
 * Tints the required Image with the highlight colour while it is looked at, and restores the
 * default colour on look exit.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Assets.Scripts.UI.Button
{
    [RequireComponent(typeof(Image))]
    public class ButtonImageColorer : WandsButtonHighlighter
    {
        private Image m_image;
        [SerializeField] private Color m_highlightColor = Colors.RadialHighlight;
        [SerializeField] private Color m_defaultColor = Colors.RadialDefault;

        public override void LookEnter()
        {
            ChangeColor(true);
        }
        
        public override void LookExit()
        {
            ChangeColor(false);
        }

        /// <summary>
        /// The Image is fetched on first use and cached; RequireComponent makes sure one exists.
        /// </summary>
        private void ChangeColor(bool highlight)
        {
            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }
            m_image.color = highlight ? m_highlightColor : m_defaultColor;
        }
    }
}
