/*
 * Drives the local player each frame by pumping the wand input manager and aim, then either moving
 * a dragged spell slot (when no wand exists) or keeping the tracked collider clamped to the
 * current tile area and highlighting the tile under the aim ray for tile spells. Awake picks the
 * context (lobby or basement, EULA, match scene, workshop), and Start initialises aim, movement,
 * fade, input method and tile rotation. m_insideTileArea is shared state: it changes only on
 * tile-area transitions and gates most input handlers. Countdown and pause events lock and unlock
 * input through ToggleInputActive, and SetInputListener registers one context-specific listener
 * with the input manager.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Pickup;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Utils;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI.HUD;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.Wand;
using Assets.Scripts.WandsInput;
using HighlightingSystem;
using UnityEngine;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Sound;
using Assets.Scripts.UI;
using Assets.Scripts.Controllers;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// IsPaused is written by OnPause, which is subscribed to the match pause event while the
    /// component is enabled.
    /// </summary>
    public class PlayerControl : PlayerBase, IPauseObject
    {
        /// <summary>
        /// Layers hit by the 50-unit aim raycast in TrackTileHit; a hit still counts as a tile only
        /// if its collider sits on the "Teleport" layer.
        /// </summary>
        public LayerMask m_teleportMask;

        /// <summary>
        /// On position-tracking platforms this collider follows the player position every frame and
        /// is clamped into the tile area; UpdateObjectLayer gives it the same layer as the player.
        /// </summary>
        [SerializeField] 
        private Transform m_colliderTf;

        [SerializeField]
        private StatsHandler m_statsHandler;
        public StatsHandler StatsHandler => m_statsHandler;
        [SerializeField]
        private StatsHandlerController m_statsHandlerController;
        public StatsHandlerController StatsHandlerController => m_statsHandlerController;

        private const float RotationDuration = 0.1f;
        /// <summary>
        /// Degrees per left or right turn in RotateTowards; a back turn uses twice this, 180.
        /// </summary>
        private const float RotationStep = 90f;

        private bool m_blockInput;

        private Vector3 m_teleportStartPosition;
        private Vector3 m_teleportEndPosition;
        private Vector3 m_dragPoint;

        private float m_teleportDistance;
        private float m_teleportAcceleration;
        /// <summary>
        /// Time.time of the last accepted RotateTowards call; with RotationLockTime of 0.5 s, a
        /// request at 10.3 s after one at 10.0 s is ignored.
        /// </summary>
        private float m_rotationLockTimer;
        
        private const float RotationLockTime = .5f;

        private PickupBase m_currentPickup;
        /// <summary>
        /// The Interactable currently under the aim ray; it takes precedence over
        /// m_spellSelectInteractObj, which is only looked up when the hit has no Interactable.
        /// </summary>
        private Interactable m_highlightedInteractObj;
        private InteractObject m_spellSelectInteractObj;

        public Wielder Wielder { get; set; }

        private HurtSfxHandler m_sfxHandler;
        /// <summary>
        /// Looked up in children on first use and cached; if none exists, the lookup repeats on
        /// every access.
        /// </summary>
        public HurtSfxHandler SfxHandler
        {
            get
            {
                if (m_sfxHandler == null)
                {
                    m_sfxHandler = GetComponentInChildren<HurtSfxHandler>();
                }
                return m_sfxHandler;
            }
        }

        private Highlighter m_highlighter;
        public Highlighter Highlighter
        {
            get
            {
                if (m_highlighter == null)
                {
                    m_highlighter = GetComponentInChildren<Highlighter>();
                }
                return m_highlighter;
            }
        }

        private WandsInputManager m_inputManager;

        /// <summary>
        /// Created lazily around Aim, so the first caller builds the manager, even if that caller
        /// is OnDisable.
        /// </summary>
        public WandsInputManager WandsInputManager
        {
            get
            {
                if (m_inputManager == null)
                {
                    m_inputManager = new WandsInputManager(Aim);
                }
                return m_inputManager;
            }
        }

        public PlayerWand PlayerWand { get; private set; }
        public Tile HighlightedTile { get; protected set; }
        public bool IsPaused { get; set; }
        
        public bool InputLocked { get; private set; }

        private Transform m_controllerObject;

        /// <summary>
        /// SpellSlot under the aim that may be dragged; set in TrackInteractObjects and cleared
        /// whenever the looked-at object changes.
        /// </summary>
        private SpellSlot m_dragObject;
        private Transform m_dragPlane;
        /// <summary>
        /// Camera pivot rotation when the drag began; HandleDrag skips updates for an Enabled slot
        /// while the aim pivot rotation still equals it.
        /// </summary>
        private Quaternion m_dragObjectstartRot;
        /// <summary>
        /// Unlocked wand slot within 0.15 of the last drag point, refreshed by each successful
        /// drag-plane raycast and handed to EndDrag.
        /// </summary>
        private WandSlot m_closestSlot;
        /// <summary>
        /// Spell to return to when teleport is deselected; HighlightSpellSlot also writes it while
        /// teleport is active.
        /// </summary>
        private SpellBase m_prevActiveSpell;

        /// <summary>
        /// Assigned in Start to the single "Water" layer bit, so drag-plane surfaces must be on
        /// that layer.
        /// </summary>
        private LayerMask m_dragLayerMask;

        public bool IsDragEnabled { get; private set; }
        
        public Transform ColliderTf { get { return m_colliderTf; } }
        
        public Transform CameraPivotTransform { get { return Aim.HeadSyncTransform; } }

        private IInputListener m_inputListener;

        /// <summary>
        /// Starts true; it flips only on transitions in Update or through MarkAsInsideTileArea, so
        /// enter and exit handlers run once per crossing.
        /// </summary>
        private bool m_insideTileArea = true;
        
        private WandController m_wand;
        public WandController Wand
        {
            get
            {
                if(m_wand == null)
                {
                    m_wand = gameObject.GetComponentInChildren<WandController>();
                }
                return m_wand;
            }      
        }

        /// <summary>
        /// Set only by the fallback branch of Awake; every other branch clears it.
        /// </summary>
        public static PlayerControl InstanceInWorkshop { get; private set; }

        /// <summary>
        /// Exists only in the workshop branch on tracking platforms; otherwise it stays null and
        /// StartDummySync does nothing.
        /// </summary>
        private PlayerMirrorSync m_mirrorSync;
        /// <summary>
        /// Seconds the recenter input has been held, reset after a recenter or by
        /// ResetRecenterPlayer.
        /// </summary>
        private float m_currentRecenterHoldTime;

        /// <summary>
        /// Subscriptions here are mirrored in OnDisable; the global AudioListener is switched off
        /// while this player is enabled.
        /// </summary>
        private void OnEnable()
        {
            PauseController.OnMatchPaused += OnPause;
            GameControl.Instance.AudioListener.enabled = false;

            CountdownHandler.OnCountdownStart += OnCountdownStart;
            CountdownHandler.OnCountdownEnd += OnCountdownEnd;
        }

        /// <summary>
        /// Clears the camera grayscale and unregisters the input listener and events; CancelInvoke
        /// drops any pending Invoke calls on this component.
        /// </summary>
        private void OnDisable()
        {
            TileAreaController.Instance.ResetGrayscale(Aim.Camera);
            WandsInputManager.StopListening(m_inputListener);
            PauseController.OnMatchPaused -= OnPause;

            CountdownHandler.OnCountdownStart -= OnCountdownStart;
            CountdownHandler.OnCountdownEnd -= OnCountdownEnd;
            CancelInvoke();
        }

        /// <summary>
        /// Branch order matters: lobby or basement wins over the EULA scene, which wins over a
        /// match scene; only when none applies is this treated as the workshop player.
        /// </summary>
        private void Awake()
        {
            if(PunSingleton<LobbyManager>.Instance != null || GameControl.InBasement)
            {
                PlayerManager.Instance.PlayerSpawned(this);
                InstanceInWorkshop = null;
            }
            else if(MonoSingleton<EulaController>.Instance != null)
            {
                InstanceInWorkshop = null;
            }
            else if(PunSingleton<SceneControl>.Instance != null)
            {
                PlayerManager.Instance.PlayerSpawned(this);
                InstanceInWorkshop = null;
                // A match player starts with input locked; OnCountdownEnd unlocks it.
                ToggleInputActive(false);
            }
            else
            {
                InstanceInWorkshop = this;

                if (GameControl.Instance.Platform.AllowsPositionTracking)
                {
                    m_mirrorSync = gameObject.AddComponent<PlayerMirrorSync>();
                }
            }
        }

        /// <summary>
        /// Movement may be null here, which is why its calls use null-conditionals; the screen
        /// fades in from black over 0.75 s.
        /// </summary>
        private void Start()
        {
            m_dragLayerMask = 1 << LayerMask.NameToLayer("Water");
            
            Aim.AimStart();
            Movement?.MovementStart();
            FadeHandler.Instance.FadeIn(.75f, true, Color.black);
            
            WandsInputManager.SetInputMethod();
            
            MatchTileRotation();
            MonoSingleton<EulaController>.Instance?.EulaStart(this);

            if (SfxHandler != null)
            {
                // Hands the hurt sound handler the wielder, which must already be assigned before
                // Start runs.
                SfxHandler.m_wielder = Wielder;
            }
        }

        /// <summary>
        /// Locks input for the countdown and, in a match scene, puts the player back at its start
        /// position.
        /// </summary>
        private void OnCountdownStart()
        {
            ToggleInputActive(false);

            if (PunSingleton<SceneControl>.Instance != null)
            {
                Movement.ResetPosition();
            }
        }

        private void OnCountdownEnd()
        {
            // Input is re-enabled only in a match scene; elsewhere the countdown end leaves it
            // locked.
            ToggleInputActive(PunSingleton<SceneControl>.Instance != null);

            if (PunSingleton<SceneControl>.Instance != null)
            {
                Movement.ResetPosition();
            }
        }

        /// <summary>
        /// Turns the camera pivot by the signed shortest yaw to the current tile; player yaw 350°
        /// and tile yaw 10° give DeltaAngle 20°, not -340°.
        /// </summary>
        public void MatchTileRotation()
        {
            if (Movement?.GetCurrentTile() != null)
            {
                StartCoroutine(Rotate(Mathf.DeltaAngle(transform.eulerAngles.y, Movement.GetCurrentTile().transform.eulerAngles.y)));
            }
            PunSingleton<TileManager>.Instance?.SetStartingTilesRotation();
        }

        public void StartDummySync(DummyMovement dummyMovement)
        {
            m_mirrorSync?.StartDummySync(dummyMovement);
        }

        /// <summary>
        /// Passes onlySpellInput = true, so pausing toggles teleport and spell casting but leaves
        /// the input manager's own lock unchanged.
        /// </summary>
        public void OnPause(bool pause)
        {
            IsPaused = pause;
            ToggleInputActive(!pause, true);
        }

        /// <summary>
        /// Restores the player's layer and frees the tile it stood on in the tile manager.
        /// </summary>
        public void OnPlayerDisconnected()
        {
            ResetObjectLayer();

            PunSingleton<TileManager>.Instance?.OccupyTile(Movement.GetCurrentTile(), false);
        }

        /// <summary>
        /// In the editor the object is renamed by wielder index (index 2 gives
        /// "PlayerController02"); the layer is the one named "Player" plus the index, such as
        /// "Player1".
        /// </summary>
        public void ResetObjectLayer()
        {
            if (Application.isEditor)
            {
                gameObject.name = "PlayerController0" + (Wielder != null ? Wielder.GetIndex() : 0);
            }

            if (Wielder != null)
            {
                UpdateObjectLayer(LayerMask.NameToLayer(string.Format("Player{0}", Wielder.GetIndex())));
            }
        }

        /// <summary>
        /// Adds the current layer's bit back to the aim hit mask if it is missing, then subtracts
        /// the new layer's bit, so the aim ray stops hitting the player's own layer; moving from
        /// layer 8 to 9 re-adds bit 8 and subtracts bit 9.
        /// </summary>
        private void UpdateObjectLayer(int layer)
        {
            if ((int)Aim.m_aimHitMask != (Aim.m_aimHitMask | (1 << gameObject.layer)))
            {
                Aim.m_aimHitMask += 1 << gameObject.layer;
            }
            Aim.m_aimHitMask -= 1 << layer;
            gameObject.layer = layer;

            if (m_colliderTf != null)
            {
                m_colliderTf.gameObject.layer = layer;
            }
        }

        /// <summary>
        /// Input and aim update before anything else; without a wand, only drag handling runs and
        /// the tile-area and highlight logic is skipped.
        /// </summary>
        private void Update()
        {
            WandsInputManager.Update();
            Aim.UpdateAim();

            if (Wand == null)
            {
                HandleDrag();
                return;
            }

            // On tracking platforms the collider follows the real player position; clamping is
            // skipped during a teleport so the move is not pulled back.
            if (GameControl.Instance.Platform.AllowsPositionTracking && m_colliderTf != null)
            {
                m_colliderTf.position = Movement.GetPlayerPosition();

                var currentTile = Movement.GetCurrentTile();
                if (!Wielder.Teleport.IsTeleporting && currentTile != null)
                {
                    if (TileAreaController.Instance.IsInsideTileArea(m_colliderTf.position, currentTile))
                    {
                        if (!m_insideTileArea)
                        {
                            m_insideTileArea = true;
                            OnTileAreaEnter();
                        }
                    }
                    else
                    {
                        // Pulls the collider back inside the area around the current tile's
                        // position before raising the exit event.
                        m_colliderTf.position = TileAreaController.Instance.GetPositionInsideTileArea(m_colliderTf.position, currentTile.transform.position);

                        if (m_insideTileArea)
                        {
                            m_insideTileArea = false;
                            OnTileAreaExit();
                        }
                    }
                }
            }

            // Tile highlighting pauses while a HUD menu is open; otherwise it runs only for tile
            // spells when no teleport is in progress, and any stale highlight is cleared.
            if (!HUD.Instance.GetAnyMenuOpen())
            {
                if (Wand.ActiveSpell is ITileSpell && !Wielder.Teleport.IsTeleporting)
                {
                    TrackTileHit();
                }
                else if (HighlightedTile != null)
                {
                    ResetHighlightedTile();
                }
            }
            
            Wand.UI.UpdateWandUI();
        }

        /// <summary>
        /// Clears the hold time and empties the recenter reticle, for when the recenter input is
        /// released.
        /// </summary>
        public void ResetRecenterPlayer()
        {
            m_currentRecenterHoldTime = 0;
            Aim.FillRecenterReticle(0);
        }
        /// <summary>
        /// Adds frame time while held and fills the reticle as hold time over 1 s; after more than
        /// 1 s (about 61 frames at 60 fps) it recenters, which resets the timer.
        /// </summary>
        public void TryRecenterPlayer()
        {
            if (!GameControl.Instance.Platform.AllowsPositionTracking)
            {
                return;
            }

            m_currentRecenterHoldTime += Time.deltaTime;
            Aim.FillRecenterReticle(m_currentRecenterHoldTime / 1f);

            if (m_currentRecenterHoldTime > 1f)
            {
                RecenterPlayer();
            }
        }

        /// <summary>
        /// Places the pivot at the tile position minus the horizontal offset between pivot and
        /// CameraPivotTransform's parent; if that parent is 0.3 m right of the pivot, the pivot
        /// lands 0.3 m left of the tile, at the tile's height.
        /// </summary>
        public void RecenterPlayer()
        {
            var diff = CameraPivotTransform.parent.position - Aim.GetCameraPivot().position;
            diff.y = 0;
            Aim.GetCameraPivot().position = Movement.GetCurrentTile().transform.position - diff;

            m_currentRecenterHoldTime = 0;
        }
        
        /// <summary>
        /// Leaving the area grays the view, shows the tile's area effect, hides an open wand UI
        /// that is not mid-scale, stops haptics and aborts the active spell.
        /// </summary>
        private void OnTileAreaExit()
        {
            TileAreaController.Instance.ActivateGrayscale(Aim.Camera);
            Tile tile = Movement.GetCurrentTile();
            if (tile != null)
            {
                tile.SetTileAreaEffectActive(true);
            }

            if(Wand == null)
            {
                return;
            }
            
            if (Wand.UI.IsActive && !Wand.UI.IsScaling)
            {
                Wand.UI.ToggleUI(false, false, true, true);
            }
            
            GameControl.Instance.Platform.CancelHaptics();
            Wielder.Wand.ActiveSpell.AbortSpellCasting(false, true);
        }

        /// <summary>
        /// Reverses the visual part of OnTileAreaExit; the wand UI and spell are not restored here.
        /// </summary>
        private void OnTileAreaEnter()
        {
            TileAreaController.Instance.DeactivateGrayscale(Aim.Camera);
            Tile tile = Movement.GetCurrentTile();

            if (tile != null)
            {
                tile.SetTileAreaEffectActive(false);
            }
        }

        /// <summary>
        /// Forces the inside state and enter effects without waiting for Update to detect a
        /// transition.
        /// </summary>
        public void MarkAsInsideTileArea()
        {
            m_insideTileArea = true;
            OnTileAreaEnter();
        }

        /// <summary>
        /// Returns true only when a HUD menu was actually open and closed, and false when there is
        /// no HUD.
        /// </summary>
        public bool CloseMenus()
        {
            if (HUD.Instance == null)
            {
                return false;
            }

            var wasMenuOpen = false;
            if (HUD.Instance.IsMenuActive)
            {
                HUD.Instance.ToggleMenuActive(false);
                wasMenuOpen = true;
            }

            return wasMenuOpen;
        }

        /// <summary>
        /// A null argument reuses the stored PlayerWand, and the call returns only if both are
        /// null; the teleport spell is excluded from the loadout, and relics come back through the
        /// out argument.
        /// </summary>
        public void UpdateLoadout(PlayerWand playerWand)
        {
            if (playerWand == null && PlayerWand == null)
            {
                return;
            }

            PlayerWand = playerWand != null ? playerWand : PlayerWand;
            PlayerWand.UpdateLoadout(out Wand.m_relics, Wand.m_availableSpells.Where(x => x.Type != Spell.Spell_Teleport).ToArray());
            foreach (var spell in Wand.m_availableSpells)
            {
                // Reparents each spell's charge effects to the player wand so they follow it.
                var charges = spell.GetComponentsInChildren<WandChargeEffect>();
                foreach (var charge in charges)
                {
                    charge.SetWandParent(PlayerWand.transform);
                }
            }
        }

        public void ChangeWandLoadout()
        {
            if(Wand == null)
            {
                return;
            }

            // Relic highlight index 0 is used for Point input and 1 for any other wand input.
            Wand.UpdateRelicHighlight(Wand.WandInput == WandInput.Point ? 0 : 1);
            Wand.ChangeLoadout(WandManager.ActiveWandIndex);
        }

        /// <summary>
        /// ToggleInputActive(false) locks teleport, the input manager and spell casting;
        /// ToggleInputActive(false, true) locks teleport and casting but keeps the manager's
        /// current lock.
        /// </summary>
        public void ToggleInputActive(bool active, bool onlySpellInput = false)
        {
            Wielder?.SetTeleportActive(active);
            WandsInputManager.InputLocked = onlySpellInput ? WandsInputManager.InputLocked : !active;

            if (Wand != null)
            {
                Wand.SpellCastingLocked = !active;
            }
        }

        /// <summary>
        /// The tile spell is told about the cleared highlight before the tile is unhighlighted, and
        /// the teleport sound fades with no target.
        /// </summary>
        public void ResetHighlightedTile()
        {
            if (HighlightedTile == null) return;

            if (Wand.ActiveSpell is ITileSpell)
            {
                (Wand.ActiveSpell as ITileSpell).GetHighlightTile(null);
            }

            PunSingleton<SceneControl>.Instance?.TeleportSfx.FadeSound(null);
            HighlightedTile.SetHighlighted(false);
            HighlightedTile = null;
        }

        /// <summary>
        /// Callers set HighlightedTile to a non-null tile first; the tile spell, the tile and the
        /// teleport sound all receive it.
        /// </summary>
        private void SetTileHighlighted()
        {
            if (Wand.ActiveSpell is ITileSpell)
            {
                (Wand.ActiveSpell as ITileSpell).GetHighlightTile(HighlightedTile);
            }
            HighlightedTile.SetHighlighted(true);
            PunSingleton<SceneControl>.Instance?.TeleportSfx.FadeSound(HighlightedTile.transform);
        }

        /// <summary>
        /// Forgets both looked-at objects without their exit callbacks, unlike NullInteractObject.
        /// </summary>
        public void NullHighlightObject()
        {
            m_highlightedInteractObj = null;
            m_spellSelectInteractObj = null;
        }

        /// <summary>
        /// Raycasts 50 units on the teleport mask; hitting a different collider than the
        /// highlighted tile's clears the highlight for this frame, and the new tile is picked up on
        /// the next call.
        /// </summary>
        public void TrackTileHit()
        {
            RaycastHit hit;
            if(Physics.Raycast(Aim.AimRay, out hit, 50f, m_teleportMask))
            {
                if(HighlightedTile != null)
                {
                    if(HighlightedTile.TeleportCollider.transform != hit.transform)
                    {
                        ResetHighlightedTile();
                        return;
                    }
                    else
                    {
                        if(!HighlightedTile.IsHighlighted)
                        {
                            SetTileHighlighted();
                        }
                    }
                }
                else
                {
                    // Only colliders on the "Teleport" layer start a highlight; HighlightedTile
                    // stays null if the hit has no Tile parent.
                    if (hit.collider.gameObject.layer.Equals(LayerMask.NameToLayer("Teleport")))
                    {
                        HighlightedTile = hit.collider.GetComponentInParent<Tile>();
                        if (HighlightedTile != null)
                        {
                            if (!HighlightedTile.IsHighlighted)
                            {
                                SetTileHighlighted();
                            }
                        }
                    }
                }
            }
            else if(HighlightedTile != null)
            {
                ResetHighlightedTile();
            }
        }

        /// <summary>
        /// Returns the looked-at object's transform or null; while the wand is casting it clears
        /// both targets, and while dragging it returns null without touching them.
        /// </summary>
        public Transform TrackInteractObjects()
        {
            if (Wand != null && Wand.ActiveSpell != null && Wand.Casting)
            {
                NullInteractObject();
                return null;
            }

            if (IsDragEnabled) return null;

            RaycastHit hit;
            Ray ray = Aim.AimRay;
            // Raycasts 15 units against the InteractObj and UI layers, then searches for an
            // Interactable on the collider, then its parents, then its children.
            if (Physics.Raycast(ray, out hit, 15f, (1 << LayerMask.NameToLayer("InteractObj")) | (1 << LayerMask.NameToLayer("UI"))))
            {
                Interactable interactObj = hit.collider.GetComponent<Interactable>();

                if (interactObj == null)
                {
                    interactObj = hit.collider.GetComponentInParent<Interactable>();
                    if(interactObj == null)
                    {
                        interactObj = hit.collider.GetComponentInChildren<Interactable>();
                    }
                }

                if (interactObj == null)
                {
                    // The fallback InteractObject is only looked for on the hit collider itself.
                    InteractObject spellSelectInteractObj = hit.collider.GetComponent<InteractObject>();

                    // Looking from an Interactable to a spell-select object exits the Interactable
                    // and drops the drag candidate.
                    if (spellSelectInteractObj != null && m_highlightedInteractObj != null)
                    {
                        m_highlightedInteractObj.LookExit();
                        m_highlightedInteractObj = null;
                        m_dragObject = null;
                    }

                    if (spellSelectInteractObj != m_spellSelectInteractObj && m_spellSelectInteractObj != null)
                    {
                        m_spellSelectInteractObj.OnLookExit();
                    }

                    m_spellSelectInteractObj = spellSelectInteractObj;
                    if (m_spellSelectInteractObj == null)
                    {
                        // Returns null here, and an Interactable highlighted earlier is left as it
                        // was.
                        return m_spellSelectInteractObj != null ? m_spellSelectInteractObj.transform : null;
                    }
                    else
                    {
                        // Runs on every frame the same spell-select object stays under the ray, so
                        // OnLookEnter fires repeatedly, not just on first look.
                        Aim.SetAimDistance(hit.point);
                        m_spellSelectInteractObj.OnLookEnter();
                    }
                }
                else
                {
                    // A new Interactable exits the old one and drops the drag candidate; the same
                    // one returns at once, so LookEnter fires only when the target changes.
                    if (interactObj != m_highlightedInteractObj && m_highlightedInteractObj != null)
                    {
                        m_highlightedInteractObj.LookExit();
                        m_dragObject = null;
                    }
                    else if (interactObj == m_highlightedInteractObj)
                    {
                        return m_highlightedInteractObj.transform;
                    }

                    m_highlightedInteractObj = interactObj;
                    if (m_highlightedInteractObj == null)
                    {
                        m_dragObject = null;
                        return m_highlightedInteractObj != null ? m_highlightedInteractObj.transform : null;
                    }
                    else
                    {
                        Aim.SetAimDistance(hit.point);
                        m_highlightedInteractObj.LookEnter();
                    }

                    // Only a SpellSlot that is not look-locked becomes the drag candidate.
                    var spellSlot = m_highlightedInteractObj.GetComponent<SpellSlot>();
                    if (spellSlot != null && !m_highlightedInteractObj.LookLocked)
                    {
                        m_dragObject = spellSlot;
                    }
                }
            }
            else
            {
                // A miss drops the drag candidate and exits whichever targets were set.
                if (m_highlightedInteractObj != null || m_spellSelectInteractObj != null)
                {
                    m_dragObject = null;
                    NullInteractObject();
                }
            }

            if (m_highlightedInteractObj != null)
            {
                return m_highlightedInteractObj.transform;
            }
            else if (m_spellSelectInteractObj != null)
            {
                return m_spellSelectInteractObj.transform;
            }

            return null;
        }

        /// <summary>
        /// Calls each exit callback before clearing the reference, so targets see the end of the
        /// look.
        /// </summary>
        public void NullInteractObject()
        {
            if (m_highlightedInteractObj != null)
            {
                m_highlightedInteractObj.LookExit();
                m_highlightedInteractObj = null;
            }

            if (m_spellSelectInteractObj != null)
            {
                m_spellSelectInteractObj.OnLookExit();
                m_spellSelectInteractObj = null;
            }
        }

        /// <summary>
        /// Starts a drag only for an unlocked candidate when the aim ray reaches a drag plane; the
        /// slot's rotation is the plane's forward look rotation tilted 270° on x.
        /// </summary>
        public void EnableDrag()
        {
            if (IsDragEnabled) return;
            if (m_dragObject == null || m_dragObject.m_behaviourState == SlotState.Locked)
            {
                return;
            }

            if(!TryRaycastToDragPlane())
            {
                return;
            }

            IsDragEnabled = true;
            m_dragObject.BeginDrag(m_dragPoint, Quaternion.Euler(Quaternion.LookRotation(m_dragPlane.forward).eulerAngles + new Vector3(270f, 0, 0)));
            m_dragObjectstartRot = Aim.GetCameraPivot().rotation;
        }

        /// <summary>
        /// Drops the slot into the closest wand slot found, which may be null, and clears that
        /// slot.
        /// </summary>
        public void DisableDrag()
        {
            if (!IsDragEnabled) return;
            if (m_dragObject == null || m_dragObject.m_behaviourState == SlotState.Locked) return;
            
            IsDragEnabled = false;
            m_dragObject.EndDrag(m_closestSlot);
            m_closestSlot = null;
        }

        /// <summary>
        /// Raycasts 10 units on the drag mask and sets the point 0.025 below the hit; on a miss
        /// only m_dragPlane is cleared, so the last point and closest slot remain.
        /// </summary>
        public bool TryRaycastToDragPlane()
        {
            RaycastHit hit;
            if (Physics.Raycast(Aim.AimRay, out hit, 10f, m_dragLayerMask))
            {
                m_dragPoint = hit.point + (Vector3.up * -.025f);
                m_dragPlane = hit.transform;
                m_closestSlot = CloseToWandSlot(m_dragPoint);
                return true;
            }

            m_dragPlane = null;
            return false;   
        }

        /// <summary>
        /// The 0.15 limit decides the match, since the starting best of 1 is looser; distances 0.12
        /// and 0.08 pick the second slot, 0.2 picks none, and locked slots are skipped.
        /// </summary>
        private WandSlot CloseToWandSlot(Vector3 point)
        {
            WandSlot closestSlot = null;
            float shortestDistance = 1f;
            foreach (var slot in SpellSelectUI.Instance.WandSlots)
            {
                WandSlot wandSlot = slot.Key;
                float distance = Vector3.Distance(wandSlot.m_dragPlanePoint, point);
                if (wandSlot.m_behaviourState != SlotState.Locked && distance < .15f && distance < shortestDistance)
                {
                    closestSlot = wandSlot;
                    shortestDistance = distance;
                }
            }
            return closestSlot;
        }

        /// <summary>
        /// Called only from Update when there is no wand; it skips locked slots and Enabled slots
        /// whose aim pivot has not turned since the drag began, then snaps to a nearby slot or
        /// follows the plane.
        /// </summary>
        private void HandleDrag()
        {
            if (!IsDragEnabled || m_dragObject.m_behaviourState == SlotState.Locked || 
                (m_dragObject.m_behaviourState == SlotState.Enabled && m_dragObjectstartRot == Aim.AimPivotTransform.rotation)) return;

            if (TryRaycastToDragPlane())
            {
                if (m_closestSlot != null)
                {
                    m_dragObject.SnapToSlot(m_closestSlot);
                }
                else
                {
                    m_dragObject.Drag(m_dragPoint, Quaternion.Euler(Quaternion.LookRotation(m_dragPlane.forward).eulerAngles + new Vector3(270f, 0, 0)));
                }
            }
        }

        /// <summary>
        /// t grows by ten times frame time, so a turn takes about 0.1 s; Vector3.Slerp clamps t,
        /// and each step rotates by the gap between the actual yaw and the interpolated yaw.
        /// </summary>
        private IEnumerator Rotate(float angle)
        {
            var from = Aim.GetCameraPivot().eulerAngles;
            var to = from + Vector3.up * angle;

            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * 10;
                float current = Aim.GetCameraPivot().eulerAngles.y;
                float next = Vector3.Slerp(from, to, t).y;

                float angleToRotate = Mathf.DeltaAngle(current, next);
                if (GameControl.Instance.Platform.AllowsPositionTracking)
                {
                    // With tracking, the pivot turns around the head position so the player's spot
                    // in the world stays fixed; otherwise it spins in place about world up.
                    Aim.GetCameraPivot().RotateAround(CameraPivotTransform.position, Vector3.up, angleToRotate);
                }
                else
                {
                    Aim.GetCameraPivot().Rotate(0, angleToRotate, 0, Space.World);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Checked in order lobby, workshop, main menu, then match as the default; the chosen
        /// listener is registered with the input manager.
        /// </summary>
        public void SetInputListener()
        {
            if (PunSingleton<LobbyManager>.Instance != null)
            {
                m_inputListener = new LobbyInputListener(this);
            }
            else if (GameControl.InWorkshop)
            {
                m_inputListener = new WorkshopInputListener(this);
            }
            else if (GameControl.InMainMenu)
            {
                m_inputListener = new EulaInputListener(MonoSingleton<EulaController>.Instance);
            }
            else
            {
                m_inputListener = new MatchInputListener(this);
            }

            WandsInputManager.StartListening(m_inputListener);
        }

        /// <summary>
        /// Returns false when nothing is highlighted or interaction is locked; setToNull forgets
        /// the object after Interact without calling LookExit.
        /// </summary>
        public bool TryInteractWithObject(bool setToNull = false)
        {
            if(m_highlightedInteractObj == null || m_highlightedInteractObj.InteractionLocked)
            {
                return false;
            }

            m_highlightedInteractObj.Interact();

            if(setToNull)
            {
                m_highlightedInteractObj = null;
            }

            return true;
        }

        /// <summary>
        /// Besides the global system menu handling, a wand's UI is reset and its active spell
        /// aborted.
        /// </summary>
        public void OnSystemMenuPress()
        {
            GameControl.Instance.OnSystemMenuPress();

            if(Wand == null)
            {
                return;
            }

            Wand.UI.ResetUI();
            Wand.ActiveSpell.AbortSpellCasting(false, true);
        }

        public void ToggleSpellSelectionUi()
        {
            if(!m_insideTileArea)
            {
                return;
            }

            // Flips the wand UI state; with no wand or UI the expression becomes false, which
            // requests closing.
            ToggleSpellSelectionUi(!Wand?.UI?.IsActive ?? false);
        }

        public void ToggleSpellSelectionUi(bool active, bool selectHighlightedRadialElement = true)
        {
            if(!m_insideTileArea)
            {
                return;
            }

            if (active)
            {
                // Opening closes HUD menus only when the active spell is known and not active; a
                // missing wand or spell leaves menus open.
                if (!Wand?.ActiveSpell?.IsActive ?? false)
                {
                    CloseMenus();
                }
            }

            Wand?.UI?.ToggleUI(active, selectHighlightedRadialElement, true, true);
        }

        public void InteractWithWand(InputState inputState)
        {
            if(!m_insideTileArea)
            {
                return;
            }

            // Primary wand input is ignored outside the tile area.
            Wand.OnPrimaryInput(inputState);
        }

        /// <summary>
        /// The lock timer updates before the switch, so a rejected direction still blocks rotation
        /// for 0.5 s; Left is -90°, Right 90°, Back 180°.
        /// </summary>
        public void RotateTowards(RotationDirection direction)
        {
            if (m_rotationLockTimer + RotationLockTime > Time.time)
            {
                return;
            }
            m_rotationLockTimer = Time.time;

            float rotationAngle;
            switch (direction)
            {
                case RotationDirection.Left:
                    rotationAngle = -RotationStep;
                    break;
                case RotationDirection.Right:
                    rotationAngle = RotationStep;
                    break;
                case RotationDirection.Back:
                    rotationAngle = 2 * RotationStep;
                    break;
                default:
                    throw new NotImplementedException("RotationDirection not implemented: " + direction);
            }

            StartCoroutine(Rotate(rotationAngle)); 
        }

        public void SelectTeleport()
        {
            if(!m_insideTileArea)
            {
                return;
            }

            // Teleport selection needs the tile area, permission to teleport, no active spell and
            // no open wand UI that has finished scaling.
            if (!Wielder.CanTeleport) return;

            // Return if already teleporting
            if (Wand.ActiveSpell.IsActive) return;

            // Return if wand UI is active and not scaling
            if (Wand.UI.IsActive && !Wand.UI.IsScaling) return;
  
            // Only a non-teleport spell is remembered, so selecting teleport twice keeps the
            // original spell to return to.
            if (Wand.ActiveSpell.Type != Spell.Spell_Teleport)
            {
                m_prevActiveSpell = Wand.ActiveSpell;
            }

            // Select teleport
            Wand.SelectSpell(0, true);
        }

        public void DeSelectTeleport()
        {
            // Returns while a non-teleport spell is mid-cast; otherwise restores
            // m_prevActiveSpell, which stays null if nothing was ever stored.
            if (Wand.ActiveSpell.Type != Spell.Spell_Teleport && Wand.ActiveSpell.IsActive) return;

            // Select previous spell
            Wand.SelectSpell(m_prevActiveSpell, false);
        }

        /// <summary>
        /// A negative index means a swipe onto an empty slot: with teleport active the UI closes,
        /// otherwise the UI highlights that index and closes with its selection flag set.
        /// </summary>
        public void HighlightSpellSlot(int spellSlotIndex, bool selectSpell)
        {
            if(!m_insideTileArea || Wand == null)
            {
                return;
            }

            // Check for empty slot swipe
            if (spellSlotIndex < 0)
            {
                // Return if active teleport
                if (Wand.ActiveSpell.Type == Spell.Spell_Teleport)
                {
                    Wand.UI.ToggleUI(false, false, false, true);
                    return;
                }

                Wand.UI.HighlightSpellSlot(spellSlotIndex);
                Wand.UI.ToggleUI(false, true, false, true);
                return;
            }
            
            // Return if already teleporting or casting
            if (Wand.ActiveSpell.IsActive && Wand.ActiveSpell.Type != Spell.Spell_ChaosLeap) return;

            // Detect new slot
            Wand.UI.HighlightSpellSlot(spellSlotIndex);

            // Select next spell
            if (selectSpell)
            {
                // While teleport is selected, the highlighted spell is only stored, so
                // DeSelectTeleport switches to it later.
                if (Wand.ActiveSpell.Type == Spell.Spell_Teleport)
                {
                    m_prevActiveSpell =
                        (Wand.UI.HighlightedRelic as RadialElement_Spell).Spell;
                }
                else
                {
                    Wand.SelectSpell((Wand.UI.HighlightedRelic as RadialElement_Spell).Spell, false);
                }
            }

            // Show wand UI
            if (!Wand.UI.IsActive && !Wand.UI.IsScaling) Wand.UI.ToggleUI(true, false, false, false);
        }

        /// <summary>
        /// Only a match listener changes stats display: hand aiming shows the controller stats and
        /// hides the wand stats, Head shows only StatsHandler, and other inputs show both.
        /// </summary>
        public void UpdateStatsInput(AimInput aimInput)
        {
            if (!(m_inputListener is MatchInputListener))
            {
                return;
            }

            switch (aimInput)
            {
                case AimInput.LHand:
                case AimInput.RHand:
                    StatsHandler.gameObject.SetActive(false);
                    StatsHandlerController.gameObject.SetActive(true);
                    Wand?.UI?.DisableWandStatsObject();
                    break;
                default:
                    StatsHandler.gameObject.SetActive(true);
                    StatsHandlerController.gameObject.SetActive(aimInput != AimInput.Head);
                    break;
            }
        }
    }
}
