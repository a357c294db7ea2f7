/*
 * Provides the shared look-and-use behaviour for interactable world objects. Every enabled
 * instance registers itself in a static list, which SetIObjsActive uses to switch all objects of
 * one exact type on or off. Input arrives through OnInteract, OnHold and OnLookEnter, which
 * forward to the overridable handlers only while the object is interactable; looking away always
 * goes through. Highlighting swaps the renderer's material between the highlight material and the
 * one cached in Start.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

/* ---- Detailed Class Information ---- *
 *   This is a base class for anything in the world you can interact with.
 *    At the modular/foundation level, all these object types can be
 *    highlighted when looked at and perform various actions through
 *    Interact(), which is overridden in whatever class inherits it.
 */
public abstract class InteractObject : Photon.PunBehaviour
{
    private static UnityEngine.LayerMask sm_mask;
    [Header("Interact Object")]
    public Renderer m_affectedMesh;
    public Material m_highlightMat;
    public GameObject m_highlightEffect;
    protected Material m_originalMat;
    protected bool m_highlighted;

    public static List<InteractObject> sm_allInteractables = new List<InteractObject>();

    /// <summary>
    /// Sorting puts objects of exactly this type first, and OrderBy is stable so the rest keep
    /// their order; the loop can therefore stop at the first non-match. Subclasses of the type are
    /// not matched.
    /// </summary>
    public static void SetIObjsActive(System.Type type, bool enable)
    {
        sm_allInteractables = sm_allInteractables.OrderBy(i => (i.GetType() == type) ? 0 : 1).ToList();
        foreach (InteractObject iobj in sm_allInteractables)
        {
            if (iobj.GetType() != type)
                break;
            iobj.SetInteractable(enable);
        }
    }

    #region Static Properties
    /// <summary>
    /// A single-bit mask for the "Water" layer.
    /// </summary>
    public static LayerMask DragMask
    {
        get
        {
            return 1 << LayerMask.NameToLayer("Water");
        }
    }
    /// <summary>
    /// Recomputes the InteractObj|UI mask on each read and stores it in sm_mask when the cached
    /// value differs.
    /// </summary>
    public static LayerMask Mask
    {
        get
        {
            if ((int)sm_mask != (1 << LayerMask.NameToLayer("InteractObj") | 1 << LayerMask.NameToLayer("UI")))
                sm_mask = 1 << LayerMask.NameToLayer("InteractObj") | 1 << LayerMask.NameToLayer("UI");
            return sm_mask;
        }
    }
    #endregion

    public bool IsInteractable
    {
        get { return m_interactable; }
    }

    protected UnityEngine.Collider Col
    {
        get
        {
            //At least one instance where this object falsely exists
            if (gameObject == null || this == null)
                return null;

            if (m_col == null)
                m_col = GetComponent<UnityEngine.Collider>();
            
            return m_col;
        }
    }

    protected virtual void OnEnable()
    {
        sm_allInteractables.Add(this);
    }
    protected virtual void OnDisable()
    {
        sm_allInteractables.Remove(this);
    }

    /// <summary>
    /// Must run before the first highlight, because the unhighlighted look is restored from
    /// m_originalMat.
    /// </summary>
    public virtual void Start()
    {
        if (m_affectedMesh != null)
            m_originalMat = m_affectedMesh.material;
    }

    public void OnInteract(InputButtons inputBtn)
    {
        if (m_interactable)
            Interact(inputBtn);
    }
    protected abstract void Interact(InputButtons inputBtn);

    public void OnHold(InputButtons inputBtn)
    {
        if (m_interactable)
            Hold(inputBtn);
    }

    public void OnLookEnter()
    {
        if (m_interactable)
            LookEnter();
    }
    /// <summary>
    /// Not gated by m_interactable, so SetInteractable(false) can still clear the highlight.
    /// </summary>
    public void OnLookExit()
    {
        LookExit();
    }

    protected bool m_interactable = true;
    /// <summary>
    /// While a level is loading, objects are made non-interactable whatever is requested. Disabling
    /// also turns off the collider so look rays miss, and clears any highlight.
    /// </summary>
    public virtual void SetInteractable(bool active)
    {
        if (LevelLoader.Instance.IsLoadingLevel)
            active = false;
        m_interactable = active;
        if (Col != null)
            Col.enabled = active;
        if (!active)
            OnLookExit();

        if (m_highlightEffect != null)
            m_highlightEffect.SetActive(active);
    }

    protected virtual void Hold(InputButtons inputBtn)
    {
    }

    protected virtual void LookEnter()
    {
        SetHighlighted(true);
    }

    protected virtual void LookExit()
    {
        SetHighlighted(false);
    }

    protected virtual void SetHighlighted(bool value)
    {
        SetHighlighted(value, false);
    }

    protected virtual void SetHighlighted(bool value, bool force, bool reset = false)
    {
        // Returns early when the requested state is already shown, so the material is not swapped
        // again.
        if (m_affectedMesh == null || m_highlighted == value)
            return;

        m_highlighted = value;
        if (m_affectedMesh != null && m_highlightMat != null)
        {
            m_affectedMesh.material = (value ? m_highlightMat : m_originalMat);
        }
    }
    private UnityEngine.Collider m_col;
}
