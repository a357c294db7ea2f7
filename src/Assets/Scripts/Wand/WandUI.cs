/*
 * Drives a wand's radial spell-selection menu. It attaches to a per-input radial root under this
 * object, pairs that root's radial elements with the controller's available spells and the scene's
 * shared relic icons, and animates the menu open or closed. ToggleUI starts a scale between zero
 * and one, UpdateWandUI advances it each time it is called, and EndScale then shows or hides the
 * menu. Closing can also commit the highlighted element as a spell choice or open the HUD menu.
 * FetchRadialRoot must run before the toggle and positioning paths, because they use the root,
 * scaler and element transforms it caches; match reset and match end both snap the menu closed
 * through ResetUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI;
using Assets.Scripts.UI.HUD;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.Utils;

using UnityEngine;

namespace Assets.Scripts.Wand
{
    public class WandUI : WandBase
    {
        /// <summary>
        /// Parameterless signature used by the static OnActivate event.
        /// </summary>
        public delegate void UIEvent();

        [SerializeField]
        private bool m_followWandMovement;
        [SerializeField]
        private WandStatsHandler m_wandStats;
        [SerializeField]
        private bool m_showText = true;
        [SerializeField]
        [Range(0f, 1.5f)]
        private float m_positionOffsetZ = 1.1f;

        /// <summary>
        /// Static, so it fires for any WandUI instance; ToggleUI raises it on each open or close
        /// that gets past its early returns, before the scale starts.
        /// </summary>
        public static event UIEvent OnActivate;

        /// <summary>
        /// Rotation captured by SetTrackPosition when the menu opens, reapplied by LateUpdate so
        /// the menu keeps a fixed orientation.
        /// </summary>
        private Quaternion m_trackRotation;
        private Vector3 m_trackPosition;
        private bool m_relicsVisible;
        /// <summary>
        /// Seconds elapsed in the current scale; ToggleUI resets it to zero.
        /// </summary>
        private float m_currentScaleTime;
        private Vector3 m_startScale;
        private Vector3 m_endScale;
        /// <summary>
        /// Radial elements under the current root, sorted by their radial parent's name. A spell's
        /// index in the controller's available-spell list is used directly as an index into this
        /// list, so the sort order decides which slot each spell lands in.
        /// </summary>
        private List<RadialElement> m_spellSelecionElements = new List<RadialElement>();
        /// <summary>
        /// Cached transforms under the shared relic icon parent, searched by name to find each
        /// spell's icon.
        /// </summary>
        private Transform[] m_allRelicTransforms;
        private Transform m_radialElements;
        private Transform m_spellSelectionScaler;

        /// <summary>
        /// Element currently under the pointer; SetUIActive consumes and clears it when the menu
        /// closes.
        /// </summary>
        public RadialElement HighlightedRelic { get; set; }
        public bool IsScaling { get; private set; }
        public bool IsActive => m_relicsVisible;
        public bool ShowTooltip => m_showText;

        private Transform m_radialRoot;

        private void OnEnable()
        {
            // When the scene singleton is null at enable time, no reset hooks are attached for
            // this enable.
            if (SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchReset += ResetUI;
                SceneControl.Instance.OnMatchEnd += ResetUI;
            }
        }

        private void OnDisable()
        {
            if(SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchReset -= ResetUI;
                SceneControl.Instance.OnMatchEnd -= ResetUI;
            }
        }

        /// <summary>
        /// Per-frame driver that must be called from outside. While scaling, the factor is elapsed
        /// time over a fixed 0.15 s, clamped to 0..1. For example, after 0.06 s it is 0.4, so the
        /// scaler sits 40% of the way from the start scale to the end scale. Once the factor
        /// reaches 1, EndScale finishes the transition.
        /// </summary>
        public void UpdateWandUI()
        {
            if (IsScaling)
            {
                // Keeps the player's interaction tracking running while the menu animates.
                Wielder.Player.TrackInteractObjects();

                m_currentScaleTime += Time.deltaTime;

                float x = Mathf.Clamp01(m_currentScaleTime / 0.15f);
                m_spellSelectionScaler.localScale = Vector3.Lerp(m_startScale, m_endScale, x);

                // The clamp yields exactly 1 once the elapsed time passes 0.15 s, so the scale
                // ends on that frame.
                if (Mathf.Approximately(x, 1.0f))
                {
                    EndScale(m_endScale);
                }
            }
            else if (m_followWandMovement)
            {
                UpdatePositionAndRotation();
            }
        }

        private void LateUpdate()
        {
            // Applies only to a visible menu that doesn't follow the wand. Reapplying the captured
            // rotation after the frame's updates stops the menu from turning with its parent.
            if (IsActive && !m_followWandMovement)
            {
                m_radialRoot.rotation = m_trackRotation;
            }
        }
#region Setup
        /// <summary>
        /// Switches to the radial root named after the given wand input. Any previous root first
        /// has its relic icons returned to the shared parent and is then deactivated. The new root
        /// starts collapsed, with scale zero and elements hidden, and its spell icons are rebuilt.
        /// </summary>
        public void FetchRadialRoot(WandInput wandInput)
        {
            if (m_radialRoot != null)
            {
                ResetRelics();
                m_radialRoot.gameObject.SetActive(false);
            }

            // For example, an input whose ToString is Point looks up a child named RadialPoint.
            m_radialRoot = transform.RetrieveChild("Radial" + wandInput.ToString());
            m_radialRoot.gameObject.SetActive(true);
            m_spellSelectionScaler = m_radialRoot.RetrieveChild("spellselection");
            m_radialElements = m_radialRoot.RetrieveChild("Radial_Elements");

            m_spellSelectionScaler.localScale = Vector3.zero;
            m_radialElements.gameObject.SetActive(false);

            SetupRelicIcons();
            SetWandStatsActive(false);
        }

        /// <summary>
        /// Returns each spell element's icon to the shared relic icon parent and hides it, then
        /// empties the list so SetupRelicIcon refills it from the next root. Option elements keep
        /// their icons where they are.
        /// </summary>
        public void ResetRelics()
        {
            if (m_spellSelecionElements == null || m_spellSelecionElements.Count == 0)
            {
                return;
            }

            // Return the relic icons to the shared icon parent
            for (int i = 0; i < m_spellSelecionElements.Count; i++)
            {
                if (m_spellSelecionElements[i] == null || m_spellSelecionElements[i] is RadialElement_Option)
                {
                    continue;
                }

                Transform relicIcon = m_spellSelecionElements[i].IconTf;
                if (relicIcon != null)
                {
                    relicIcon.SetParent(PunSingleton<SceneControl>.Instance.RelicIconParent);
                    relicIcon.gameObject.SetActive(false);
                }
            }
            m_spellSelecionElements.Clear();
        }

        public void SetupRelicIcons()
        {
            // With no available spells the elements stay unset, and the list stays empty unless it
            // was already filled.
            if (Controller.m_availableSpells.IsNullOrEmpty())
            {
                return;
            }

            // Setup relics information
            for (int i = 0; i < Controller.m_availableSpells.Count; i++)
            {
                if (Controller.m_availableSpells[i] == null)
                {
                    continue;
                }

                SetupRelicIcon(Controller.m_availableSpells[i], i);
            }
        }

        /// <summary>
        /// Builds the element list and the relic icon cache on its first call. It then finds the
        /// first icon whose name contains the spell type in lowercase, with the Spell_ prefix
        /// removed, activates that icon and hands it to the spell element at the same index. If no
        /// icon matches, the element is initialized with a null icon; if that element isn't a spell
        /// element, nothing is initialized.
        /// </summary>
        private void SetupRelicIcon(SpellBase spell, int index)
        {
            if (m_radialRoot == null)
            {
                return;
            }

            if (m_spellSelecionElements.Count == 0)
            {
                m_spellSelecionElements.AddRange(m_radialRoot.GetComponentsInChildren<RadialElement>(true));
                // Sorting by radial parent name fixes slot order regardless of hierarchy order.
                m_spellSelecionElements = m_spellSelecionElements.OrderBy((x) => x.m_radialParent.name).ToList();
            }

            if (m_allRelicTransforms.IsNullOrEmpty())
            {
                if (PunSingleton<SceneControl>.Instance?.RelicIconParent != null)
                {
                    m_allRelicTransforms =
                        PunSingleton<SceneControl>.Instance.RelicIconParent.GetComponentsInChildren<Transform>(true);

                    if (m_allRelicTransforms == null && m_allRelicTransforms.Length > 0)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            Transform relicIcon = null;
            // Get or grab the spell icon
            for (int i = 0; i < m_allRelicTransforms.Length; i++)
            {
                // A type printed as Spell_Abc is matched as abc against each icon name; the first
                // match wins.
                if (m_allRelicTransforms[i].name.Contains(spell.Type.ToString().Replace("Spell_", string.Empty).ToLower()))
                {
                    relicIcon = m_allRelicTransforms[i];
                    relicIcon.gameObject.SetActive(true);
                    break;
                }
            }

            if (!(m_spellSelecionElements[index] is RadialElement_Spell spellElement))
            {
                return;
            }

            // Setup the spell with the relic icon
            spellElement.Initialize(Controller, spell, relicIcon);
        }
#endregion

#region UI Enabling
        /// <summary>
        /// Snaps the scaler to the given scale and ends any running scale. A zero scale means the
        /// menu finished closing and is hidden; any other scale shows it. ToggleUI also calls this
        /// with the current scale to interrupt an animation midway, which shows the menu unless
        /// that scale was exactly zero.
        /// </summary>
        private void EndScale(Vector3 endScale)
        {
            IsScaling = false;
            if (m_spellSelectionScaler != null)
            {
                m_spellSelectionScaler.localScale = endScale;
            }

            if (endScale == Vector3.zero)
            {
                TryHideUI();
            }
            else
            {
                ShowUI();
            }
        }

        /// <summary>
        /// Force-closes the menu with no animation. The first bar colour is reset, the scale snaps
        /// to zero and hides the elements, and the colliders and wand stats are switched off.
        /// </summary>
        public void ResetUI()
        {
            ResetBarColor(0);
            EndScale(Vector3.zero);
            SetUIVisible(false);
            SetSpellSelectionColliders(false);
            SetWandStatsActive(false);
        }

        /// <summary>
        /// Select the spell slot at the given index and turn off any other spell slots
        /// </summary>
        /// <param name="selectIndex">The index to check</param>
        public void HighlightSpellSlot(int selectIndex)
        {
            // A negative index means there is nothing new to highlight, so a highlighted spell
            // element is told to select its spell instead.
            if (selectIndex < 0)
            {
                if (HighlightedRelic is RadialElement_Spell highlightedSpell)
                {
                    highlightedSpell.SelectSpell();
                }
                return;
            }

            // Re-highlighting the same element is ignored, so LookEnter fires once per change.
            if (m_spellSelecionElements.IsNullOrEmpty() || HighlightedRelic == m_spellSelecionElements[selectIndex])
            {
                return;
            }

            HighlightedRelic = m_spellSelecionElements[selectIndex];
            // The loop starts at index 1, so the element at index 0 is neither entered nor
            // deselected here.
            for (int i = 1; i < m_spellSelecionElements.Count; i++)
            {
                RadialElement currElement = m_spellSelecionElements[i];
                if (currElement != null)
                {
                    if (i == selectIndex)
                    {
                        currElement.LookEnter();
                    }
                    else
                    {
                        if (currElement is RadialElement_Spell spell)
                        {
                            spell.DeSelectElement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the open or close animation. It does nothing while spell casting is locked or a
        /// HUD menu is open, and it ignores a request to close a menu that is already hidden.
        /// Opening first activates the element container, closes the player's stats panels and
        /// hides notifications. SetUIActive(false, ...) then commits the highlight when asked, and
        /// it unlocks the elements on open or locks them on close. The scale runs from 0 to 1 on
        /// open and from 1 to 0 on close.
        /// </summary>
        public void ToggleUI(bool active, bool selectHighlightedRadialElement = true, bool playSfx = true, bool playSpellSelectSfx = true)
        {
            if (Controller.SpellCastingLocked || MonoSingleton<HUD>.Instance?.GetAnyMenuOpen() == true)
            {
                return;
            }

            // Stop current scale, if it still exists
            if (IsScaling)
            {
                // Settles the interrupted scale first; the new animation still restarts from
                // exactly 0 or 1 below.
                EndScale(m_spellSelectionScaler.localScale);
            }

            // Nothing to hide if the UI is already inactive, just bail out
            if (!active && !IsActive)
            {
                return;
            }

            // Opening without a player skips the container activation and the sound but runs
            // everything after this block.
            if (active && Wielder.Player != null)
            {
                m_radialElements.gameObject.SetActive(true);

                Wielder.Player.StatsHandler.CloseAll();
                MonoSingleton<HUD>.Instance?.DisableNotification(true);
                if (playSfx)
                {
                    PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("ui_open", 0.75f, transform.position);
                }
            }

            OnActivate?.Invoke();

            SetUIActive(false, active, selectHighlightedRadialElement, playSpellSelectSfx);
            m_currentScaleTime = 0.0f;
            m_startScale = (active) ? Vector3.zero : Vector3.one;
            m_endScale = (active) ? Vector3.one : Vector3.zero;

            // With active true this places the menu and records its rotation; with false it does
            // nothing.
            SetUIVisible(active);
            SetSpellSelectionColliders(active);
            SetWandStatsActive(active);

            // IsActive only turns true when the open animation ends in ShowUI.
            IsScaling = true;
        }

        /// <summary>
        /// Called when an opening scale ends. It marks the relics visible and unlocks the elements.
        /// Without a player it does nothing, so IsActive stays false.
        /// </summary>
        private void ShowUI()
        {
            if (Wielder.Player == null)
            {
                return;
            }

            m_relicsVisible = true;

            // Make sure to reset the highlighted tile, so the selector doesn't appear at the player's last position
            Wielder.Player.ResetHighlightedTile();
            Wielder.Player.TrackTileHit();

            SetUIActive(true, true, false);
        }

        public void TryHideUI()
        {
            // ResetUI can reach this before FetchRadialRoot has cached the element container.
            if(m_radialElements != null)
            {
                HideUI();
            }
        }
        private void HideUI()
        {
            m_relicsVisible = false;
            SetUIVisible(false);
            m_radialElements.gameObject.SetActive(false);
        }

        /*
         * Sets the colliders on or off for the scene radial elements
         */
        private void SetSpellSelectionColliders(bool value)
        {
            // Enabled elements follow the requested state. Disabled elements are switched off if
            // active, so they don't appear when the menu opens.
            if (m_spellSelecionElements != null && m_spellSelecionElements.Count > 0)
            {
                for (int i = 0; i < m_spellSelecionElements.Count; i++)
                {
                    if (m_spellSelecionElements[i].IsEnabled)
                    {
                        m_spellSelecionElements[i].gameObject.SetActive(value);
                    }
                    else if (m_spellSelecionElements[i].gameObject.activeInHierarchy)
                    {
                        m_spellSelecionElements[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /*
         * Update the UI's position and tracked rotation, if requested
         */
        private void SetUIVisible(bool updatePosition)
        {
            if (updatePosition)
            {
                UpdatePositionAndRotation();
                SetTrackPosition(m_radialRoot.position, m_radialRoot.rotation);
            }
        }

        /*
         * Enables/disables the highlight on spell icon and triggers spell activation, if necessary
         */
        private void SetUIActive(bool value, bool enableUI, bool selectHighlightedRadialElement, bool playSpellSelectSfx = true)
        {
            // Figure out which relic to activate, if we're shutting off the UI
            if (!value && HighlightedRelic != null)
            {
                // An option element acts only when it is the menu option, which opens the HUD
                // menu. Any other highlighted element is treated as a spell, and its slot index is
                // sent to the controller.
                if (selectHighlightedRadialElement)
                {
                    if (HighlightedRelic is RadialElement_Option optionElement)
                    {
                        if (optionElement.m_option == Option.Menu)
                        {
                            MonoSingleton<HUD>.Instance.ToggleMenuActive(true);
                        }
                    }
                    else
                    {
                        Controller.SelectSpell(m_spellSelecionElements.IndexOf(HighlightedRelic), playSpellSelectSfx);
                    }
                }
                // Cleared whether or not it was used, so the next open starts with no highlight.
                HighlightedRelic = null;
            }

            // Setup the icon hover state and fade the icon in/out as needed
            for (int i = 0; i < m_spellSelecionElements.Count; i++)
            {
                RadialElement currElement = m_spellSelecionElements[i];
                if (!currElement.IsEnabled)
                {
                    continue;
                }
                if (currElement is RadialElement_Spell spellElement && spellElement.Spell == null)
                {
                    continue;
                }

                // The lock is false whenever enableUI is set and otherwise follows value. ShowUI
                // (true, true) and ToggleUI opening (false, true) therefore unlock, while ToggleUI
                // closing (false, false) locks. Disabled elements and spell elements without a
                // spell keep their current lock state.
                currElement.LockInteraction(!(enableUI ? enableUI : value));
                currElement.LockLook(!(enableUI ? enableUI : value));
            }
        }

        /*
         * Try to disable the wand stats object, if it exists
         */
        public void DisableWandStatsObject()
        {
            if (m_wandStats != null)
            {
                m_wandStats.gameObject.SetActive(false);
            }
        }
#endregion

#region Progress
        /*
        * Try to set the wand stats object with the activeness, if it exists and is already active
        */
        public void SetWandStatsActive(bool active)
        {
            // Only a stats object that is already active is toggled; an inactive one stays off,
            // for example after DisableWandStatsObject.
            if(m_wandStats != null && m_wandStats.gameObject.activeSelf)
            {
                m_wandStats.SetActive(active);
            }
        }

        public void ResetBarColor(int index)
        {
            if (m_wandStats == null)
            {
                return;
            }

            // Bars are reset only for a locally owned wand, or for one with no network view or
            // owner.
            if (photonView != null && photonView.owner != null && !photonView.owner.isLocal)
            {
                return;
            }

            // Indexes at or above the stats object's child count are ignored.
            if (index < m_wandStats.transform.childCount)
            {
                m_wandStats.SetColor(index);
            }
        }

        public void SetBarColor(int index, Color surfaceColor, Color accentColor, Color baseColor)
        {
            if (m_wandStats != null && index < m_wandStats.transform.childCount)
            {
                m_wandStats.SetColor(index, surfaceColor, accentColor, baseColor);
            }
        }
#endregion

#region Positioning
        /*
         * Update the UI's tracked rotation
         */
        public void SetTrackPosition(Vector3 position, Quaternion rotation)
        {
            // Stores the rotation that LateUpdate reapplies to a menu that doesn't follow the
            // wand.
            m_trackRotation = rotation;
        }

        /*
         * Update the UI's static position and direction, on the wand or player head's forward vector with set offset
         */
        private void UpdatePositionAndRotation()
        {
            if(Wielder == null || Wielder.Player == null || m_radialRoot == null)
            {
                return;
            }

            // Head aim places the menu 1.35 units along the camera ray and 0.08 below it, turned
            // to face away from the aim pivot. Other inputs place it m_positionOffsetZ along the
            // aim ray, 1.1 units by default, facing the ray direction.
            switch (Wielder.Player.Aim.AimInput)
            {
                case AimInput.Head:
                    m_radialRoot.position = Wielder.Player.Aim.CameraRay.GetPoint(1.35f) + (Vector3.up * -0.08f);
                    m_radialRoot.rotation =
                        Quaternion.LookRotation(-(Wielder.Player.Aim.AimPivotTransform.position - m_radialRoot.position).normalized);
                    break;
                default:
                    m_radialRoot.position = Wielder.Player.Aim.AimRay.GetPoint(m_positionOffsetZ);
                    m_radialRoot.rotation = Quaternion.LookRotation(Wielder.Player.Aim.AimRay.direction.normalized);
                    break;
            }

            // Update the wand stats, if needed
            UpdatedWandStatsTransform();
        }

        /*
         * Update the wand stats transform, if it needs it
         */
        private void UpdatedWandStatsTransform()
        {
            // The stats object copies the root's pose only while it is active.
            if (m_wandStats == null || !m_wandStats.gameObject.activeSelf)
            {
                return;
            }

            m_wandStats.transform.position = m_radialRoot.position;
            m_wandStats.transform.rotation = m_radialRoot.rotation;
        }
#endregion
    }
}
