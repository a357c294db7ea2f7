/*
 * A networked floor tile that records who occupies it and which area-effect handlers lie on it,
 * and keeps its membership of TileManager.sm_freeTiles in step. It is added to that list on enable
 * and on UnOccupy, and again after an effect change when it is neither occupied nor effect-active.
 * It is removed on disable, on Occupy and when an effect handler is added. Occupy and UnOccupy
 * forward the new occupancy to every registered handler as target-enter or target-left calls.
 * SetEffectOccupied changes the handler list and then asks TileManager to refresh availability.
 * The tile also toggles its teleport collider with its display effect, its highlight, an
 * outside-area particle effect and per-tile props, and it resets on match end or match reset
 * through SceneControl events.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Tiles
{
    [RequireComponent(typeof(PhotonView))]
    public class Tile : Photon.MonoBehaviour
    {
        #region INSPECTOR VARIABLES
        [SerializeField]
        public int m_audioSnapShotIndex;

        [SerializeField]
        private GameObject m_displayEffect;

        [SerializeField]
        private GameObject m_outsideTileAreaEffect;

        [HideInInspector, SerializeField]
        public List<Tile> m_visibleTiles;

        [HideInInspector, SerializeField]
        public int m_visibleTileCount;
        #endregion

        /// <summary>
        /// Handlers may become null when their objects are destroyed. UpdateEffectHandlers and
        /// SetEffectActive prune those entries.
        /// </summary>
        public List<AreaEffectHandler> m_activeEffectHandlers = new List<AreaEffectHandler>();

        /// <summary>
        /// A mask with only the "Tile" layer's bit set. For example, if that layer's index were 9,
        /// the mask would be 512.
        /// </summary>
        public static LayerMask TileMask { get { return 1 << LayerMask.NameToLayer("Tile"); } }

        public PhotonView Occupant { get; private set; }

        public Wielder OccupantWielder { get; private set; }

        public int TimesUsed { get; private set; }

        public bool IsOccupied { get; private set; }

        /// <summary>
        /// True as soon as any entry is in the list, including a null one that has not yet been
        /// pruned.
        /// </summary>
        public bool IsEffectActive { get { return m_activeEffectHandlers != null && m_activeEffectHandlers.Count > 0; } }

        public bool IsHighlighted { get; private set; }

        public bool IsElevatorTile { get; private set; }

        public bool HasPickup { get; set; }

        public float TimeOccupied { get; private set; }

        public GameObject DisplayEffect { get { return m_displayEffect; } }

        private Collider m_teleportCollider;
        /// <summary>
        /// The child named "Collider" is looked up through RetrieveChild on first access, and the
        /// result is cached.
        /// </summary>
        public Collider TeleportCollider
        {
            get
            {
                if (m_teleportCollider == null)
                {
                    m_teleportCollider = transform.RetrieveChild("Collider").GetComponent<Collider>();
                }

                return m_teleportCollider;
            }
        }

        #region Monobehaviour Callbacks
        /// <summary>
        /// Match events are subscribed only if SceneControl exists at enable time. OnDisable
        /// unsubscribes under the same condition.
        /// </summary>
        private void OnEnable()
        {
            TileManager.sm_freeTiles.Add(this);
            if (SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchEnd += ResetTile;
                SceneControl.Instance.OnMatchReset += ResetTile;
            }
        }

        private void OnDisable()
        {
            // Cancels any pending Invoke calls made on this behaviour before the tile leaves the
            // free list.
            CancelInvoke();
            TileManager.sm_freeTiles.Remove(this);
            if (SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchEnd -= ResetTile;
                SceneControl.Instance.OnMatchReset -= ResetTile;
            }
        }

        private void Start()
        {
            // Casting a component to bool uses Unity's existence test, so any Move component on a
            // parent marks this as an elevator tile.
            IsElevatorTile = (bool)GetComponentInParent<Move>();
            TimesUsed = 0;
            SetHighlighted(false);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Clears usage count, highlight, teleport and the handler list. It leaves occupancy and
        /// free-list membership as they are.
        /// </summary>
        private void ResetTile()
        {
            TimesUsed = 0;
            SetHighlighted(false);
            SetTeleportActive(false);
            m_activeEffectHandlers.Clear();
        }

        public void SetTeleportActive(bool enable)
        {
            // Returning when nothing changes means the display effect is toggled only on a real
            // state change.
            if (TeleportCollider.enabled == enable)
            {
                return;
            }

            TeleportCollider.enabled = enable;
            SetVFXActive(enable);
        }

        public void SetHighlighted(bool enable)
        {
            if (IsHighlighted == enable)
            {
                return;
            }

            IsHighlighted = enable;
            // When unhighlighted, the display effect is shown. When highlighted, it is shown only
            // if the local player's active spell is Tile_Teleport, and a missing link in the ?.
            // chain yields false.
            m_displayEffect.SetActive(!enable || PlayerManager.Instance?.LocalPlayer?.Wand?.ActiveSpell is Tile_Teleport);
        }

        public void Occupy(PhotonView occupant, float timeOccupied)
        {
            // Counted on every call, so occupying the same tile twice adds two uses.
            TimesUsed++;
            TimeOccupied = timeOccupied;
            IsOccupied = true;
            Occupant = occupant;
            // A null occupant leaves OccupantWielder null.
            OccupantWielder = occupant == null ? null : occupant.GetComponent<Wielder>();
            if (TileManager.sm_freeTiles.Contains(this))
            {
                TileManager.sm_freeTiles.Remove(this);
            }

            if (SnapshotHandler.Instance != null)
            {
                // Switches the audio mix to this tile's snapshot index.
                SnapshotHandler.Instance.TransitionTo(m_audioSnapShotIndex);
            }

            UpdateEffectHandlers();
        }

        public void UnOccupy()
        {
            IsOccupied = false;
            Occupant = null;
            OccupantWielder = null;
            if (!TileManager.sm_freeTiles.Contains(this))
            {
                TileManager.sm_freeTiles.Add(this);
            }

            UpdateEffectHandlers();
        }

        /// <summary>
        /// Returns false as soon as one handler's spell is one of the three summon types. A null or
        /// empty list, or handlers without a spell, give true.
        /// </summary>
        public bool NotOccupiedBySummoned()
        {
            if (m_activeEffectHandlers.IsNullOrEmpty())
            {
                return true;
            }

            bool result = true;
            foreach (AreaEffectHandler effectHandler in m_activeEffectHandlers)
            {
                if (effectHandler?.Spell == null)
                {
                    continue;
                }

                if (effectHandler.Spell.Type == Enums.Spell.Spell_DevilsTwins ||
                    effectHandler.Spell.Type == Enums.Spell.Spell_StoneDemon ||
                    effectHandler.Spell.Type == Enums.Spell.Spell_Oxymora)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the list without nulls, then calls OnTargetEnter on every handler when occupied
        /// and OnTargetLeft otherwise. The single-handler and multi-handler branches act the same
        /// way.
        /// </summary>
        private void UpdateEffectHandlers()
        {
            if (!IsEffectActive)
            {
                return;
            }

            //Clean any left over nulls.
            m_activeEffectHandlers = m_activeEffectHandlers.Where(item => item != null)
                                                           .ToList();
            if (m_activeEffectHandlers.Count == 1)
            {
                SetHandlerActive(m_activeEffectHandlers[0], IsOccupied);
            }
            else
            {
                for (int i = 0; i < m_activeEffectHandlers.Count; i++)
                {
                    SetHandlerActive(m_activeEffectHandlers[i], IsOccupied);
                }
            }
        }

        private void SetHandlerActive(AreaEffectHandler handler, bool enable)
        {
            if (enable)
            {
                handler.OnTargetEnter();
            }
            else
            {
                handler.OnTargetLeft();
            }
        }

        /// <summary>
        /// Public entry point. true with a handler registers it, and anything else removes a
        /// handler or prunes nulls.
        /// </summary>
        public void SetEffectOccupied(bool value, AreaEffectHandler effectHandler)
        {
            SetEffectActive(value, effectHandler);
        }

        /// <summary>
        /// Adding does no duplicate check, and List.Remove drops only the first match, so a handler
        /// added twice needs two removals.
        /// </summary>
        private void SetEffectActive(bool occupy, AreaEffectHandler effectHandler)
        {
            if (occupy && effectHandler != null)
            {
                m_activeEffectHandlers.Add(effectHandler);
                if (TileManager.sm_freeTiles.Contains(this))
                {
                    TileManager.sm_freeTiles.Remove(this);
                }
            }
            else if (m_activeEffectHandlers.Count > 0)
            {
                // With a null handler and occupy false, only null entries are pruned: a lone null
                // clears the list, and with several entries the loop runs backwards so removals
                // don't shift unvisited indexes.
                if (effectHandler != null)
                {
                    if (m_activeEffectHandlers.Contains(effectHandler))
                    {
                        m_activeEffectHandlers.Remove(effectHandler);
                    }
                }
                else if (m_activeEffectHandlers.Count == 1)
                {
                    if (m_activeEffectHandlers[0] == null)
                    {
                        m_activeEffectHandlers.Clear();
                    }
                }
                else if (m_activeEffectHandlers.Count > 1)
                {
                    for (int i = m_activeEffectHandlers.Count - 1; i >= 0; i--)
                    {
                        if (m_activeEffectHandlers[i] == null)
                        {
                            m_activeEffectHandlers.RemoveAt(i);
                        }
                    }
                }
            }

            // The free-list re-add and the availability refresh both happen only when
            // TileManager.Instance exists.
            if (TileManager.Instance != null)
            {
                if (!TileManager.sm_freeTiles.Contains(this) && !IsOccupied && !IsEffectActive)
                {
                    TileManager.sm_freeTiles.Add(this);
                }

                TileManager.Instance.UpdateTileAvailability(this);
            }
        }

        /// <summary>
        /// Decides whether an effect may be placed here. With one handler, the outcome depends on
        /// that handler's spell pairing. With two or more it returns true, and with none it returns
        /// false. For example, a lone StoneDemon handler with a SoilSpikes effect returns false.
        /// Spells not listed in the switch fall through to false.
        /// </summary>
        public bool GetEffectEnabled(Tile_AreaEffect effect)
        {
            if (m_activeEffectHandlers.Count == 1)
            {
                AreaEffectHandler handler = m_activeEffectHandlers[0];
                if (handler.Spell != null)
                {
                    switch (handler.Spell.Type)
                    {
                        case Spell.Spell_CurseOfTheUndead:
                        case Spell.Spell_AcidCloud:
                            return true;
                        case Spell.Spell_StoneDemon:
                        case Spell.Spell_Oxymora:
                            return effect.Type != Spell.Spell_SoilSpikes && effect.Type != Spell.Spell_PetrifyingPrison;
                        case Spell.Spell_SoilSpikes:
                        case Spell.Spell_PetrifyingPrison:
                            return effect.Type != Spell.Spell_StoneDemon && effect.Type != Spell.Spell_Oxymora;
                    }
                }
                else if (handler.HasDeployed)
                {
                    // A lone handler that has deployed but has no spell is dropped, which empties
                    // the list.
                    m_activeEffectHandlers.Clear();
                    return false;
                }
            }
            else if (m_activeEffectHandlers.Count > 1)
            {
                return true;
            }

            return false;
        }

        private void SetVFXActive(bool enable)
        {
            m_displayEffect.SetActive(enable);
        }

        public void SetTileAreaEffectActive(bool enable)
        {
            if (m_outsideTileAreaEffect == null)
            {
                return;
            }

            // Only the first ParticleSystem found under the outside-area object is driven, and
            // Play(true) and Stop(true) include its children.
            var particle = m_outsideTileAreaEffect.GetComponentInChildren<ParticleSystem>();
            if (particle == null)
            {
                return;
            }

            if (enable)
            {
                particle.Play(true);
            }
            else
            {
                particle.Stop(true);
            }
        }

        public void SetTilePropsActive()
        {
            // Props are left as they are on any platform whose flags include PC. Other platforms
            // have TileControl apply this tile's template.
            if (BitwiseExtensions.ContainsFlag(GameControl.Instance.Platform.Type, PlatformTarget.PC))
            {
                return;
            }

            TileControl.Instance?.SetTilePropsActive(this);
        }
        #endregion
    }
}
