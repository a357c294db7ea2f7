/*
 * Abstract base for items on a wand's radial menu. Highlighting writes the current tooltip and
 * starts a short scale animation of m_radialParent. Update then lerps the scale from its current
 * value to 1.25 or 1 over m_scaleTime seconds. Tooltip text has a normal and an alternate form,
 * chosen by m_elementEnabled. SetInteractable forces the element off while a level is loading and
 * switches its collider and highlight effect to match.
 */
using UnityEngine;

public abstract class RadialElement : InteractObject
{
    protected const float ICON_SCALE_VALUE = 5.5f;

    [Header("Radial")]
    public Transform m_radialParent;
    [SerializeField]
    TypogenicText m_tooltipComp;
    [SerializeField]
    protected Transform m_iconTf;

    WandController m_wand;
    protected string m_tooltip;
    protected string m_altTooltip;
    Vector3 m_maxScale;
    Vector3 m_startScale;
    Vector3 m_endScale;
    bool m_scale;
    float m_time;
    bool m_elementEnabled = true;
    float m_scaleTime = 0.1f;

    protected WandController Wand
    {
        get
        {
            if (m_wand == null) m_wand = GetComponentInParent<WandController>();
            return m_wand;
        }
    }

    /// <summary>
    /// Counts as enabled only while the radial parent is active in the hierarchy.
    /// </summary>
    public bool IsEnabled { get { return m_radialParent != null && m_radialParent.gameObject.activeInHierarchy; } }
    public Transform IconTf { get { return m_iconTf; } }
    protected string Tooltip { get { return m_elementEnabled ? m_tooltip : m_altTooltip; } }

    public override void Start()
    {
        base.Start();
        m_maxScale = Vector3.one * 1.25f;

        // Without a radial parent, the element is made non-interactable.
        if (m_radialParent == null)
            SetElementActive(false);
    }

    void Update()
    {
        if (!m_scale) return;

        // m_time advances as a fraction of m_scaleTime. At 60 fps with 0.1 s, that is about 0.167
        // per frame. Vector3.Lerp clamps t to 0..1, and the scale is snapped to m_endScale once
        // m_time reaches 1.
        m_time += Time.deltaTime / m_scaleTime;
        m_radialParent.localScale = Vector3.Lerp(m_startScale, m_endScale, m_time);
        if (Mathf.Approximately(m_time, 1))
        {
            m_scale = false;
            m_time = 0;
            m_radialParent.localScale = m_endScale;
        }
    }

    public virtual void SetElementActive(bool active)
    {
        SetInteractable(active);
        if (m_radialParent != null)
            m_radialParent.gameObject.SetActive(active);
    }

    protected void ScaleElement(bool enable)
    {
        if (m_radialParent == null) return;

        // Starting from the current scale lets a reversed highlight blend in smoothly, even
        // mid-animation.
        m_scale = false;
        m_time = 0;
        m_startScale = m_radialParent.localScale;
        m_endScale = enable ? m_maxScale : Vector3.one;
        m_scale = true;
    }

    public void SetTooltip(string s, bool alt = false, bool writeTooltip = false)
    {
        // When the wand's UI hides text, neither tooltip is stored.
        if (Wand != null && !Wand.UI.m_showText) return;

        if (alt)
            m_altTooltip = s;
        else
            m_tooltip = s;

        if (writeTooltip) WriteTooltip(Tooltip);
    }

    protected void WriteTooltip(string s)
    {
        // Skips the write when the text already matches.
        if (m_tooltipComp == null || m_tooltipComp.Text == s) return;
        m_tooltipComp.Text = s;
    }

    protected override void Interact(InputButtons inputBtn)
    {
    }

    protected override void SetHighlighted(bool value, bool force, bool reset = false)
    {
        if (!force && m_highlighted == value) return;

        if (value)
        {
            SoundManager.Instance.PlaySoundAtPoint("ui_choose", 0.5f, transform.position);
            WriteTooltip(Tooltip);
        }
        else
            WriteTooltip(string.Empty);
        
        m_highlighted = value;
        // reset snaps the scale straight back to 1 instead of animating it.
        if (reset)
            m_radialParent.localScale = Vector3.one;
        else
            ScaleElement(value);
    }

    public override void SetInteractable(bool active)
    {
        if (LevelLoader.Instance.IsLoadingLevel)
            active = false;

        m_interactable = active;

        if (Col != null)
            Col.enabled = active;

        // Turning interaction off also runs the look-exit path, so the element cannot stay
        // highlighted.
        if (!active)
            OnLookExit();

        if (m_highlightEffect != null)
            m_highlightEffect.SetActive(active);
    }
}
