/*
 * Opens and closes the workshop spell selection by sliding the active wand's handle. Interact
 * toggles SpellSelectUI and calls MoveWandHandle. MoveWandHandle records the resting position,
 * sets start and end points and locks interaction. Update then lerps the handle over 0.75 seconds,
 * re-enables its colliders and unlocks interaction at the end. Update also refreshes the relic
 * icon materials on each moving frame. ChangeWandLooks returns an open handle to rest, falls back
 * to the Classic wand if the player does not own the chosen one, and activates the matching
 * WandHandle. It also clears m_originalPos so the next move measures from the new wand's resting
 * place.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.UI.SpellSelection;
using UnityEngine;

namespace Assets.Scripts.InteractObjects
{
    public class WorkshopWand : InteractableGameObject
    {
        [Header("Wand")] 
        public Renderer m_wandHandle;
        /// <summary>
        /// Both icon arrays use index 0 for spells up to MOVEMENT and index 1 for spells above it.
        /// Start replaces both through AssetHandler.
        /// </summary>
        public Material[] m_iconActiveMaterials;
        public Material[] m_iconInActiveMaterials;
        /// <summary>
        /// UpdateColliders overwrites this with the active wand's base and tip colliders; Update
        /// uses indices 0 and 1.
        /// </summary>
        public BoxCollider[] m_handleCol;
        public BoxCollider m_relicCollider;
        public WandHandle[] m_wands;

        /// <summary>
        /// Resting handle position. It is null after each wand change until MoveWandHandle records
        /// it again.
        /// </summary>
        private Vector3? m_originalPos;
        private Vector3 m_startPos;
        private Vector3 m_endPos;
        private GameObject m_currentWand;
        private List<LoadoutWand> m_loadoutWands;
        private float m_currentTime;
        private bool m_moveHandle;

        public bool IsMoving
        {
            get { return m_moveHandle; }
        }

        public List<LoadoutWand> LoadoutWands
        {
            get
            {
                if (m_loadoutWands == null)
                {
                    m_loadoutWands = new List<LoadoutWand>();
                    // The search runs once. LoadoutWand objects that appear later are not added to
                    // the list.
                    m_loadoutWands.AddRange(FindObjectsOfType<LoadoutWand>());
                }
                return m_loadoutWands;
            }
        }

        public bool IsOpen { get; private set; }
        public GameObject CurrentWand
        {
            get
            {
                if (m_currentWand == null)
                {
                    // Passing false skips inactive children, so this finds the first active
                    // WandHandle.
                    m_currentWand = transform.GetComponentInChildren<WandHandle>(false).gameObject;
                }
                return m_currentWand;
            }
            private set { m_currentWand = value;}
        }

        protected override void Start()
        {
            m_iconActiveMaterials = MonoSingleton<AssetHandler>.Instance.ReplaceMaterials(m_iconActiveMaterials);
			m_iconInActiveMaterials = MonoSingleton<AssetHandler>.Instance.ReplaceMaterials(m_iconInActiveMaterials);
            base.Start();
            // Passing false switches the wand at once without a dissolve.
            ChangeWand(false);
        }

        private void Update()
        {
            if (!m_moveHandle)
            {
                return;
            }

            m_currentTime += Time.deltaTime;
            // The move lasts 0.75 seconds. For example, after 0.3 s delta is 0.4, so the handle is
            // 40% of the way along. Clamp01 holds delta at exactly 1 from then on, so the check
            // below ends the move.
            float delta = Mathf.Clamp01(m_currentTime / 0.75f);
            m_wandHandle.transform.position = Vector3.Lerp(m_startPos, m_endPos, delta);

            if (Mathf.Approximately(delta, 1.0f))
            {
                m_moveHandle = false;
                m_handleCol[0].enabled = true;
                m_handleCol[1].enabled = true;

                if (SpellSelectUI.Instance.SpellSelectActive)
                {
                    // Slots are enabled only after an opening move completes; closing already
                    // disabled them in Interact.
                    SpellSelectUI.Instance.EnableSpellSlots(true);
                }

                LockInteraction(false);
                LockLook(false);
            }

            // The early return above means this runs only while the handle moves.
            UpdateRelicIconSharedMaterials(SpellSelectUI.Instance.SpellSelectActive);
        }

        public override void Interact()
        {
            if (InteractionLocked)
            {
                return;
            }

            string outString;
            // Each call flips the current state of the spell selection UI.
            bool open = !SpellSelectUI.Instance.SpellSelectActive;
            SpellSelectUI.Instance.SetSpellSelectionActive(out outString, open, true, true);

            if (!open)
            {
                SpellSelectUI.Instance.EnableSpellSlots(false);
            }

            MoveWandHandle(open);
            // The relic collider is off while the selection is open and on when it is closed.
            m_relicCollider.enabled = !open;
        }

        public void ChangeWand(bool dissolve = true)
        {
            ChangeWandLooks(true, dissolve);
        }

        public void ChangeWandLooks(bool includeLoadouts = false, bool dissolve = true)
        {
            if (IsOpen)
            {
                // Puts an open handle back at rest before a different wand is activated.
                m_wandHandle.transform.position = m_originalPos.Value;
                IsOpen = false;
            }

            m_originalPos = null;
            if (m_wands == null || m_wands.Length == 0)
            {
                return;
            }

            WandType currentWand = GameControl.Instance.Player.Wand;
            if (!GameControl.Instance.Player.OwnsWand(currentWand))
            {
                // Set Default wand.
                currentWand = WandType.Classic;
                GameControl.Instance.Player.Wand = currentWand;
            }

            for (int i = 0; i < m_wands.Length; i++)
            {
                WandHandle wand = m_wands[i];
                // Matches the enum name in lowercase as a substring of the GameObject name; for
                // example, WandType.Classic matches a handle whose name contains "classic". If
                // several names match, the last one becomes CurrentWand.
                bool enable = wand.name.Contains(currentWand.ToString().ToLower());
                wand.SetActive(enable, dissolve);
                if (enable)
                {
                    UpdateColliders(wand);
                    CurrentWand = wand.gameObject;
                }
            }

            // Update loadout wands if requested
            if (includeLoadouts)
            {
                for (int i = 0; i < LoadoutWands.Count; i++)
                {
                    LoadoutWands[i].SpawnWandMesh();
                }
            }
        }

        private void UpdateColliders(WandHandle wand)
        {
            // Builds a new array rather than writing into the serialized one.
            m_handleCol = new BoxCollider[2];
            m_handleCol[0] = wand.BaseCollider;
            m_handleCol[1] = wand.TipCollider;
            m_relicCollider = wand.RelicCollider;
        } 

        public void MoveWandHandle(bool open)
        {
            if (!m_originalPos.HasValue)
            {
                // Start reruns the material replacement and ChangeWand(false), which returns the
                // handle to rest and picks the active wand. The position recorded next is
                // therefore the current wand's resting place.
                Start();
                m_originalPos = m_wandHandle.transform.position;
            }

            LockInteraction(true);
            LockLook(true);
            m_currentTime = 0.0f;
            if (m_originalPos.HasValue)
            {
                // Opening moves from rest to 0.30 units along the handle's forward; closing moves
                // from where it is back to rest. For example, with rest at z=0 and forward +z,
                // opening goes 0→0.30 and closing goes 0.30→0.
                m_startPos = open ? m_originalPos.Value : m_wandHandle.transform.position;
                m_endPos = open ? m_wandHandle.transform.position + m_wandHandle.transform.forward*0.30f : m_originalPos.Value;
            }
  
            m_moveHandle = true;
            IsOpen = open;
        }

        public void UpdateRelicIconSharedMaterials(bool tryEnable)
        {
            if (SpellSelectUI.Instance == null || SpellSelectUI.Instance.AllSpellSlots == null)
            {
                return;
            }

            for (int i = 0; i < SpellSelectUI.Instance.AllSpellSlots.Count; i++)
            {
                UpdateRelicIconSharedMaterial(SpellSelectUI.Instance.AllSpellSlots[i], tryEnable);
            }
        }

        public void UpdateRelicIconSharedMaterial(SpellSlot spellSlot, bool tryEnable, bool forceSet = false)
        {
            if (SpellSelectUI.Instance == null || spellSlot == null)
            {
                return;
            }

            if (!spellSlot.gameObject.activeSelf || spellSlot.m_spell == null)
            {
                return;
            }

            if (spellSlot.m_spell.Type == Spell.Spell_Teleport)
            {
                return;
            }

            // Teleport was excluded above. Types ordered after MOVEMENT take material index 1, all
            // others index 0.
            int index = spellSlot.m_spell.Type > Spell.MOVEMENT ? 1 : 0;
            if (forceSet)
            {
                // forceSet applies the requested material regardless of the slot state.
                spellSlot.Relic.SetRelicSharedMaterial(tryEnable ? m_iconActiveMaterials[index] : m_iconInActiveMaterials[index]);
                return;
            }

            if (spellSlot.Relic != null && spellSlot.Relic.IconRenderer != null)
            {
                // Locked slots get the inactive icon and occupied slots the active one. Any other
                // state is active only when tryEnable is set and the selection UI is open.
                if (spellSlot.m_behaviourState == SlotState.Locked)
                {
                    spellSlot.Relic.SetRelicSharedMaterial(m_iconInActiveMaterials[index]);
                }
                else if (spellSlot.m_behaviourState == SlotState.Occupied)
                {
                    spellSlot.Relic.SetRelicSharedMaterial(m_iconActiveMaterials[index]);
                }
                else
                {
                    spellSlot.Relic.SetRelicSharedMaterial(tryEnable && SpellSelectUI.Instance.SpellSelectActive ? m_iconActiveMaterials[index] : m_iconInActiveMaterials[index]);
                }    
            }
        }
    }
}
