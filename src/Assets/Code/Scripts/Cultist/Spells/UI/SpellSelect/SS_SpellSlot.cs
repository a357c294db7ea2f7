/*
 * Spell-selection slot that shows one spell as a 3D relic, which the player taps or drags onto a
 * wand slot to build a loadout. Input handlers report to SpellSelectUI's static calls, and
 * SpellSelectUI's events come back through OnSelected, OnDeselected, OnShowInfo and OnSpellUnlock,
 * which every slot receives. m_behaviourState (Locked, Active or Occupied) decides how each input
 * is handled, and m_wandSlot holds the wand slot the spell sits in while Occupied. Move, Rotate
 * and Scale only store a target and raise a flag, and Update eases the transform toward those
 * targets each frame.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SS_SpellSlot : InteractObject
{
    [Header("Spell Slot")]
    public SlotStates m_behaviourState;
    public SpellBase m_spell = null;
    /// <summary>
    /// World position of the child named DragPoint, read in Awake.
    /// </summary>
    public Vector3 m_dragPlanePoint = Vector3.zero;

    /// <summary>
    /// Set to the wand slot holding this spell while Occupied, and cleared on deselection.
    /// </summary>
    private SS_WandSlot m_wandSlot = null;
    public Relic m_relic = null;
    protected bool m_dragging = false;
    private bool m_moveSlot = false;
    private bool m_rotateSlot = false;
    private bool m_rotateLocal = false;
    private bool m_scaleSlot = false;
    /// <summary>
    /// Multiplier on Time.deltaTime for Update's move, scale and rotate easing.
    /// </summary>
    private float m_moveSpeed = 8.0f;
    private AudioSource m_hoverAudioSource = null;
    private Vector3 m_endPosition = Vector3.zero;
    private Vector3 m_endScale = Vector3.zero;
    private Quaternion m_endRotation;

    /// <summary>
    /// Parent transform, cached on first use; the slot's home position and rotation on the table
    /// are read from it.
    /// </summary>
    private Transform m_tableParent = null;
    private Vector3 OriginPos
    {
        get
        {
            if (m_tableParent == null)
                m_tableParent = transform.parent;
            return m_tableParent.position;
        }
    }
    /// <summary>
    /// Resting scale on the spell table; OnWandClose shrinks the slot to Vector3.one instead.
    /// </summary>
    private Vector3 OriginalScale
    {
        get { return Vector3.one * 1.5f; }
    }
    private Quaternion OriginRot
    {
        get
        {
            if (m_tableParent == null)
                m_tableParent = transform.parent;
            return m_tableParent.rotation;
        }
    }

    public bool IsMoving
    {
        get { return m_moveSlot; }
    }

    /// <summary>
    /// Fetched lazily from the first child when not assigned, so the relic must be that first
    /// child.
    /// </summary>
    public Relic Relic
    {
        get
        {
            if (m_relic == null)
                m_relic = transform.GetChild(0).GetComponent<Relic>();
            return m_relic;
        }
    }

    /// <summary>
    /// Scans every active SS_SpellSlot in the scene and returns the first whose spell has the given
    /// type, skipping slots without a spell; the result is false when none matches.
    /// </summary>
    public static bool CanGetRelicSlot(Spells spell, out SS_SpellSlot slot)
    {
        slot = null;

        SS_SpellSlot[] spells = FindObjectsOfType<SS_SpellSlot>();
        foreach (SS_SpellSlot spellSlot in spells)
        {
            if (spellSlot.m_spell == null)
                continue;

            if (spellSlot.m_spell.Type == spell)
            {
                slot = spellSlot;
                break;
            }
        }

        return slot != null;
    }

    protected override void OnEnable()
    {
        // A slot with no spell deactivates itself before subscribing; OnDisable has the matching
        // guard, so it never removes handlers it did not add.
        if (m_spell == null)
        {
            gameObject.SetActive(false);
            return;
        }

        base.OnEnable();

        // These are static events, so each subscription must be removed in OnDisable or the
        // disabled slot would keep receiving calls.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        SpellSelectUI.onShowInfo += OnShowInfo;
        SpellSelectUI.onSlotSelected += OnSelected;
        SpellSelectUI.onSlotDeselected += OnDeselected;
        SpellSelectUI.onSpellUnlock += OnSpellUnlock;
    }

    protected override void OnDisable()
    {
        if (m_spell == null)
            return;

        base.OnDisable();

        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
        SpellSelectUI.onShowInfo -= OnShowInfo;
        SpellSelectUI.onSlotSelected -= OnSelected;
        SpellSelectUI.onSlotDeselected -= OnDeselected;
        SpellSelectUI.onSpellUnlock -= OnSpellUnlock;
    }

    private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadMode)
    {
        // Each scene load re-applies the start interactability and the locked state.
        WaitThenLoadRelics();
    }

    private void Awake()
    {
        // Slots without a spell, and Teleport and None slots, skip the drag point and icon lookup.
        if (m_spell == null || m_spell.Type == Spells.Spell_Teleport || m_spell.Type == Spells.Spell_None)
            return;

        // Grab drag plane and assign the relic icon.
        m_dragPlanePoint = transform.RetrieveChild("DragPoint").position;
        if (SpellSelectUI.Instance.m_iconParentObj != null)
        {
            Transform relic = null;
            // Inactive children are included. The first child whose name contains the spell name,
            // lower-cased with spaces removed, is used; a spell named "Magic Missile" matches a
            // name containing "magicmissile". When nothing matches, relic stays null and is passed
            // to AssignIcon as null.
            Transform[] spellAssets = SpellSelectUI.Instance.m_iconParentObj.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in spellAssets)
            {
                if (child.name.Contains(m_spell.Name.Replace(" ", string.Empty).ToLower()))
                {
                    relic = child;
                    break;
                }
            }
            Relic.AssignIcon(relic);
        }
    }

    public override void Start()
    {
        if (m_spell == null)
            return;

        base.Start();

        m_hoverAudioSource = GetComponent<AudioSource>();
        m_dragging = false;
    }

    private void Update()
    {
        // Each flag eases its property with a Lerp factor of deltaTime × 8 and snaps once close
        // enough: 0.001 units for position and scale, 1 degree for rotation. At 60 fps the factor
        // is about 0.13, so each frame covers roughly 13% of the remaining gap.
        if (m_moveSlot)
        {
            transform.position = Vector3.Lerp(transform.position, m_endPosition, Time.deltaTime * m_moveSpeed);
            if (Vector3.Distance(transform.position, m_endPosition) < .001f)
            {
                transform.position = m_endPosition;
                m_moveSlot = false;
            }
        }

        if (m_scaleSlot)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, m_endScale, Time.deltaTime * m_moveSpeed);
            if (Vector3.Distance(transform.localScale, m_endScale) < .001f)
            {
                transform.localScale = m_endScale;
                m_scaleSlot = false;
            }
        }

        if (m_rotateSlot)
        {
            // Local mode is requested only by OnWandClose, which aims the slot at a fixed local
            // angle.
            if (m_rotateLocal)
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, m_endRotation, Time.deltaTime * m_moveSpeed);
                if (Quaternion.Angle(transform.localRotation, m_endRotation) < 1f)
                {
                    transform.localRotation = m_endRotation;
                    m_rotateLocal = false;
                    m_rotateSlot = false;
                }
            }
            else
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, m_endRotation, Time.deltaTime * m_moveSpeed);
                if (Quaternion.Angle(transform.rotation, m_endRotation) < 1f)
                {
                    transform.rotation = m_endRotation;
                    m_rotateSlot = false;
                }
            }
        }
    }

    public void WaitThenLoadRelics()
    {
        // Start interactability comes from SpellSelectUI. A spell missing from
        // GameControl.UnlockedSpells is forced to Locked, and any other state is kept.
        SetInteractable(SpellSelectUI.Instance.m_activeAtStart);

        // Force the locked state for relics if that spell hasn't been unlocked yet.
        m_behaviourState = (m_spell != null && GameControl.UnlockedSpells.Contains(m_spell.Type)) ? m_behaviourState : SlotStates.Locked;
        // A locked slot greys its relic out; a locked teleport slot only has its highlight effect
        // turned off.
        if (m_behaviourState == SlotStates.Locked)
        {
            if (m_spell.Type != Spells.Spell_Teleport)
                Relic.SetState(Relic.RelicStates.InActive, false);
            else if (m_highlightEffect != null)
                m_highlightEffect.SetActive(false);
        }
    }

    #region Parent-slot transforms
    /// <summary>
    /// Cancels any pending eases and leaves the transform where it is; the stored targets are kept.
    /// </summary>
    public void StopMovement()
    {
        m_moveSlot = false;
        m_rotateSlot = false;
        m_scaleSlot = false;
    }
    /// <summary>
    /// Sends the slot back to its parent's position and rotation on the table, at the resting
    /// scale.
    /// </summary>
    public void ResetSlot()
    {
        MoveAndRotate(OriginPos, OriginRot);
        Scale(OriginalScale);
    }

    /// <summary>
    /// Goes to the wand slot's own transform; the scale is left as it is.
    /// </summary>
    public void ResetSlot(SS_WandSlot slot)
    {
        MoveAndRotate(slot.transform.position, slot.transform.rotation);
    }

    public void SnapToSlot(SS_WandSlot wandSlot)
    {
        // && binds before ||, so this returns when the slot is already at the drag point or
        // already moving toward it, and the turn sound plays once per new target.
        if (transform.position == wandSlot.m_dragPlanePoint || m_endPosition == wandSlot.m_dragPlanePoint && m_moveSlot)
            return;

        SoundManager.Instance.PlayLocalSoundAtPoint("Spell Cycle Turn", 0.55f, transform.position, 2);

        MoveAndRotate(wandSlot.m_dragPlanePoint, wandSlot.transform.rotation);
    }

    /// <summary>
    /// Scale is left unchanged.
    /// </summary>
    public void MoveAndRotate(Vector3 endPos, Quaternion endRot)
    {
        Move(endPos);
        Rotate(endRot);
    }

    public void Scale(Vector3 endScale)
    {
        // Returns when already at the scale or already easing toward it, so calls repeated each
        // frame do not restart anything; Unity's Vector3 == is approximate.
        if (transform.localScale == endScale || m_endScale == endScale && m_scaleSlot)
            return;

        m_endScale = endScale;
        m_scaleSlot = true;
    }

    public void Move(Vector3 endPos)
    {
        // Same guard as Scale: already there, or already moving to this target.
        if (transform.position == endPos || m_endPosition == endPos && m_moveSlot)
            return;

        m_endPosition = endPos;
        m_moveSlot = true;
    }

    public void Rotate(Quaternion endRot, bool local = false)
    {
        // Unlike Move and Scale, this returns only while a rotation is running and either the
        // relic's world rotation or the stored target equals endRot; otherwise the target and the
        // local flag are overwritten.
        if (Relic.transform.rotation == endRot || m_endRotation == endRot)
            if (m_rotateSlot)
                return;

        m_endRotation = endRot;
        m_rotateLocal = local;
        m_rotateSlot = true;
    }

    public void OnWandClose(Transform targetTf)
    {
        // The slot moves to the target, turns to a fixed local angle, shrinks to scale 1, and then
        // the relic's own offset is reset.
        Move(targetTf.position);
        Rotate(Quaternion.Euler(0, 270, 270), true);
        Scale(Vector3.one);
        Relic.ResetPosition(true);
    }

    public void OnWandOpen(Transform targetTf)
    {
        // Moves and rotates to the target at the resting table scale.
        MoveAndRotate(targetTf.position, targetTf.rotation);
        Scale(OriginalScale);
    }

    /// <summary>
    /// Rotate the 3D spell relic.
    /// </summary>
    public void TurnRelic(float degrees)
    {
        Transform relicTransform = Relic.transform;
        // degrees is added about the relic's local Z; a relic at local (0, 90, 0) turned by 30
        // aims at (0, 90, 30).
        Relic.TweakTransform
        (
            relicTransform.position,
            Quaternion.Euler(relicTransform.localRotation.eulerAngles + new Vector3(0, 0, degrees)),
            relicTransform.localScale,
            0.2f,
            false,
            true
        );
    }
    #endregion

    #region Button input events
    private void OnSpellUnlock(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        // This event isn't meant for us.
        if (spellSlot != this)
            return;

        // Becoming Active is what lets Interact and BeginDrag act on this slot afterward.
        m_behaviourState = SlotStates.Active;
        Relic.SetState(Relic.RelicStates.Active);
    }

    private void OnSelected(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        // This event isn't meant for us.
        if (spellSlot != this)
            return;

        // The wand slot is recorded and the state set to Occupied before positioning, because
        // later drags read m_wandSlot to know where to go.
        m_wandSlot = wandSlot;
        m_behaviourState = SlotStates.Occupied;

        // With spell select open, the slot flies to the wand slot itself; when closed, it goes to
        // the target SpellSelectUI returns for that wand slot, and stays put if none is returned.
        if (SpellSelectUI.Instance.SpellSelectActive)
            OnWandOpen(wandSlot.transform);
        else if (SpellSelectUI.Instance.CanGetWandSlot(wandSlot, out Transform targetTf))
            OnWandClose(targetTf);
    }

    public void OnDeselected(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        // This event isn't meant for us.
        if (spellSlot != this)
            return;

        // The wand link is cleared, the state returns to Active and the slot eases back to the
        // table.
        m_wandSlot = null;
        m_behaviourState = SlotStates.Active;
        ResetSlot();

        // With spell select closed, the relic's own offset is reset as well.
        if (!SpellSelectUI.Instance.SpellSelectActive)
            Relic.ResetPosition(true);
    }

    private void OnShowInfo(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        // Every slot receives this event; judged is true only for the slot whose info is shown,
        // and all others are un-tapped and lose their look highlight.
        bool judged = spellSlot == this;

        if (!judged)
            LookExit();

        switch (m_behaviourState)
        {
            case SlotStates.Active: // This spell is available for assignment.
                TapRelic(judged);
                break;
            case SlotStates.Occupied: // This spell is assigned to a wand slot.
                // Occupied slots react only when a specific slot is named; a null spellSlot leaves
                // them as they are.
                if (spellSlot != null)
                    TapRelic(judged);
                break;
            case SlotStates.Locked: // This spell slot has not been unlocked yet.
                // Locked Tile_Teleport spells toggle their highlight effect instead of tapping the
                // relic.
                if (m_spell != null && m_spell is Tile_Teleport && m_highlightEffect != null)
                {
                    m_highlightEffect.SetActive(judged);
                }
                else
                {
                    TapRelic(judged);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Animation when this spell is selected to be assigned to a wand slot.
    /// </summary>
    private void TapRelic(bool enable)
    {
        // Enabling tweens the relic to a fixed local offset turned 90° about Y; disabling tweens
        // it home only when it has moved.
        if (enable)
        {
            Relic.TweakTransform(new Vector3(-0.0375f, 0, 0.0375f), Quaternion.Euler(0, 90, 0), Relic.transform.localScale, 0.25f, true);
        }
        else
        {
            if (Relic.transform.localPosition != Vector3.zero)
                Relic.TweakTransform(Vector3.zero, Quaternion.identity, Relic.transform.localScale, 0.25f, true);
        }
    }
    #endregion

    protected override void Interact(InputButtons inputBtn)
    {
        if (inputBtn != InputButtons.Trigger)
            return;

        // Locked slots ignore the trigger here; BeginDrag shows their info instead.
        switch (m_behaviourState)
        {
            case SlotStates.Active:
            case SlotStates.Occupied:
                // Passes the current wand slot while Occupied, otherwise null.
                SpellSelectUI.ShowInfo(this, m_wandSlot != null ? m_wandSlot : null);
                break;
            case SlotStates.Locked:
                break;
            default:
                break;
        }
    }

    protected override void LookEnter()
    {
        // The relic is highlighted only while the slot is interactable; LookExit has no such
        // check, so it can always restore the resting state.
        if (Relic == null || !m_interactable)
            return;

        Relic.SetState(Relic.RelicStates.Highlighted, false);
    }

    protected override void LookExit()
    {
        if (Relic == null)
            return;

        // Locked relics return to InActive, except the teleport slot, which returns to Active.
        Relic.SetState(m_behaviourState == SlotStates.Locked && m_spell.Type != Spells.Spell_Teleport ? Relic.RelicStates.InActive : Relic.RelicStates.Active, false);
    }

    public override void SetInteractable(bool active)
    {
        // Forced off while a level loads; turning off also runs OnLookExit, and the collider and
        // highlight effect follow the flag.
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

    #region Drag events
    /// <summary>
    /// Start moving the spell to another slot to set a new loadout.
    /// </summary>
    public void BeginDrag(Vector3 dragPoint, Quaternion dragRot)
    {
        // Any look highlight is cleared first. A locked slot only shows its info, and a repeat
        // BeginDrag during a drag does nothing.
        OnLookExit();

        if (m_behaviourState == SlotStates.Locked)
        {
            // Taps the locked relic.
            SpellSelectUI.ShowInfo(this, null);
            return;
        }

        if (m_dragging)
            return;

        // m_dragging blocks re-entry until EndDrag clears it.
        m_dragging = true;

        if (m_hoverAudioSource != null)
            m_hoverAudioSource.Play();

        // The drag is reported to SpellSelectUI along with the current wand slot, if any, before
        // this spell's info is shown.
        SpellSelectUI.BeginDrag(this, m_wandSlot != null ? m_wandSlot : null);
        SpellSelectUI.ShowInfo(this, null);

        // An Active spell eases to the given drag point; an Occupied one goes to its wand slot's
        // drag point instead.
        switch (m_behaviourState)
        {
            case SlotStates.Active:
                MoveAndRotate(dragPoint, dragRot);
                break;
            case SlotStates.Occupied:
                MoveAndRotate(m_wandSlot.m_dragPlanePoint, m_wandSlot.transform.rotation);
                break;
        }
    }

    public void Drag(Vector3 dragPos, Quaternion dragRot)
    {
        if (m_behaviourState == SlotStates.Locked)
            return;

        // Update's position easing is cancelled so it does not fight the direct placement below.
        m_moveSlot = false;

        // Moves toward the pointer at 2 units per second and snaps once within 0.01; at 60 fps
        // each frame covers about 0.033 units.
        transform.position = (dragPos - transform.position).magnitude > 0.01f ? Vector3.MoveTowards(transform.position, dragPos, Time.deltaTime * 2) : dragPos;

        // Rotation still eases through Rotate and Update.
        Rotate(dragRot);
    }

    /// <summary>
    /// Moves the spell back to it's original position (spell table), or it's new slot if follow-up is valid.
    /// </summary>
    public void EndDrag(SS_WandSlot closestSlot)
    {
        // Locked slots never start a drag, so there is nothing to end.
        if (m_behaviourState == SlotStates.Locked)
            return;

        m_dragging = false;

        if (m_hoverAudioSource != null)
            m_hoverAudioSource.Stop();

        // Change loadout on current wandslot.
        if (closestSlot != null)
        {
            // A spell moved between wand slots is deselected from its old slot before the new
            // selection.
            if (m_behaviourState == SlotStates.Occupied)
                SpellSelectUI.DeSelectSlot(this, m_wandSlot);

            SoundManager.Instance.PlayLocalSoundAtPoint("Spell Cycle Pick", 0.55f, transform.position, 2);

            // On this path the spell is selected into closestSlot and SpellSelectUI.EndDrag is not
            // called.
            SpellSelectUI.SelectSlot(this, closestSlot);
        }
        else // Drag ended, no follow-up.
        {
            SpellSelectUI.EndDrag(this, null);
            // Dropped on no slot, an Active spell goes back to the table and an Occupied one is
            // deselected from its wand slot.
            switch (m_behaviourState)
            {
                case SlotStates.Active:
                    ResetSlot();
                    break;
                case SlotStates.Occupied:
                    SpellSelectUI.DeSelectSlot(this, m_wandSlot);
                    break;
                default:
                    break;
            }
        }
    }
    #endregion
}
