// Stand-in for UnityEngine.UI: graphics and selectables as plain property bags (nothing is drawn).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultMaterial;
        private Material m_material;

        public virtual Color color { get; set; } = Color.white;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_defaultMaterial == null)
                {
                    s_defaultMaterial = new Material { name = "Default UI Material" };
                }
                return s_defaultMaterial;
            }
        }

        /// <summary>The material set on this graphic, else the shared default one (never null, as in Unity).</summary>
        public virtual Material material
        {
            get { return m_material != null ? m_material : defaultGraphicMaterial; }
            set { m_material = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float m_fillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Kept within 0..1, as Unity does.</summary>
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// Empty in this stub, whereas Unity resizes the RectTransform to the sprite's native pixel
        /// size.
        /// </summary>
        public void SetNativeSize()
        {
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>The target graphic as an Image; unset, the Image on this object.</summary>
        public Image image
        {
            get { return m_image != null ? m_image : GetComponent<Image>(); }
            set { m_image = value; }
        }

        private Image m_image;
    }

    public class Button : Selectable
    {
    }

    public class Dropdown : Selectable
    {
    }

    public class InputField : Selectable
    {
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>
        /// Empty in this stub, whereas Unity brings the layout and geometry of every canvas up to
        /// date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
