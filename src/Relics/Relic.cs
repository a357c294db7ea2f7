using UnityEngine;

public class Relic : MonoBehaviour
{
#region CONST_FIELDS & ENUMS

    public enum RelicTypes
    {
        Life     = 0,
        Death    = 1,
        Chaos    = 2,
        Order    = 3,
        Teleport = 4,
    }

    public enum RelicStates
    {
        Active      = 0,
        InActive    = 1,
        Highlighted = 2,
        Invisible   = 3,
    }

    public const string COLOR_TINT_PROPERTY = "_TintColor";

    public const float COLOR_INACTIVE   = 0.15f;
    public const float COLOR_ACTIVE     = 0.5f;

#endregion

#region CLASS_FIELDS

    /// <summary>
    /// Materials for this Relic
    /// </summary>
    public Material[] m_materials;

    /// <summary>
    /// Highlighted Select Effect
    /// </summary>
    public GameObject m_highlightIcon;

    /// <summary>
    /// Gets whether or not this Relic is Moving
    /// </summary>
    public bool IsMoving
    {
        get { return m_moveRelic; }
    }

    public Renderer IconRenderer { get; private set; }

    /// <summary>
    /// The Renderer for this Relic
    /// </summary>
    private Renderer Renderer
    {
        get
        {
            if (m_renderer == null)
            {
                m_renderer = GetComponent<Renderer>();

                if (m_renderer == null)
                {
                    m_renderer = transform.RetrieveChild("Mesh", true).GetComponent<Renderer>();
                }
            }
            return m_renderer;
        }
    }
    private Renderer m_renderer;

    private Vector3 m_originalPos       = Vector3.zero;
    private Vector3 m_originalScale     = Vector3.one;

    private Quaternion m_originalRot    = Quaternion.identity;

    private float m_moveTime    = 0.25f;
    private float m_currentMoveTime;

    private bool m_moveRelic;
    private bool m_moveLocal;
    private bool m_rotateLocal;
    private bool m_initialized;

    /// <summary>
    /// Starting position for TweakMove
    /// </summary>
    private Vector3 m_startPos;

    /// <summary>
    /// Ending position for TweakMove
    /// </summary>
    private Vector3 m_endPos;

    /// <summary>
    /// Starting scale for TweakMove
    /// </summary>
    private Vector3 m_startScale;

    /// <summary>
    /// Ending Scale for TweakMove
    /// </summary>
    private Vector3 m_endScale;

    /// <summary>
    /// Starting rotation for TweakMove
    /// </summary>
    private Quaternion m_startRot;
    
    /// <summary>
    /// Ending rotation for TweakMove
    /// </summary>
    private Quaternion m_endRot;

#endregion

#region TSMB

    void Start()
    {
        if (m_initialized)
        {
            return;
        }

        m_initialized = true;

        m_originalPos       = transform.position;
        m_originalRot       = transform.rotation;
        m_originalScale     = transform.localScale;

        if(m_highlightIcon != null)
        {
            return;
        }

        Renderer.material.renderQueue = 4000;
    }

    void Update()
    {
        if (!m_moveRelic)
        {
            return;
        }

        m_currentMoveTime += Time.deltaTime;
        float alpha = Mathf.Clamp01(MathUtils.SmootherStep(m_currentMoveTime / m_moveTime));

        if (!m_moveLocal)
        {
            transform.position = Vector3.Lerp(m_startPos, m_endPos, alpha);
            transform.localScale = Vector3.Lerp(m_startScale, m_endScale, alpha);
        }
        else
        {
            transform.localPosition = Vector3.Lerp(m_startPos, m_endPos, alpha);
            transform.localScale = Vector3.Lerp(m_startScale, m_endScale, alpha);
        }

        if (m_rotateLocal)
        {
            transform.localRotation = Quaternion.Lerp(m_startRot, m_endRot, alpha);
        }
        else
        {
            transform.rotation = Quaternion.Lerp(m_startRot, m_endRot, alpha);
        }

        if (Mathf.Approximately(alpha, 1f))
        {
            m_moveRelic = false;
            m_moveLocal = false;
        }
    }

#endregion

    /// <summary>
    /// Sets the sharing texture for this relics Highlight Icon
    /// </summary>
    public void AssignIcon(Transform iconTf)
    {
        AssignIcon(iconTf, null, true);
    }

