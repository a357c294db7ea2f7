/*
 * Marks a place on the wand where a SpellSlot can be dropped. While a drag is running it shows a
 * particle highlight and enables its collider so it can be a target. It tracks its occupant
 * through m_behaviourState, where Enabled means free and Occupied means holding m_spellSlot.
 * SetOccupied changes the occupant and evicts a different previous one through
 * SpellSlot.OnDeselected. onSlotSelected reuses OnDragEnd, so selecting settles slot state the
 * same way a drop does.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using UnityEngine;

namespace Assets.Scripts.UI.SpellSelection
{
    [RequireComponent(typeof (InteractableGameObject))]
    public class WandSlot : MonoBehaviour
    {
        [Header("Wand Slot")]
        public SlotState m_behaviourState;

        public SpellSlot m_spellSlot;

        public Vector3 m_dragPlanePoint;

        [Header("Wand Input")]
        [SerializeField]
        private Vector3 m_pointPosition;

        [SerializeField]
        private Vector3 m_stickPosition;

        private Interactable m_interactable;
        private Collider m_collider;

        /// <summary>
        /// Only Enabled counts as available; Occupied, Locked and Disabled do not.
        /// </summary>
        public bool IsAvailable { get { return m_behaviourState == SlotState.Enabled; } }


        #region Unity Events
        /// <summary>
        /// Uses m_interactable from Awake, which Unity runs before OnEnable on the same component.
        /// </summary>
        private void OnEnable()
        {
            SpellSelectUI.onDragBegin += OnDragBegin;
            SpellSelectUI.onDragEnd += OnDragEnd;
            SpellSelectUI.onSlotSelected += OnDragEnd;
            m_interactable.OnInteract += Interact;
            m_interactable.OnLookEnter += LookEnter;
            m_interactable.OnLookExit += LookExit;
        }

        private void OnDisable()
        {
            SpellSelectUI.onDragBegin -= OnDragBegin;
            SpellSelectUI.onDragEnd -= OnDragEnd;
            SpellSelectUI.onSlotSelected -= OnDragEnd;
            m_interactable.OnInteract -= Interact;
            m_interactable.OnLookEnter -= LookEnter;
            m_interactable.OnLookExit -= LookExit;
        }

        private void Awake()
        {
            m_interactable = GetComponent<Interactable>();
            m_collider = GetComponent<Collider>();
        }

        private void Start()
        {
            m_interactable.ToggleParticleEffects(false);
        }

        public void SetPosition(WandInput wandInput)
        {
            // For the slot holding Teleport, Point input sets both this slot and the spell slot to
            // Disabled while enabling the collider; other input sets them to Locked with the
            // collider off.
            bool point = wandInput == WandInput.Point;

            if (m_spellSlot != null && m_spellSlot.m_spell.Type == Spell.Spell_Teleport)
            {
                m_behaviourState = point ? SlotState.Disabled : SlotState.Locked;
                m_collider.enabled = point;
                m_spellSlot.SetBehaviorState(point ? SlotState.Disabled : SlotState.Locked);
            }

            transform.localPosition = point ? m_pointPosition : m_stickPosition;
            // The drag point is a world position, so it must be read again after the slot moves.
            UpdateDragPlanePoint();
        }

        public void UpdateDragPlanePoint()
        {
            m_dragPlanePoint = transform.RetrieveChild("DragPoint").position;
        }

        #endregion

        #region Drag/Drop

        /// <summary>
        /// Free slot: taken by the spell if it is the drop target, keeping its collider only when
        /// it is not. Occupied slot: collider off; taken by a different spell if it is the target,
        /// or freed if its own spell landed elsewhere. For example, spell A moving from X to Y
        /// leaves Y occupied by A and X free.
        /// </summary>
        private void OnDragEnd(SpellSlot spellSlot, WandSlot wandSlot)
        {
            switch (m_behaviourState)
            {
                case SlotState.Enabled:
                    m_collider.enabled = wandSlot != this;
                    SetOccupied(wandSlot == this, spellSlot);
                    m_interactable.ToggleParticleEffects(false);
                    break;

                case SlotState.Occupied:
                    m_collider.enabled = false;
                    m_interactable.ToggleParticleEffects(false);

                    if (wandSlot == this && spellSlot != m_spellSlot)
                    {
                        SetOccupied(true, spellSlot);
                    }
                    else if (m_spellSlot == spellSlot)
                    {
                        SetOccupied(false, spellSlot);
                    }
                    break;
            }
        }

        /// <summary>
        /// A drag that starts from this slot deselects its spell and frees the slot. Every slot
        /// that is not Locked, including Disabled ones, then turns on its collider and highlight.
        /// </summary>
        private void OnDragBegin(SpellSlot spellSlot, WandSlot wandSlot)
        {
            // If the spell slot is occupied, remove the spell from wandslot
            if (wandSlot == this)
            {
                if (spellSlot != null)
                    spellSlot.OnDeselected(spellSlot, wandSlot);
                SetOccupied(false, null);
            }

            if (m_behaviourState != SlotState.Locked)
            {
                m_collider.enabled = true;
                m_interactable.ToggleParticleEffects(true);
            }
        }

        /// <summary>
        /// Occupying with a different spell first evicts the old one. Passing occupy as false
        /// always clears the slot, whatever spellSlot is given.
        /// </summary>
        public void SetOccupied(bool occupy, SpellSlot spellSlot)
        {
            if (occupy && m_spellSlot != null && m_spellSlot != spellSlot)
            {
                m_spellSlot.OnDeselected(m_spellSlot, this);
            }

            m_behaviourState = occupy ? SlotState.Occupied : SlotState.Enabled;
            m_spellSlot = occupy ? spellSlot : null;
        }

        #endregion

        #region Interaction

        private void Interact()
        {
            // Only a Locked slot that holds a spell opens info.
            if (m_behaviourState != SlotState.Locked)
                return;

            if (m_spellSlot != null)
            {
                SpellSelectUI.ShowInfo(m_spellSlot, this);
            }
        }

        private void LookEnter()
        {
            // Hover is forwarded to the held spell only when the slot is not free.
            if (m_behaviourState == SlotState.Enabled || m_spellSlot == null)
                return;

            m_spellSlot.LookEnter();
        }

        private void LookExit()
        {
            if (m_behaviourState == SlotState.Enabled || m_spellSlot == null)
                return;

            m_spellSlot.LookExit();
        }

        public void SetInteractable(bool enable)
        {
            m_interactable.InteractionLocked = !enable;
            m_interactable.LookLocked = !enable;

            // A Locked slot's collider is left unchanged. Disabling also clears the held spell's
            // look highlight.
            if(m_behaviourState != SlotState.Locked && m_collider != null)
                m_collider.enabled = enable;
            if (!enable)
                LookExit();
        }
        #endregion
    }
}
