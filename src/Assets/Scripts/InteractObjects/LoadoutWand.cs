/*
 * Represents one saved spell loadout as an interactable wand on a stand. It spawns the mesh for
 * the player's wand type, puts spell icons on the wand's relic sockets, and shows its state
 * through relic and wand materials and a dissolve shader. Look and interact events come from the
 * Interactable fetched in Awake. In the workshop, interacting switches the spell selection UI to
 * this wand. Elsewhere, it asks the parent LoadoutHandler to make these spells the active loadout.
 * Relic icons can only be assigned after SpawnWandMesh has filled m_relics, which is why that
 * method calls UpdateLoadout itself.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Relics;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using Assets.Scripts.Wand;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

namespace Assets.Scripts.InteractObjects
{
    [RequireComponent(typeof(InteractableGameObject))]
    public class LoadoutWand : MonoBehaviour
    {
        [Header("Wand")]
        [SerializeField] private int m_loadoutIndex = 0;
        public Relics.LoadoutHandler Handler { get; private set; } = null;
        public int WandIndex => m_loadoutIndex;
        public bool IsSelected => WandManager.ActiveWandIndex == WandIndex;
        /// <summary>
        /// The loadout can be toggled when the player's loadout at WandIndex is unlocked. With no
        /// player, the lifted ! yields null, so the result falls back to whether the connection
        /// type is Debug.
        /// </summary>
        public bool ShouldToggle => !GameControl.Instance.Player?.Data.Loadouts[WandIndex].Locked ?? NetworkMain.IsExpectedConnectionType(ConnectionType.Debug);
        public Transform IconParent
        {
            get
            {
                // Looked up lazily on first access and cached in m_iconParent.
                if (m_iconParent == null)
                    m_iconParent = transform.RetrieveChild("Relic_Icons", true, false);

                return m_iconParent;
            }
        }

        private Transform m_iconParent = null;
        private UI_ProjectorScreen m_projectorUI = null;
        private Interactable m_interactable = null;

        [SerializeField] private BoxCollider m_collider = null;
        private List<Transform> m_icons = new List<Transform>();
        private Relic[] m_relics = null;
        private List<Spell> m_loadout = null;
        private WandHandler m_wandObj = null;

        public WandType CurrentWandType { get; private set; } = WandType.None;
        public WandStates CurrentState { get; private set; }

        private bool IsVisible => CurrentState != WandStates.Invisible;

        private void Awake()
        {
            m_interactable = GetComponent<Interactable>();
            m_interactable.OnLookEnter += new Interactable.LookEnterDelegate(LookEnter);
            m_interactable.OnLookExit += new Interactable.LookExitDelegate(LookExit);
            m_interactable.OnInteract += new Interactable.InteractDelegate(Interact);
        }

        private void OnDestroy()
        {
            m_interactable.OnLookEnter -= new Interactable.LookEnterDelegate(LookEnter);
            m_interactable.OnLookExit -= new Interactable.LookExitDelegate(LookExit);
            m_interactable.OnInteract -= new Interactable.InteractDelegate(Interact);
        }

        private void Start()
        {
            // GetComponentsInChildren also returns IconParent's own transform, not only its
            // children.
            m_icons.AddRange(IconParent.GetComponentsInChildren<Transform>());

            // In the workshop a locked wand is only greyed out. Elsewhere it is hidden by
            // deactivating its whole GameObject.
            if (GameControl.InWorkshop)
            {
                if (!ShouldToggle)
                    SetState(WandStates.InActive);
            }
            else
            {
                Handler = GetComponentInParent<Relics.LoadoutHandler>();

                gameObject.SetActive(ShouldToggle);

                // The relic sockets come from the spawned wand. SpawnWandMesh calls UpdateLoadout
                // again once m_relics has been filled.
                UpdateLoadout();
                if (ShouldToggle)
                    SpawnWandMesh();
            }
        }

        public void SpawnWandMesh()
        {
            if (GameControl.Instance.Player == null)
                CurrentWandType = Enum.GetValues(typeof(WandType)).OfType<WandType>().ToList().GetRandomElement(WandType.None);
            else
            {
                CurrentWandType = GameControl.Instance.Player.Wand;

                if (CurrentWandType != GameControl.Instance.Player.Wand)
                    m_wandObj?.gameObject.SetActive(false);
            }

            // `== false` is false when Player is null, so this fallback only runs for a real
            // player who does not own the chosen type. In that case it resets both this wand and
            // the player's wand to Classic.
            if (GameControl.Instance.Player?.OwnsWand(CurrentWandType) == false)
            {
                CurrentWandType = WandType.Classic;
                GameControl.Instance.Player.Wand = CurrentWandType;
            }

            // A child already named after the wand type is reused. Otherwise the prefab is loaded
            // from Resources at "Wands/<type>".
            Transform spawnedWand = transform.RetrieveChild(CurrentWandType.ToString(), true, true);

            if (spawnedWand == null)
            {
                spawnedWand = (Instantiate(Resources.Load($"Wands/{CurrentWandType.ToString()}")) as GameObject).transform;
                if (spawnedWand == null)
                    return;

                // A newly spawned mesh takes the active state of the previous wand object, or
                // starts active if there was none.
                spawnedWand.gameObject.SetActive(m_wandObj == null || m_wandObj.gameObject.activeInHierarchy);
            }

            // SetParent keeps the world position by default, so the prefab's own local position is
            // saved first and restored after parenting.
            var localPos = spawnedWand.localPosition;
            spawnedWand.SetParent(transform);
            spawnedWand.localPosition = localPos;
            spawnedWand.localRotation = Quaternion.identity;
            spawnedWand.localScale = Vector3.one;

            // These must be set before UpdateLoadout, which maps spells onto m_relics. They must
            // also be set before SetState, whose material and fade calls go through both fields.
            m_relics = spawnedWand.GetComponentsInChildren<Relic>();
            m_wandObj = spawnedWand.GetComponent<WandHandler>();

            if (m_wandObj != null)
                m_wandObj.SetMaterial(0);

            UpdateLoadout();

            // The active wand pushes its loadout to the handler. It turns Invisible in the
            // workshop and Selected elsewhere. Other wands are forced into Active or InActive even
            // if CurrentState already matches.
            if (WandIndex == WandManager.ActiveWandIndex)
            {
                Handler?.UpdateActiveLoadout(WandIndex, m_loadout, false);
                SetState(GameControl.InWorkshop ? WandStates.Invisible : WandStates.Selected);
            }
            else if (ShouldToggle)
                SetState(WandStates.Active, true);
            else
            {
                SetState(WandStates.InActive, true);
            }
        }

        /// <summary>
        /// Chooses the same state as the end of SpawnWandMesh, but never touches the handler and
        /// uses Selected even in the workshop.
        /// </summary>
        public void UpdateState()
        {
            if (WandIndex == WandManager.ActiveWandIndex)
                SetState(WandStates.Selected);
            else if (ShouldToggle)
                SetState(WandStates.Active, true);
            else
            {
                SetState(WandStates.InActive, true);
            }
        }

        /// <summary>
        /// Fills m_loadout from the player's loadout and puts an icon on the matching relic for
        /// each spell. It returns early, leaving m_loadout unchanged, when there are no spells
        /// outside Debug or when there are no relics.
        /// </summary>
        private void UpdateLoadout()
        {
            var player = GameControl.Instance.Player?.GetLoadoutSpells(m_loadoutIndex);
            if (player.IsNullOrEmpty())
            {
                if (NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
                {
                    // In a Debug connection with no loadout, five random base spells stand in for
                    // the player's spells.
                    List<Spell> spells = new List<Spell>(Constants.BaseSpells);
                    spells = spells.GetRandomElements(5);

                    player = spells.GetRandomElements(5).ToArray();
                }
                else
                    return;
            }

            if (m_relics.IsNullOrEmpty())
                return;

            m_loadout = new List<Spell>();

            // Entry 0 is skipped, and spell i goes to relic i-1. For example, 5 spells give 4
            // m_loadout entries on relics 0 to 3. m_relics therefore needs at least player.Length
            // - 1 entries.
            for (int i = 1; i < player.Length; i++)
            {
                Spell spell = player[i];

                m_loadout.Add(spell);

                Relic relic = m_relics[i - 1];

                if (relic != null)
                {
                    if (spell == Spell.None)
                        relic.NullIcon();
                    else
                    {
                        // The icon child is found by the spell name with "Spell_" removed and
                        // lower-cased, so Spell_X is looked up as "x".
                        Transform icon = IconParent.RetrieveChild(spell.ToString().Replace("Spell_", string.Empty).ToLower(), true, true);
                        relic.AssignIcon(icon, IconParent, IsVisible);
                    }
                }
            }
        }

        private void SetParentObjsActive(bool enable)
        {
            if (m_wandObj != null)
                m_wandObj.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Switches the wand's visual state; forceSet reapplies the state even if it is unchanged.
        /// Outside the workshop, CurrentState is updated before the switch. In the workshop it is
        /// updated after, so the Active case can still see that the previous state was Invisible
        /// and fade in instead of just swapping materials.
        /// </summary>
        public void SetState(WandStates newState, bool forceSet = false)
        {
            if (!forceSet && CurrentState == newState)
                return;

            if (!GameControl.InWorkshop)
                CurrentState = newState;

            switch (newState)
            {
                case WandStates.Active:
                    {
                        if (!ShouldToggle)
                        {
                            // A locked wand asked to become Active is redirected to InActive.
                            SetState(WandStates.InActive);
                            break;
                        }

                        SetParentObjsActive(true);

                        if (GameControl.InWorkshop && CurrentState == WandStates.Invisible)
                            Fade(true);
                        else
                            SetMaterial((int)newState);

                        // While a LobbyManager exists, going Active clears the handler's preview
                        // spell list and fades this wand's relic icons out.
                        if (PunSingleton<LobbyManager>.Instance != null)
                        {
                            Handler?.TryNullSelectedSpellList();
                            FadeRelicIcons(false);
                        }
                    }
                    break;

                case WandStates.Highlighted:
                    {
                        SetParentObjsActive(true);

                        SetMaterial((int)newState);

                        if (Handler != null)
                        {
                            // Hovering previews this loadout's spells through the handler and
                            // plays the choose sound.
                            Handler.UpdateSelectedSpellList(m_loadout);
                            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("ui_choose", 0.5f, transform.position);
                        }
                    }
                    break;

                case WandStates.InActive:
                    {
                        SetParentObjsActive(true);

                        SetMaterial((int)newState);
                    }
                    break;

                case WandStates.Invisible:
                    Fade(false);
                    break;

                case WandStates.Selected:
                    // Selected uses material 0, clears the preview list and fades the relic icons
                    // in.
                    SetMaterial(0);
                    Handler.TryNullSelectedSpellList();
                    FadeRelicIcons(true);
                    break;
            }

            if (GameControl.InWorkshop)
                CurrentState = newState;
        }

        /// <summary>
        /// Runs the dissolve on every relic renderer plus the wand's renderers; enable true
        /// dissolves in and false dissolves out. It needs m_wandObj to be set whenever relics
        /// exist.
        /// </summary>
        public void Fade(bool enable)
        {
            if (m_relics == null || m_relics.Length == 0)
                return;

            List<Renderer> renderers = new List<Renderer>();

            foreach (Relic spot in m_relics)
                renderers.Add(spot.Renderer);

            renderers.AddRange(m_wandObj.m_renderers);
            StartCoroutine(Dissolve(enable, renderers));
        }

        /// <summary>
        /// Dissolving out locks look and interaction and turns off relic highlights before the
        /// animation starts. Dissolving in re-enables all of them, plus the collider, after the
        /// animation ends.
        /// </summary>
        private IEnumerator Dissolve(bool enable, List<Renderer> renderers)
        {
            if (enable)
                SetParentObjsActive(true);
            else
            {
                if (m_interactable != null)
                {
                    m_interactable.InteractionLocked = true;
                    m_interactable.LookLocked = true;
                }

                if (m_relics != null && m_relics.Length > 0)
                {
                    for (int i = 0; i < m_relics.Length; ++i)
                        m_relics[i].SetHighlightEffectActive(false);
                }
            }

            SetMaterial(0);

            // _SliceAmount goes from 1 to 0 when appearing and from 0 to 1 when vanishing.
            float startValue = enable ? 1f : 0f;
            float endValue = enable ? 0f : 1f;

            // t advances by real frame time, so the fade lasts about one second. Mathf.Lerp clamps
            // the overshoot on the final frame.
            float t = 0f;
            while (t < 1)
            {
                t += Time.deltaTime;

                for (int i = 0; i < renderers.Count; ++i)
                    renderers[i].material.SetFloat("_SliceAmount", Mathf.Lerp(startValue, endValue, t));

                yield return null;
            }

            if (enable)
            {
                if (m_relics != null && m_relics.Length > 0)
                {
                    for (int i = 0; i < m_relics.Length; ++i)
                        m_relics[i].SetHighlightEffectActive(true);
                }

                if (m_interactable != null)
                {
                    m_interactable.LockInteraction(false);
                    m_interactable.LockLook(false);
                }

                GetComponent<Collider>().enabled = true;
            }
            else
                SetParentObjsActive(false);
        }

        /// <summary>
        /// Applies the same material index to every relic and to the wand mesh.
        /// </summary>
        private void SetMaterial(int index)
        {
            if (m_relics != null && m_relics.Length > 0)
            {
                for (int i = 0; i < m_relics.Length; ++i)
                    m_relics[i].SetMaterial(index);
            }

            if (m_wandObj != null)
                m_wandObj.SetMaterial(index);
        }

        public void LookEnter() => SetState(WandStates.Highlighted);

        /// <summary>
        /// Outside the workshop, the selected wand returns to Selected. Any other wand, or any wand
        /// in the workshop, goes back to Active or InActive depending on its lock.
        /// </summary>
        public void LookExit()
        {
            if (GameControl.InWorkshop || !IsSelected)
                SetState(ShouldToggle ? WandStates.Active : WandStates.InActive);
            else
                SetState(WandStates.Selected);
        }

        public void Interact()
        {
            // In the workshop, the projector screen is found lazily on first use.
            if (GameControl.InWorkshop)
            {
                if (m_projectorUI == null)
                    m_projectorUI = FindObjectOfType<UI_ProjectorScreen>();

                if (ShouldToggle)
                {
                    // An unlocked wand switches the spell selection UI to this index and clears
                    // the projector. A locked one writes info to the projector instead.
                    MonoSingleton<SpellSelectUI>.Instance.ChangeWand(WandIndex);
                    m_projectorUI.ClearInformation();
                }
                else
                    m_projectorUI.WriteInfo(true, false, null, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else if (Handler != null)
            {
                // Outside the workshop, unlocked wands pass their spells and current selection to
                // the handler. Locked wands do nothing.
                if (ShouldToggle)
                    Handler.UpdateActiveLoadout(WandIndex, m_loadout, IsSelected);
            }
        }

        public void LockInteractionAndLook(bool locked)
        {
            m_interactable.InteractionLocked = locked;
            m_interactable.LookLocked = locked;
        }

        /// <summary>
        /// Fades each relic's icon in or out; this does nothing if there are no relics.
        /// </summary>
        private void FadeRelicIcons(bool fadeIn)
        {
            if (m_relics.IsNullOrEmpty())
                return;

            foreach (Relic relic in m_relics)
                relic.FadeRelic(fadeIn);
        }
    }
}