    /// <summary>
    /// Sets the sharing texture for this relics Highlight Icon
    /// </summary>
    public void AssignIcon(Transform iconTf, Transform parent, bool enable = false)
    {
        if(iconTf == null)
        {
            return;
        }

        iconTf.SetParent(transform.RetrieveChild("Relic_Icon"));
        iconTf.localScale       = Vector3.one;
        iconTf.localPosition    = Vector3.zero;
        iconTf.localRotation    = Quaternion.identity;

        m_highlightIcon = iconTf.gameObject;
        IconRenderer    = m_highlightIcon.GetComponent<Renderer>();
        IconRenderer.sharedMaterial.renderQueue = 4000;

        SetHighlightEffectActive(enable);

        if(parent != null)
        {
            iconTf.SetParent(parent);
        }
    }

    public void NullIcon()
    {
        if(m_highlightIcon != null)
        {
            SetHighlightEffectActive(false);

            m_highlightIcon = null;
            IconRenderer    = null;
        }
    }

    /// <summary>
    /// Sets the state for this Relic's display
    /// </summary>
    public void SetState(RelicStates newState, bool changeMaterial = false)
    {
        switch (newState)
        {
            case RelicStates.Active:
                {
                    Renderer.enabled = true;
                    SetMaterial((int)newState);

                    if (changeMaterial)
                    {
                        SetRelicSharedMaterial(MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive ? MonoSingleton<SpellSelectUI>.Instance.WorkshopWand.m_iconActive : MonoSingleton<SpellSelectUI>.Instance.WorkshopWand.m_iconInActive);
                    }
                }
                break;

            case RelicStates.InActive:
            case RelicStates.Highlighted:
            {
                    Renderer.enabled = true;
                    SetMaterial((int)newState);
                }
                break;

            case RelicStates.Invisible:
            {
                    Renderer.enabled = false;
                }
                break;
        }
    }

    /// <summary>
    /// Sets the Relic's Highlight Icon's Material
    /// </summary>
    /// <param name="material"></param>
    public void SetRelicSharedMaterial(Material material)
    {
        if (IconRenderer == null)
        {
            return;
        }

        IconRenderer.sharedMaterial = material;
    }

    /// <summary>
    /// Sets the Relic material to the specified sharedMaterial at Index
    /// </summary>
    ///
    /// <param name="index"></param>
    private void SetMaterial(int index)
    {
        if (Renderer == null || index >= m_materials.Length)
            return;

        Renderer.material = m_materials[index];
    }

    /// <summary>
    /// Sets the Highlight Effect active
    /// </summary>
    ///
    /// <param name="enable"></param>
    public bool SetHighlightEffectActive(bool enable)
    {
        // Null Check - Setters are a pain...
        if(m_highlightIcon == null)
        {
            return false;
        }

        m_highlightIcon.SetActive(enable);
        return true;
    }

    /// <summary>
    /// Resets the Position of the Relic to its default position<para />
    /// Resets default positions:<para />
    /// Position - Vector3.zero<para />
    /// Rotation - Quaternion.Identity<para />
    /// Scale    - default transform scale
    /// </summary>
    ///
    /// <param name="hard">Do not lerp to the default position</param>
    public void ResetPosition(bool hard = false)
    {
        if (hard)
        {
            m_moveRelic = false;

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale    = Vector3.one;
        }
        else
        {
            if(!m_initialized)
            {
                Start();
            }

            // Lerp to position
            TweakTransform(m_originalPos, m_originalRot, m_originalScale, 0.75f);
        }
    }

    /// <summary>
    /// Tweaks the Transform Data for this Relic
    /// </summary>
    /// 
    /// <param name="newPos"></param>
    /// <param name="newRot"></param>
    /// <param name="newScale"></param>
    /// <param name="moveTime"></param>
    /// <param name="local"></param>
    /// <param name="rotLocal"></param>
    public void TweakTransform(Vector3 newPos, Quaternion newRot, Vector3 newScale, float moveTime, bool local = false, bool rotLocal = false)
    {
        m_moveRelic  = false;
        m_moveLocal  = local;
        m_rotateLocal = rotLocal;

        if(moveTime > 0)
        {
            m_currentMoveTime   = 0f;
            m_startPos          = local ? transform.localPosition : transform.position;
            m_endPos            = newPos;

            m_startRot          = rotLocal ? transform.localRotation : transform.rotation;
            m_endRot            = newRot;

            m_startScale        = transform.localScale;
            m_endScale          = newScale;

            m_moveTime          = moveTime;
            m_moveRelic         = true;
        }
        else
        {
            if(local) transform.localPosition   = newPos;
            else transform.position             = newPos;

            if (rotLocal) transform.localRotation   = newRot;
            else transform.rotation                 = newRot;

            transform.localScale = newScale;
        }
    }
}
