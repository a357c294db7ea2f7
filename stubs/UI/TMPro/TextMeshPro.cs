// Stand-in for TextMesh Pro: text components holding their text and colour (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = string.Empty;
        private Material m_fontMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        /// <summary>This text's own font material (made on first use).</summary>
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null)
                {
                    // Here this is a new blank material, whereas TextMesh Pro makes its instance
                    // from the text's shared font material.
                    m_fontMaterial = new Material { name = "TMP Font Material" };
                }
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
