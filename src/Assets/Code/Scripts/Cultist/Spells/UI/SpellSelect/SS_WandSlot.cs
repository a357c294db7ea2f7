/*
 * Wand slot that spell relics are dropped onto, tracking which SS_SpellSlot occupies it. It
 * listens to SpellSelectUI's drag-begin, drag-end and slot-selected events, and handles
 * slot-selected the same way as a drag end. When a drag begins, every non-locked slot enables its
 * collider and highlight so it can act as a drop target. When it ends, each slot updates its
 * occupant and hides its highlight. Look and trigger input on an occupied slot is passed on to its
 * spell slot.
 */
using UnityEngine;

public class SS_WandSlot : InteractObject
{
    [Header("Wand Slot")]
    public SlotStates m_behaviourState = SlotStates.Active;
    public SS_SpellSlot m_spellSlot = null;
    /// <summary>
    /// Where a dragged spell snaps over this slot; read from the DragPoint child in Start.
    /// </summary>
    public Vector3 m_dragPlanePoint = Vector3.zero;

    public bool IsAvailable
    {
        get { return m_behaviourState == SlotStates.Active; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        SpellSelectUI.onDragBegin += OnDragBegin;
        SpellSelectUI.onDragEnd += OnDragEnd;
        SpellSelectUI.onSlotSelected += OnDragEnd;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        SpellSelectUI.onDragBegin -= OnDragBegin;
        SpellSelectUI.onDragEnd -= OnDragEnd;
        SpellSelectUI.onSlotSelected -= OnDragEnd;
    }

    public override void Start()
    {
        base.Start();

        if (m_highlightEffect != null)
            m_highlightEffect.SetActive(false);

        m_dragPlanePoint = transform.RetrieveChild("DragPoint").position;
    }

    private void OnDragEnd(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        switch (m_behaviourState)
        {
            case SlotStates.Active:
                // The receiving slot becomes Occupied and disables its collider; other Active
                // slots keep their collider on and stay empty.
                Col.enabled = wandSlot != this;
                SetOccupied(wandSlot == this, spellSlot);
                m_highlightEffect.SetActive(false);
                break;
            case SlotStates.Occupied:
                Col.enabled = false;
                m_highlightEffect.SetActive(false);
                // A different spell dropped here replaces the occupant, and SetOccupied deselects
                // the old one first; if this slot's own spell went anywhere else, the slot is
                // freed.
                if (wandSlot == this && spellSlot != m_spellSlot)
                    SetOccupied(true, spellSlot);
                else if (m_spellSlot == spellSlot)
                    SetOccupied(false, spellSlot);
                break;
            default:
                // Do not disable collider for locked slots, as we need this for tapping input.
                break;
        }
    }

    private void OnDragBegin(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        // The slot the spell is dragged out of is freed at once, without deselecting the spell.
        if (wandSlot == this)
            SetOccupied(false, null);

        if (m_behaviourState != SlotStates.Locked)
        {
            Col.enabled = true;
            m_highlightEffect.SetActive(true);
        }
    }

    public void SetOccupied(bool occupy, SS_SpellSlot spellSlot)
    {
        // The current occupant is told it was deselected before the new spell is taken, so it
        // eases back to the table; it is passed as its own argument so its this-check passes.
        if (occupy && m_spellSlot != null)
            m_spellSlot.OnDeselected(m_spellSlot, this);

        m_behaviourState = occupy ? SlotStates.Occupied : SlotStates.Active;
        m_spellSlot = occupy ? spellSlot : null;
    }

    protected override void Interact(InputButtons inputBtn)
    {
        // Only locked slots react to the trigger, by showing their occupant's info.
        if (inputBtn != InputButtons.Trigger || m_behaviourState != SlotStates.Locked)
            return;

        if (m_spellSlot != null)
            SpellSelectUI.ShowInfo(m_spellSlot, this);
    }

    protected override void LookEnter()
    {
        // Occupied slots forward look events to their spell slot so its relic highlights.
        if (m_behaviourState == SlotStates.Active || m_spellSlot == null)
            return;

        m_spellSlot.OnLookEnter();
    }

    protected override void LookExit()
    {
        if (m_behaviourState == SlotStates.Active || m_spellSlot == null)
            return;

        m_spellSlot.OnLookExit();
    }

    public override void SetInteractable(bool enable)
    {
        if (LevelLoader.Instance.IsLoadingLevel)
            enable = false;

        m_interactable = enable;

        // Locked slots keep their collider as it is, since tapping needs it.
        if (m_behaviourState != SlotStates.Locked && Col != null)
            Col.enabled = enable;

        if (!enable)
            OnLookExit();
    }
}
