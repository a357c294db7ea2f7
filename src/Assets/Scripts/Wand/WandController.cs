using System.Collections.Generic;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.Relics;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Defense;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Wand
{
    [RequireComponent(typeof(AudioSource))]
    public class WandController : WandBase, IPauseObject
    {
        public WandInput WandInput { get; set; }

        public LayerMask m_hitMask;

        #region Pause
        public bool IsPaused { get; set; }
        #endregion

        #region Trajectory Vars
        [Header("Arch trajectory settings")]
        public GameObject m_trajectoryPrefab;
        public int m_numberOfArchPoints = 30;

        public List<Vector3> m_archPositions = new List<Vector3>();
        #endregion

        #region Spell Array & Relics
        public Spell_ArmorOfTheSun Armor { get; set; }
        public Spell_DevilsTwins Twins { get; set; }
        public Spell_EtherealForm Gas { get; set; }

        public List<SpellBase> m_availableSpells = new List<SpellBase>();
        public List<Relic> m_relics;

        // Int used by spectator to display correct relic
        public int ActiveSpellIndex { get; private set; }
        public bool ContainsArmor { get; private set; }
        #endregion

        private SpellBase m_activeSpell;
        private AudioSource m_audioSource;
        private readonly List<GameObject> m_dots = new List<GameObject>();

        public bool SpellCastingLocked { get; set; }

        /// <summary>
        /// Returns the spell casting audiosource;
        /// </summary>
        private AudioSource Source
        {
            get
            {
                if (m_audioSource == null)
                    m_audioSource = GetComponent<AudioSource>();
                return m_audioSource;
            }
        }

        /// <summary>
        /// Returns the value of the damage multiplier;
        /// </summary>
        public int DmgMp
        {
            // The damage multiplier is read from player property "G1" of the wielder's owner, as
            // an int.
            get { return (int)PlayerProperty.GetPlayerProperty("G1", Wielder.photonView.owner); }
        }

        /// <summary>
        /// Returns the aim position of the given wand;
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public Vector3 GetTipPosition(float offset = 0.0f)
        {
            if (Wielder != null && Wielder.Player != null)
                return Wielder.Player.Aim.GetWandOrigin(offset);

            // With no player, the tip falls back to 1.5 units above the wand.
            return transform.position + Vector3.up * 1.5f;
        }

        /// <summary>
        /// Returns the currently active spell;
        /// Resets to default spell if null;
        /// </summary>
        public SpellBase ActiveSpell
        {
            get
            {
                // Reading ActiveSpell can select a spell as a side effect, because a null active
                // spell triggers ResetActiveSpell.
                if (m_activeSpell == null)
                    ResetActiveSpell();
                return m_activeSpell;
            }
        }

        /// <summary>
        /// Returns true if a spell is casting;
        /// </summary>
        public bool Casting { get { return ActiveSpell != null && ActiveSpell.IsActive; } }

        #region Unity Events
        private void OnEnable()
        {
            PauseController.OnMatchPaused += OnPause;
            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchEnd += ResetActiveSpell;
                PunSingleton<SceneControl>.Instance.OnMatchReset += ResetWand;
            }
        }

        private void OnDisable()
        {
            PauseController.OnMatchPaused -= OnPause;
            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchEnd -= ResetActiveSpell;
                PunSingleton<SceneControl>.Instance.OnMatchReset -= ResetWand;
            }
        }

        private void Start()
        {
            // If networked client, skip local-only initiators;
            if (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal)
            {
                // Remote copies only collect the spells already under them. Selection, the dot
                // pool, HUD setup and analytics stay on the owning client.
                SpellBase[] spells = GetComponentsInChildren<SpellBase>();
                foreach (SpellBase spell in spells)
                    AddSpell(spell);
                return;
            }
            
            // Resets local active spell;
            ResetActiveSpell();

            // Hides WandUI (baking HUD elements like the cooldown inside it removes shadows for HUD elements that aren't cast by the main light)
            this.UI?.TryHideUI();

            // Creates trajectory pool for casters;
            InstantiateDotPool();

            // Sets Spell Analytics
            var spellLoadout = new Dictionary<string, object>();
            for (int i = 0; i < m_availableSpells.Count; i++)
            {
                if (m_availableSpells[i] == null)
                    continue;

                // Index 0 is the default spell and is left out of the analytics. For example, slot
                // 2 holding Spell_ArmorOfTheSun is logged as "Spell_2" with value "ArmorOfTheSun".
                if (i > 0) // null element is for default
                    spellLoadout.Add(string.Format("Spell_{0}", i), m_availableSpells[i].Type.ToString().Replace("Spell_", string.Empty));
            }

            // Setup icons at match start;
            this.UI?.SetupRelicIcons();

            // Activate player casting;
            this.Wielder?.Player?.ToggleInputActive(true);

            WandsAnalytics.RaiseAnalyticsEvent("Loadout", spellLoadout);
        }
        #endregion

        #region Input
        /// <summary>
        /// On receiving the Input from Wielder, casts spell; Networked
        /// </summary>
        /// <param name="inputState"></param>
        public void OnPrimaryInput(InputState inputState)
        {
            if (SpellCastingLocked)
                return;

            if (ActiveSpell == null)
                return;

            switch (inputState)
            {
                case InputState.Down:
                {
                    // CanCastSpell is checked only on press. Release and hold go straight to the
                    // active spell.
                    if(CanCastSpell())
                    {
                        Wielder.Player.TrackTileHit();
                        ActiveSpell.SpellPress();
                    }                    
                }
                break;
                    
                case InputState.Up:
                    ActiveSpell.SpellRelease();
                    break;

                case InputState.Hold:
                    ActiveSpell.SpellHold();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Parents the wand to the local player or the remote dummy on network instantiation;
        /// </summary>
        /// <param name="info"></param>
        public override void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            if (Wielder == null)
                return;

            // The wand is parented to the local player for the sending client's own copy, and to
            // the dummy on other clients.
            transform.SetParent(info.sender.isLocal ? Wielder.Player.transform : Wielder.Dummy.transform);
            transform.localPosition = Vector3.zero;

            if (!info.sender.isLocal && Wielder.Dummy != null)
                Wielder.Dummy.Wand = this;
        }

        /// <summary>
        /// Stores the pause state and aborts the active spell when paused;
        /// </summary>
        /// <param name="pause"></param>
        public void OnPause(bool pause)
        {
            // The pause state is stored only when there is an active spell.
            if (ActiveSpell == null)
                return;

            IsPaused = pause;

            if (pause)
                ActiveSpell.AbortSpellCasting(false, true);
        }
        
        /// <summary>
        /// Instantiates the Projection-dot prefab system;
        /// </summary>
        private void InstantiateDotPool()
        {
            // Start can run several times, since PunUpdateAvailableSpells invokes it, so an
            // existing pool is reused rather than duplicated.
            if (transform.RetrieveChild("ProjectorPool") != null)
                return;

            GameObject anchor = new GameObject("ProjectorPool");
            anchor.transform.SetParent(transform);

            for (int i = 0; i < this.m_numberOfArchPoints; i++)
            {
                GameObject dot;
                if (m_trajectoryPrefab != null)
                {
                    dot = Instantiate(m_trajectoryPrefab);
                }
                else
                {
                    dot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    dot.transform.localScale *= .1f;
                    // The fallback sphere is shrunk to a tenth and its collider removed, so the
                    // dots take no part in physics.
                    Destroy(dot.GetComponent<Collider>());
                }
                dot.transform.SetParent(anchor.transform);
                dot.SetActive(false);
                m_dots.Add(dot);
            }
        }

        /// <summary>
        /// Instantiates the Wand and initializes;
        /// </summary>
        /// <param name="wandId"></param>
        private void SpawnRelics(int wandId)
        {
            //Clear previous spells and relics
            PhotonView.Find(wandId)?.GetComponent<WandController>()?.ClearAllSpells();

            //Clear loadout if it was complete
            bool clearWandManager = false;

            // Instantiate spells from loadout
            for (int i = 0; i < 5; i++)
            {
                // Slot 0 is always Teleport. Slots 1 to 4 come from the wielder's current spells,
                // offset by one.
                Enums.Spell spellType = i == 0 ? Enums.Spell.Spell_Teleport : Wielder.m_currentSpells[i - 1];

                // Set for complete loadout here
                if (i == 0)
                {
                    // If WandManager holds a complete loadout, its spells override the wielder's
                    // and are copied back into m_currentSpells. Otherwise the wielder's spells are
                    // written into WandManager.
                    clearWandManager = !WandManager.GetLoadoutComplete();
                }
                else if (!clearWandManager)
                {
                    Enums.Spell wandSpell = WandManager.GetSpell(i);

                    if (wandSpell != Enums.Spell.None)
                    {
                        spellType = wandSpell;
                        Wielder.m_currentSpells[i - 1] = spellType;
                    }
                }

                if (spellType == Enums.Spell.None)
                    continue;

                if (clearWandManager)
                {
                    WandManager.SetSpell(i, spellType);
                }

                // Each spell receives the wand's view id and its slot index as instantiation data.
                object[] initData = new object[] { wandId, i };
                GameObject spell = NetworkUtils.Instantiate(spellType.ToString(), Vector3.zero, Quaternion.identity, 0, initData);

                AddSpell(spell.GetComponent<SpellBase>());

                // Offline, the spell is parented to the wand and initialized here with its slot
                // index.
                if (!NetworkUtils.ConnectedToGame)
                {
                    spell.transform.SetParent(transform);
                    spell.transform.localPosition = Vector3.zero;
                    spell.GetComponent<SpellBase>().Initialize(i);
                }
            }
        }

        /// <summary>
        /// Add spell to list of available spells; Called from Spell Constructor;
        /// </summary>
        /// <param name="spell"></param>
        public void AddSpell(SpellBase spell)
        {
            // Null and duplicate spells are ignored, so a spell collected twice is kept once.
            if (spell == null || m_availableSpells.Contains(spell)) return;

            m_availableSpells.Add(spell);

            // ContainsArmor latches: once true, it stays true for later spells.
            if(!ContainsArmor)
                ContainsArmor = spell.Type == Enums.Spell.Spell_ArmorOfTheSun;
        }

        /// <summary>
        /// Clear all spells from the Active Spells Array; Called from "ChangeLoadout";
        /// </summary>
        public void ClearAllSpells()
        {
            if (m_availableSpells.IsNullOrEmpty())
                return;

            for (int i = 0; i < m_availableSpells.Count; i++)
            {
                SpellBase spell = m_availableSpells[i];

                if (spell == null)
                    continue;

                // Type-specific effects are cleared before the spell is aborted and its network
                // object destroyed.
                if (spell is Spell_DevilsTwins)
                    (spell as Spell_DevilsTwins).ClearDuplicates();
                else if (spell is Tile_AreaEffect)
                    (spell as Tile_AreaEffect).RemoveActiveEffect(false);

                spell.AbortSpellCasting(true);
                spell.ResetSpellEffectors();
                NetworkUtils.DestroyObject(spell.photonView);
            }

            m_availableSpells.Clear();
        }

        /// <summary>
        /// Called when Loadout or Wand needs changing;
        /// </summary>
        public void ChangeLoadout(int wandIndex)
        {
            // Deactivate input during loadout change;
            Wielder.Player.ToggleInputActive(false);

            // Removes old Relics (called on change wand);
            UI.ResetRelics();

            WandManager.ActiveWandIndex = wandIndex;

            // If no spells passed in, instantiate default loadout;
            if(m_availableSpells.IsNullOrEmpty())
                SpawnRelics(photonView.viewID);

            // RPC to let all clients know to wait and initialize locally for spell wand casting; 
            // Execution order: PunUpdateAvailableSpells > PunSetActiveSpell;
            if (NetworkUtils.ConnectedToGame)
                photonView.RPC("PunUpdateAvailableSpells", PhotonTargets.AllBufferedViaServer);
            else PunUpdateAvailableSpells();
        }

        /// <summary>
        /// Called to force a wand initialization on all available clients;
        /// </summary>
        [PunRPC]
        void PunUpdateAvailableSpells()
        {
            // Start runs again 0.1 seconds later on each client.
            Invoke("Start", 0.1f);
        }

        #region Active Spell Utilities
        /// <summary>
        /// Changes Spell between primary and secondary;
        /// </summary>
        /// <param name="newSpell"></param>
        /// <param name="partial"></param>
        private void ChangeSpell(SpellBase newSpell, bool partial = false)
        {
            if (newSpell == null)
                return;

            // Wands owned by another client never change their active spell locally.
            if (NetworkUtils.ConnectedToGame && this.photonView.owner != null && !photonView.owner.isLocal)
                return;

            SpellBase prevSpell = m_activeSpell;
            m_activeSpell = newSpell;

            // A partial change skips OnSpellChange on the previous spell and skips the network
            // update.
            if (!partial && prevSpell != null)
                prevSpell.OnSpellChange();
            m_activeSpell.OnSpellSelect();

            // Send out the active spell to network or update it for offline game;
            if (!partial && NetworkUtils.ConnectedToGame)
                photonView.RPC("PunSetActiveSpell", PhotonTargets.Others, (int)m_activeSpell.Type);

            UpdateRelicHighlight(m_availableSpells.IndexOf(ActiveSpell));
        }

        /// <summary>
        /// Change the relic on the spectator;
        /// </summary>
        /// <param name="spellIndex"></param>
        [PunRPC]
        void PunSetActiveSpell(int spellIndex)
        {
            ActiveSpellIndex = spellIndex;
            PlayerManager.Instance.LocalSpectator?.UpdateActiveSpell(Wielder != null ? PlayerManager.Instance.AllWielders.IndexOf(Wielder) : -1, ActiveSpellIndex);
        }

        /// <summary>
        /// Called for changing damage multiplier via attack/bombs;
        /// </summary>
        public void SetDamageMultiplier(int value)
        {
            if (value == 0)
                value = 1;

            // A value of 0 is stored as 1, so the multiplier is never zero.
            PlayerProperty.SetPlayerProperty("G1", value, Wielder.Owner);
        }

        /// <summary>
        /// Check if a spell can be cast;
        /// </summary>
        public bool CanCastSpell()
        {
            // && binds tighter than ||, so casting is blocked when the UI is missing, or when it
            // is active and not scaling.
            if (UI == null || UI.IsActive && !UI.IsScaling)
                return false;

            // If casting one spell, no other spell should be cast
            foreach (SpellBase spell in m_availableSpells)
            {
                // Casting is refused while any spell on the wand is still active.
                if (spell == null || !spell.IsActive)
                    continue;

                return false;
            }

            return true;
        }

        public bool OutOfEnergy(float castCost, Assets.Scripts.Enums.CostType costType)
        {
            bool noEnergy = false;
            switch (costType)
            {
                case CostType.Mana:
                    {
                        if (Wielder.ManaIsInfinite)
                            return false;

                        // Mana must stay at 1 or more after the cast. For example, 10 mana with a
                        // cost of 9.5 leaves 0.5, which is refused.
                        noEnergy = Wielder.Mana == 0f || Wielder.Mana - castCost < 1;
                    }
                    break;

                case CostType.Health:
                    {
                        // HP must stay above 5. For example, 20 HP with a cost of 15 leaves
                        // exactly 5, which is refused.
                        noEnergy = Wielder.HP <= 5f || Wielder.HP - castCost <= 5;
                    }
                    break;
            }

            // The warning flash, stat and sound are skipped while a fade is running or when the
            // wand has no UI.
            if (noEnergy && !FadeHandler.Instance.IsFading && UI != null)
            {
                Wielder.Player.StatsHandler.ShowStat(costType == CostType.Health ? 0 : 1);
                FadeHandler.Instance.ScreenFlash(costType == 0 ? Color.blue : Color.red);
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("No Mana", 0.8f, transform.position);
            }

            return noEnergy;
        }

        private void ResetWand()
        {
            foreach (SpellBase spell in m_availableSpells)
            {
                if (spell == null)
                    continue;

                // Damage totals are zeroed before the active spell is reset for the next match.
                spell.SetTotalDamage(0);
            }

            ResetActiveSpell();
        }

        /// <summary>
        /// Is called after a spell has been cast to revert back to base spell;
        /// </summary>
        public void ResetActiveSpell()
        {
            HideDots();
            if (m_activeSpell != null)
                m_activeSpell.AbortSpellCasting();

            if (m_availableSpells.Count > 0)
                ChangeSpell(m_availableSpells[WandInput == WandInput.Point || m_availableSpells.Count < 2 ? 0 : 1]);
        }

        /// <summary>
        /// Sets Active spell using a Spell class object;
        /// </summary>
        /// <param name="spell"></param>
        /// <param name="playSfx"></param>
        public void SelectSpell(SpellBase spell, bool playSfx = true)
        {
            if (!m_availableSpells.Contains(spell))
            {
                // Spells not on this wand are refused with the "No Mana" sound.
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("No Mana", 0.8f, transform.position);
                return;
            }

            if (ActiveSpell != spell)
                ChangeSpell(spell, ActiveSpell == spell);

            if (playSfx)
                PlaySpellActiveSound();

        }


        /// <summary>
        /// Overload to select spell using an index;
        /// </summary>
        /// <param name="i"></param>
        /// <param name="playSfx"></param>
        public void SelectSpell(int i, bool playSfx = true)
        {
            // Indices past the end of the list play the rejection sound.
            if (i > m_availableSpells.Count-1)
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("No Mana", 0.8f, transform.position);
            else
                SelectSpell(m_availableSpells[i], playSfx);
        }

        /// <summary>
        /// Retrieves the current hit point;
        /// </summary>
        /// <param name="collisionRadius"></param>
        /// <returns></returns>
        public Vector3 GetCurrentHitPoint(float collisionRadius = 0.0f)
        {
            if(Wielder != null && Wielder.Player != null)
                return Wielder.Player.Aim.GetHitPointOrClosest(50.0f, collisionRadius);
            return Vector3.zero;
        }

        /// <summary>
        /// Do the magical sfx;
        /// </summary>
        private void PlaySpellActiveSound()
        {
            if (Source == null || ActiveSpell == null || ActiveSpell.m_selectSound == null)
                return;

            // Stopping first cuts off the previous select sound before the clip is swapped.
            Source.Stop();
            Source.clip = ActiveSpell.m_selectSound;
            Source.Play();
        }

        /// <summary>
        /// Networked method call to reset Armor when hit;
        /// </summary>
        public void OnArmorHit()
        {
            // Offline, the armor is hit directly. Online, only the owner sends the RPC to its own
            // player.
            if (!NetworkUtils.ConnectedToGame)
                ArmorHit();
            else if (photonView.owner.isLocal)
                photonView.RPC("PunArmorHit", PhotonNetwork.player, photonView.viewID);
        }

        [PunRPC]
        void PunArmorHit(int viewID)
        {
            // The view id check keeps other wands from resetting their armor.
            if (Armor != null && photonView.viewID == viewID)
                Armor.ArmorHit();
        }

        private void ArmorHit()
        {
            if (Armor != null)
                Armor.ArmorHit();
        }
        #endregion

        public void CalculateProjectileLine(Vector3[] arcs)
        {
            // An empty array leaves the previous positions in place.
            if (arcs.Length == 0)
                return;

            // Clear previous list
            if (m_archPositions.Count > 0)
                m_archPositions.Clear();

            // Bullet has hit something 
            for (int i = 0; i < arcs.Length; i++)
                m_archPositions.Add(arcs[i]);
        }

        public void CalculateProjectileCurve(Vector3[] arcs, bool bounceActive)
        {
            // The default curve shows the dots with no offset.
            CalculateProjectileCurve(arcs, bounceActive, true, Vector3.zero);
        }

        public void CalculateProjectileCurve(Vector3[] points, bool bounceActive, bool showProjection, Vector3 offset)
        {
            // A quadratic curve needs three control points. With fewer, the previous positions and
            // dots are left as they are.
            if (points.Length < 3)
                return;

            // Clear previous list
            if (m_archPositions.Count > 0)
                m_archPositions.Clear();

            float distance = Vector3.Distance(points[0], points[1]) + Vector3.Distance(points[1], points[2]);

            // One extra dot per unit of path length. For example, segments of 3 and 4.2 give 7.2,
            // which rounds up to 8, for 13 points.
            int maxPoints = 5 + Mathf.CeilToInt(distance);

            // With bounce active, 6 dots are held back. With 30 dots the cap is 24 instead of 30.
            maxPoints = Mathf.Clamp(maxPoints, 5, bounceActive ? m_dots.Count - 6 : m_dots.Count);

            // Dot 0 is never placed by the curve.
            for (int i = 1; i < m_dots.Count; i++)
            {
                if (i > maxPoints)
                {
                    m_dots[i].SetActive(false);
                    continue;
                }

                float time = (float)(i) / (float)(maxPoints - 1);

                Vector3 bezierPoint = Bezier.GetPoint(points[0], points[1], points[2], time);
                // Exact duplicate points are skipped, and their dot keeps its previous state.
                if (!m_archPositions.Contains(bezierPoint))
                {
                    m_archPositions.Add(bezierPoint);
                    m_dots[i].transform.position = bezierPoint + offset;
                    m_dots[i].SetActive(showProjection);
                }
            }
        }

        public void HideDots()
        {
            if (m_dots.Count == 0)
                return;

            foreach (GameObject dot in m_dots)
            {
                if (dot.activeSelf)
                    dot.SetActive(false);
            }
        }

        public void UpdateRelicHighlight(int activeSpellIndex)
        {
            if (m_relics == null || m_relics.IsEmpty())
                return;

            // Ensure within bounds
            activeSpellIndex = Mathf.Clamp(activeSpellIndex - 1, -1, m_relics.Count - 1);

            for (int i = 0; i < m_relics.Count; i++)
            {
                if (i == activeSpellIndex)
                    m_relics[i].SetState(RelicStates.Highlighted);
                else m_relics[i].SetState(RelicStates.Active);
            }
        }
    }
}
