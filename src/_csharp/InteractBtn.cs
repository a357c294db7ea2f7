/*
 * Base for text buttons that are looked at and pressed in the world. Start puts the object on the
 * InteractObj layer, finds its text, sets the material's render queue, and hides the tooltip.
 * Looking at a button tints its text from m_textColors: index 0 normal, 1 highlighted, 2 disabled.
 * If fewer than three colours are set, highlighting and SetActive do nothing. Subclasses call
 * base.Interact for the click sound and check m_enabled themselves.
 */
using UnityEngine;

public class InteractBtn : InteractObject
{
    public enum BasicBtnTypes
    {
        Normal, Back, Join, MoreLeft, MoreRight, Options
    }

    public const string COLOR_PROPERTY = "_GlobalMultiplierColor";

    [Header("Button")]
    public BasicBtnTypes m_btnType;
    public TypogenicText m_text;
    public TypogenicText m_toolTip;
    public Color[] m_textColors;
    Renderer m_textRenderer;
    /// <summary>
    /// Cleared by SetActive(false). LookEnter and LookExit skip while it is false, and subclasses
    /// check it in Interact.
    /// </summary>
    protected bool m_enabled = true;

    public Renderer TextRenderer
    {
        get
        {
            // Looked up once from m_text and then cached.
            if (m_textRenderer == null) m_textRenderer = m_text.GetComponent<Renderer>();
            return m_textRenderer;
        }
    }
    
    public override void Start()
    {
        gameObject.layer = LayerMask.NameToLayer("InteractObj");
        // With no assigned or attached TypogenicText, the whole object is deactivated and the rest
        // of setup is skipped.
        if (m_text == null)
        {
            m_text = GetComponent<TypogenicText>();
            if (m_text == null)
            {
                gameObject.SetActive(false);
                return;
            }
        }
        // Setting sharedMaterial changes the render queue for every renderer that uses that
        // material.
        TextRenderer.sharedMaterial.renderQueue = 4000;

        ToggleTooltip(false);
    }

    protected override void Interact(InputButtons inputBtn)
    {
        SoundManager.Instance.PlayLocalSoundAtPoint("menu_click01", 1, transform.position, 1);
    }

	protected override void LookEnter()
    {
        // The m_highlighted guard stops the hover sound from replaying on repeated LookEnter
        // calls.
        if (!m_enabled || m_textColors == null || m_textColors.Length < 3 || m_highlighted) return;

        m_highlighted = true;

        if (TextRenderer != null)
        {
            SoundManager.Instance.PlayLocalSoundAtPoint("menu_click02", 1, transform.position, 1);
            TextRenderer.material.SetColor(COLOR_PROPERTY, m_textColors[1]);
        }
        ToggleTooltip(true);
	}
	
	protected override void LookExit()
    {
        if (!m_enabled || m_textColors == null || m_textColors.Length < 3) return;

        m_highlighted = false;

        if (TextRenderer != null)
            TextRenderer.material.SetColor(COLOR_PROPERTY, m_textColors[0]);

        ToggleTooltip(false);
	}

    public virtual void SetActive(bool enable)
    {
        // Without three colours the call returns before storing the flag, so m_enabled keeps its
        // previous value.
        if (m_textColors == null || m_textColors.Length < 3) return;

        m_enabled = enable;
        if (TextRenderer != null)
            TextRenderer.material.SetColor(COLOR_PROPERTY, m_textColors[enable ? 0 : 2]);
    }

    protected virtual void ToggleTooltip(bool active)
    {
        if (m_toolTip == null) return;

        m_toolTip.gameObject.SetActive(active);
    }
}
