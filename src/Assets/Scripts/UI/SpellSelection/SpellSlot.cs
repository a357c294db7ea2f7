/*
 * Drives one spell relic on the spell-selection table. It reacts to drag calls and to
 * SpellSelectUI's static show-info, select, deselect and unlock events. It does not move the
 * transform directly: Move, Rotate and Scale only record a target and raise a flag, and Update
 * eases toward that target each frame, snapping and clearing the flag on arrival. Selection lives
 * in m_behaviourState and m_wandSlot, which OnSelected sets and OnDeselected clears. EndDrag sends
 * a drop either to SelectSlot on the nearest WandSlot, or back to the table through DeSelectSlot
 * or ResetSlot.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Relics;
using Assets.Scripts.Spells;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI.SpellSelection
{
    [RequireComponent(typeof (InteractableGameObject))]
    [RequireComponent(typeof (AudioSource))]
    public class SpellSlot : MonoBehaviour
    {
        /// <summary>
        /// Lerp rate used by Update. Each frame closes deltaTime*8 of the remaining gap, so at 60
        /// fps the slot covers about 13% of the distance per frame and slows as it nears the
        /// target.
        /// </summary>
        private const float MoveSpeed = 8f;

        [Header("Spell Slot")]
        public SlotState m_behaviourState;

        public SpellBase m_spell;

        /// <summary>
        /// World position of the "DragPoint" child, read once in Awake.
        /// </summary>
        public Vector3 m_dragPlanePoint;

        public Relic m_relic;

        /// <summary>
        /// Set true in BeginDrag and false in EndDrag.
        /// </summary>
        protected bool m_dragging;

        /// <summary>
        /// Wand slot this spell occupies. OnSelected sets it, OnDeselected clears it, and it is
        /// passed to the SpellSelectUI calls for drag, deselect and show-info.
        /// </summary>
        private WandSlot m_wandSlot;
        /// <summary>
        /// Each flag marks an ease that Update has not finished yet. Move, Rotate and Scale raise
        /// them, and Update or StopMovement clear them.
        /// </summary>
        private bool m_moveSlot;
        private bool m_rotateSlot;
        /// <summary>
        /// Chooses whether the running rotation targets localRotation (set by OnWandClose) or world
        /// rotation.
        /// </summary>
        private bool m_rotateLocal;
        private bool m_scaleSlot;

        private AudioSource m_hoverAudioSource;
        /// <summary>
        /// Target values for the eases. Move, Rotate and Scale compare against them so a repeat
        /// request for the same target is ignored while that ease is still running.
        /// </summary>
        private Vector3 m_endPosition;
        private Vector3 m_endScale;
        private Quaternion m_endRotation;
        /// <summary>
        /// Captured from the world rotation in OnEnable, so ResetSlot returns the slot to the
        /// rotation it had when it was enabled.
        /// </summary>
        private Quaternion OriginRot { get; set; }
        private Transform m_tableParent;
        private Interactable m_interactable;

        public bool IsMoving { get { return m_moveSlot; } }
        /// <summary>
        /// The home position is the parent's world position. The parent is cached on first read, so
        /// reparenting later does not change which transform is used.
        /// </summary>
        private Vector3 OriginPos
        {
            get
            {
                if (m_tableParent == null) m_tableParent = transform.parent;
                return m_tableParent.position;
            }
        }

        /// <summary>
        /// Fetched lazily from the first child's Relic component and cached, so the slot needs at
        /// least one child.
        /// </summary>
        public Relic Relic
        {
            get
            {
                if (m_relic == null)
                {
                    m_relic = transform.GetChild(0).GetComponent<Relic>();
                }

                return m_relic;
            }
        }

        /// <summary>
        /// Table scale is 1.5 on every axis. OnWandClose scales the slot down to 1.
        /// </summary>
        private static Vector3 OriginalScale { get { return Vector3.one*1.5f; } }

        // Multiplayer specific code
        public static bool CanGetRelicSlot(Spell spell, out SpellSlot slot)
        {
            slot = null;
            foreach (var spellSlot in FindObjectsOfType<SpellSlot>())
            {
                if (spellSlot.m_spell == null)
                    continue;

                if (spellSlot.m_spell.Type != spell)
                    continue;

                slot = spellSlot;
                break;
            }

            return slot != null;
        }

        #region Events

        /// <summary>
        /// A slot with no spell deactivates itself before subscribing. On a Release connection, a
        /// spell missing from the platform's base spells, or one with an empty name, is deactivated
        /// as well, so it never joins the UI events.
        /// </summary>
        private void OnEnable()
        {
            if (m_spell == null)
            {
                gameObject.SetActive(false);
                return;
            }

            OriginRot = transform.rotation;

            if (NetworkMain.IsExpectedConnectionType(ConnectionType.Release))
            {
                if (!GameControl.Instance.Platform.GetBaseSpells().Contains(m_spell.Type) || string.IsNullOrEmpty(m_spell.GetName()))
                {
                    gameObject.SetActive(false);
                    return;
                }
            }

            // Each handler receives every broadcast and checks whether the event is meant for this
            // slot. OnDisable removes the same four handlers.
            SpellSelectUI.onShowInfo += OnShowInfo;
            SpellSelectUI.onSlotSelected += OnSelected;
            SpellSelectUI.onSlotDeselected += OnDeselected;
            SpellSelectUI.onSpellUnlock += OnSpellUnlock;
        }

        private void OnDisable()
        {
            // Mirrors OnEnable's first early return, so a slot with no spell skips unsubscribing.
            if (m_spell == null)
                return;

            SpellSelectUI.onShowInfo -= OnShowInfo;
            SpellSelectUI.onSlotSelected -= OnSelected;
            SpellSelectUI.onSlotDeselected -= OnDeselected;
            SpellSelectUI.onSpellUnlock -= OnSpellUnlock;
        }

        /// <summary>
        /// The interact hook is wired for every slot. Hover audio, drag point and icon are set up
        /// only for real spells other than Teleport and None, so for those m_hoverAudioSource stays
        /// null and PlayHoverSound does nothing.
        /// </summary>
        private void Awake()
        {
            m_interactable = GetComponent<Interactable>();
            m_interactable.OnInteract += Interact;

            if (m_spell == null || m_spell.Type == Spell.Spell_Teleport || m_spell.Type == Spell.None)
                return;

            m_hoverAudioSource = GetComponent<AudioSource>();
            m_dragPlanePoint = transform.RetrieveChild("DragPoint").position;

            // Create Icon
            Transform iconParent = MonoSingleton<SpellSelectUI>.Instance.IconParent;
            if (iconParent != null)
            {
                // The icon child's name comes from the enum name with the "Spell_" prefix removed
                // and lowercased: for example, Spell_Xyz looks for "xyz".
                Transform relicIcon = iconParent.transform.RetrieveChild(m_spell.Type.ToString().Replace("Spell_", string.Empty).ToLower(), true, true);
                if (relicIcon != null)
                {
                    Relic.AssignIcon(relicIcon);
                }
            }
        }

        // Sets the appropriate state from the table to each spell slot
        private void Start()
        {
            if (m_spell == null)
                return;

            // The Teleport slot starts with its particle effects off.
            if (m_spell.Type == Spell.Spell_Teleport)
            {
                ToggleParticleEffects(false);
            }

            LoadRelic();
        }

        private void Update()
        {
            if (m_moveSlot)
            {
                transform.position = Vector3.Lerp(transform.position, m_endPosition, Time.deltaTime * MoveSpeed);

                // Position is considered arrived within 0.001 units, then set exactly and the flag
                // is cleared.
                if (Vector3.Distance(transform.position, m_endPosition) < 0.001f)
                {
                    transform.position = m_endPosition;
                    m_moveSlot = false;
                }
            }

            if (m_scaleSlot)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, m_endScale, Time.deltaTime*MoveSpeed);

                if (Vector3.Distance(transform.localScale, m_endScale) < 0.001f)
                {
                    transform.localScale = m_endScale;
                    m_scaleSlot = false;
                }
            }

            // Rotation is handled last, so this early return cannot skip the move and scale eases.
            if (!m_rotateSlot)
                return;

            if (m_rotateLocal)
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, m_endRotation, Time.deltaTime*MoveSpeed);

                // Rotation is considered arrived within 1 degree, then set exactly. Both flags are
                // cleared so a later world rotation is not run in local mode.
                if (Quaternion.Angle(transform.localRotation, m_endRotation) < 1f)
                {
                    transform.localRotation = m_endRotation;
                    m_rotateLocal = false;
                    m_rotateSlot = false;
                }
            }
            else
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, m_endRotation, Time.deltaTime*MoveSpeed);

                if (Quaternion.Angle(transform.rotation, m_endRotation) < 1f)
                {
                    transform.rotation = m_endRotation;
                    m_rotateSlot = false;
                }
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Also toggles the SphereCollider, so a Disabled slot cannot be hit. Code that writes
        /// m_behaviourState directly leaves the collider unchanged.
        /// </summary>
        public void SetBehaviorState(SlotState newState)
        {
            m_behaviourState = newState;
            GetComponent<SphereCollider>().enabled = newState != SlotState.Disabled;
        }

        /// <summary>
        /// Called from Start. It first applies SpellSelectUI's m_activeAtStart to interaction. An
        /// unowned spell is then marked Locked and its relic set inactive, except for Teleport. An
        /// owned spell keeps its serialized state.
        /// </summary>
        public void LoadRelic()
        {
            if (m_spell == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // Set relic state & enable the slot.
            Enable(MonoSingleton<SpellSelectUI>.Instance.m_activeAtStart);

            bool locked = !GameControl.Instance.Player.OwnsSpell(m_spell.Type);
            if (locked)
            {
                m_behaviourState = SlotState.Locked;
                if (m_spell.Type != Spell.Spell_Teleport)
                {
                    Relic.SetState(RelicStates.InActive);
                }
            }
        }

        #endregion

        #region Movement

        // Stop all movement.
        public void StopMovement()
        {
            // Eases stop wherever they are. Because Move checks the running flag, a later call
            // with the same target starts the ease again.
            m_moveSlot = false;
            m_rotateSlot = false;
            m_scaleSlot = false;
        }

        // Calls the world position reset.
        public void ResetSlot()
        {
            // Returns the slot to the parent's position, its enable-time rotation and the 1.5
            // table scale.
            MoveAndRotate(OriginPos, OriginRot);
            Scale(OriginalScale);
        }

        // Reset to arg WandSlot position
        public void ResetSlot(WandSlot slot)
        {
            // Restores position and world rotation only; scale is left as it is.
            MoveAndRotate(slot.transform.position, slot.transform.rotation);
        }

        // Move and rotates this spell to the closest wand slot.
        public void SnapToSlot(WandSlot wandSlot)
        {
            // Returns early if the slot is already at the wand slot's drag point or already
            // heading there, so the cycle sound plays once per new target even if this is called
            // every frame.
            if (transform.position == wandSlot.m_dragPlanePoint || (m_endPosition == wandSlot.m_dragPlanePoint && m_moveSlot))
                return;

            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("Spell Cycle Turn", 0.55f,
                transform.position);
            MoveAndRotate(wandSlot.m_dragPlanePoint, wandSlot.transform.rotation);
        }

        // Legacy Method: called when open, close procedures don't use DOTween for an OnComplete callback.
        public void MoveAndRotate(Vector3 endPos, Quaternion endRot)
        {
            // Rotation here is always world-space, since Rotate defaults local to false.
            Move(endPos);
            Rotate(endRot);
        }

        public void Scale(Vector3 endScale)
        {
            // Skips if the slot is already at that scale, or already easing toward it.
            if(transform.localScale == endScale || (m_endScale == endScale && m_scaleSlot))
                return;

            m_endScale = endScale;
            m_scaleSlot = true;
        }

        // Slowly Move from A to B , B being endPos
        public void Move(Vector3 endPos)
        {
            // A new target replaces the old one mid-ease. The same target while moving is ignored.
            if (m_endPosition == endPos && m_moveSlot)
                return;

            m_endPosition = endPos;
            m_moveSlot = true;
        }

        // Slowly Rotate from A to B , B being endRot
        public void Rotate(Quaternion endRot, bool local = false)
        {
            // The duplicate check ignores the local flag, so the same quaternion requested in the
            // other space during a rotation is dropped.
            if (m_endRotation == endRot && m_rotateSlot)
                return;
            
            m_endRotation = endRot;
            m_rotateLocal = local;
            m_rotateSlot = true;
        }

        #endregion

        #region wand stuff

        // Called when the slot this spell is being operated has been closed.
        public void OnWandClose(Transform targetTf)
        {
            // Goes to the target's world position with local rotation of 90 degrees about Y and
            // scale 1, and the relic resets its position.
            Move(targetTf.position);
            Rotate(Quaternion.Euler(0f, 90f, 0f), true);
            Scale(Vector3.one);
            Relic.ResetPosition(true);
        }

        // Called when the slot this spell is being operated has been opened.
        public void OnWandOpen(Transform targetTf)
        {
            // Takes the target's world position and rotation at the 1.5 table scale.
            MoveAndRotate(targetTf.position, targetTf.rotation);
            Scale(OriginalScale);
        }

        public void TurnRelic(float degrees)
        {
            // Adds the given degrees to the relic's local Z euler angle and keeps its position and
            // scale.
            Transform relTransform = Relic.transform;
            Relic.TweakTransform(relTransform.position,
                Quaternion.Euler(relTransform.localRotation.eulerAngles + new Vector3(0f, 0f, degrees)),
                relTransform.localScale, 0.2f, false);
        }

        #endregion

        #region Drag/Drop
        // Spell will be forced into an available open slot when unlocked.
        private void OnSpellUnlock(SpellSlot spellSlot, WandSlot wandSlot)
        {
            // Only the unlocked slot reacts. It becomes Enabled and its relic Active.
            if (spellSlot != this)
                return;

            m_behaviourState = SlotState.Enabled;
            Relic.SetState(RelicStates.Active);

            // Material index 1 is used for spell enum values after Spell_Dampen, otherwise 0. The
            // active or inactive set is chosen from SpellSelectActive.
            int materialIndex = m_spell.Type > Spell.Spell_Dampen ? 1 : 0;
            var wand = MonoSingleton<SpellSelectUI>.Instance.WorkshopWand;

            if (wand != null)
            {
                Relic.SetRelicSharedMaterial(MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive ? wand.m_iconActiveMaterials[materialIndex] : wand.m_iconInActiveMaterials[materialIndex]);
                ((InteractableGameObject) m_interactable).SetDefaultMaterials(Relic.m_materials[0]);
            }
        }

        /// <summary>
        /// With selection active, the slot flies onto the wand slot at table scale. Otherwise it
        /// closes onto the transform SpellSelectUI returns for that wand slot, and stays put if
        /// there is none.
        /// </summary>
        private void OnSelected(SpellSlot spellSlot, WandSlot wandSlot)
        {
            if (spellSlot != this)
                return;

            m_wandSlot = wandSlot;
            m_behaviourState = SlotState.Occupied;

            if (MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive)
            {
                OnWandOpen(wandSlot.transform);
            }
            else
            {
                // Check for multiplayer
                Transform spellSelectSlot;
                if (MonoSingleton<SpellSelectUI>.Instance.CanGetWandSlot(wandSlot, out spellSelectSlot))
                {
                    OnWandClose(spellSelectSlot);
                }
            }
        }

        /// <summary>
        /// Public because WandSlot calls it directly when it evicts or releases a spell. It clears
        /// the wand slot, returns to Enabled and flies home, and also resets the relic while
        /// selection is inactive.
        /// </summary>
        public void OnDeselected(SpellSlot spellSlot, WandSlot wandSlot)
        {
            if (spellSlot != this)
                return;

            m_wandSlot = null;
            m_behaviourState = SlotState.Enabled;
            ResetSlot();

            if (!MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive)
            {
                Relic.ResetPosition(true);
            }
        }

        /// <summary>
        /// Sent to every slot. Non-targets drop their look highlight. Enabled slots tap or untap
        /// their relic, and Occupied slots do so only when a slot is named. Locked slots show
        /// particles only on the target.
        /// </summary>
        private void OnShowInfo(SpellSlot spellSlot, WandSlot wandSlot)
        {
            bool tapRelic = spellSlot == this;
            if (!tapRelic)
            {
                m_interactable.LookExit();
            }
            switch (m_behaviourState)
            {
                case SlotState.Enabled:
                    TapRelic(tapRelic);
                    break;

                case SlotState.Occupied:
                    if (spellSlot != null)
                    {
                        TapRelic(tapRelic);
                    }
                    break;

                case SlotState.Locked:
                    ToggleParticleEffects(tapRelic);
                    break;
            }
        }

        /// <summary>
        /// Tapping tweens the relic to (-0.0375, 0, 0.0375), turned 90 degrees about Y, over 0.25.
        /// Untapping returns it to zero only if it has moved, which avoids a redundant tween.
        /// </summary>
        private void TapRelic(bool enable)
        {
            if (enable)
            {
                Relic.TweakTransform(new Vector3(-0.0375f, 0f, 0.0375f), Quaternion.Euler(0f, 90f, 0f),
                    Relic.transform.localScale, 0.25f);
            }
            else
            {
                if (Relic.transform.localPosition != Vector3.zero)
                {
                    Relic.TweakTransform(Vector3.zero, Quaternion.identity, Relic.transform.localScale, 0.25f);
                }
            }
        }

        /// <summary>
        /// An Enabled spell moves to the given drag pose. An Occupied spell moves to its wand
        /// slot's drag point. Other states do not move.
        /// </summary>
        public void BeginDrag(Vector3 dragPoint, Quaternion dragRot)
        {
            m_dragging = true;
            LookEnter();
            PlayHoverSound(true);
            SpellSelectUI.BeginDrag(this, m_wandSlot != null ? m_wandSlot : null);
            SpellSelectUI.ShowInfo(this);

            // If the spell is occupied, move it to the wandSlot
            switch (m_behaviourState)
            {
                case SlotState.Enabled:
                    MoveAndRotate(dragPoint, dragRot);
                    break;

                case SlotState.Occupied:
                    if (m_wandSlot != null)
                    {
                        MoveAndRotate(m_wandSlot.m_dragPlanePoint, m_wandSlot.transform.rotation);
                    }
                    break;
            }
        }

        public void Drag(Vector3 dragPos, Quaternion dragRot)
        {
            // Bitwise test: any state that shares a bit with Undraggable blocks dragging.
            if ((m_behaviourState & SlotState.Undraggable) != 0)
                return;

            // Stops Update's position ease so it does not fight the manual placement below.
            m_moveSlot = false;

            // Moves at 2 units per second, for example about 0.033 per frame at 60 fps, and lands
            // exactly once within 0.01.
            transform.position = (dragPos - transform.position).magnitude > 0.01f
                ? Vector3.MoveTowards(transform.position, dragPos, Time.deltaTime*2)
                : dragPos;
            
            Rotate(dragRot);
        }

        // If the spell hits something in its drag/drop, deselect and remove it from the wandSlot.
        public void EndDrag(WandSlot closestSlot)
        {
            // Successful Drop
            m_dragging = false;
            PlayHoverSound(false);

            if (closestSlot != null)
            {
                if (m_behaviourState == SlotState.Occupied)
                {
                    SpellSelectUI.DeSelectSlot(this, m_wandSlot);
                }

                PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("Spell Cycle Pick", .55f,
                    transform.position);
                SpellSelectUI.SelectSlot(this, closestSlot);
            }
            else // Nullify Drop
            {
                SpellSelectUI.EndDrag(this);
                switch (m_behaviourState)
                {
                    case SlotState.Enabled:
                        ResetSlot();
                        break;
                    case SlotState.Occupied:
                        SpellSelectUI.DeSelectSlot(this, m_wandSlot);
                        break;
                }
            }
        }

        public void LookEnter()
        {
            m_interactable.LookEnter();
        }

        public void LookExit()
        {
            m_interactable.LookExit();
        }

        private void Interact()
        {
            // Opens info for this spell and its wand slot, if it has one.
            SpellSelectUI.ShowInfo(this, m_wandSlot != null ? m_wandSlot : null);
        }

        public void Enable(bool enable, bool wait = true)
        {
            // Locks or unlocks both interaction and look; wait is not read.
            m_interactable.LockInteraction(!enable);
            m_interactable.LockLook(!enable);
        }

        public void ToggleParticleEffects(bool enable)
        {
            m_interactable.ToggleParticleEffects(enable);
        }

        private void PlayHoverSound(bool play)
        {
            // Null for slots that Awake skipped, such as Teleport.
            if (m_hoverAudioSource == null)
                return;

            if (play)
            {
                m_hoverAudioSource.Play();
            }
            else
            {
                m_hoverAudioSource.Stop();
            }
        }

        #endregion
    }
}
