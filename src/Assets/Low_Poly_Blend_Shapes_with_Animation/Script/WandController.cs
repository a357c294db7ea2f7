/*
 * Runs a networked wand's spell loadout: it collects the spell components under the wand, makes
 * one of them active, and tells other clients about that choice by RPC. It also checks mana and
 * casting state before a spell is used. Start builds the spell list, selects index 0, sets up the
 * relic UI and a hidden pool of trajectory dots, and reports the loadout to analytics.
 * ChangeLoadout destroys the current spells and makes every client clear its list and run Start
 * again. Match events reset the active spell, and aiming code passes points to
 * CalculateProjectileCurve, which places the pooled dots along a quadratic Bezier arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class WandController: WandBase
{
    public int m_numberOfArchPoints = 30;
    public LayerMask m_hitMask;

    /// <summary>
    /// Each call to CalculateProjectileLine or CalculateProjectileCurve clears this list before
    /// adding new points.
    /// </summary>
    public List<Vector3> m_archPositions = new List<Vector3>();
    /// <summary>
    /// When this list is empty, Start fills it from child SpellBase components. Index 0 is the
    /// default spell that resets return to.
    /// </summary>
    public List<SpellBase> m_availableSpells = new List<SpellBase>();


    [Header("Arch trajectory settings")]
    public GameObject m_trajectoryPrefab;

    /// <summary>
    /// CalculateProjectileCurve reads this pool's Count as the upper limit on how many dots it can
    /// show.
    /// </summary>
    private List<GameObject> m_dots = new List<GameObject>();
    private SpellBase m_activeSpell;
    private Light m_realTimeLight;
    private AudioSource m_audioSource;

    /// <summary>
    /// The AudioSource is looked up on first use, so PlaySpellActiveSound works even if it runs
    /// before any other setup.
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
    /// Reads the integer stored under player property "G1" for the wielder's network owner.
    /// SetDamageMultiplier writes to the same key.
    /// </summary>
    public int DmgMp
    {
        get
        {
            return (int)PlayerProperty.GetPlayerProperty("G1", Wielder.photonView.owner);
        }
    }

    public float AimDistance { get; private set; }
    /// <summary>
    /// When nothing is selected yet, it first calls ResetActiveSpell to try to select the first
    /// available spell.
    /// </summary>
    public SpellBase ActiveSpell 
    {
        get
        {
            if (m_activeSpell == null)
                ResetActiveSpell();

            return m_activeSpell;
        }
    }

    public Spell_ArmorOfTheSun Armor { get; set; }

    public int ActiveSpellIndex { get; private set; }
    /// <summary>
    /// Only the current spell is checked here, while CanCastSpell checks every spell in the list.
    /// </summary>
    public bool Casting
    {
        get { return m_activeSpell != null && m_activeSpell.IsActive; }
    }

    /// <summary>
    /// Start sets this only from spells after index 0.
    /// </summary>
    public bool ContainsArmor { get; private set; }

    #region Monobehavior Overrides
    /// <summary>
    /// These subscriptions are paired with the removals in OnDisable, so a disabled wand stops
    /// reacting to match-end and reset events.
    /// </summary>
    private void OnEnable()
    {
        SceneControl.onMatchEnd += ResetActiveSpell;
        SceneControl.onReset += ResetWand;
    }

    private void OnDisable()
    {
        SceneControl.onMatchEnd -= ResetActiveSpell;
        SceneControl.onReset -= ResetWand;
    }
    #endregion

    #region Photon Networking
    /// <summary>
    /// The local sender's wand is attached to the player rig and other wands to the remote
    /// wielder's dummy, each placed at its parent's origin. A remote wand also registers itself on
    /// that dummy.
    /// </summary>
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (Wielder == null) return;
        transform.SetParent(info.sender.isLocal ? Wielder.Player.transform : Wielder.Dummy.transform);
        transform.localPosition = Vector3.zero;
        if (!info.sender.isLocal)
        {
            if (Wielder.Dummy != null)
                Wielder.Dummy.Wand = this;
        }
    }
    #endregion

    /// <summary>
    /// PunUpdateAvailableSpells also runs this again through Invoke after clearing the list, which
    /// makes it collect the spells again.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        MonoSingleton<LoadoutHandler>.Instance.SelectWand(WandManager.ActiveWandIndex, true);

        if (m_availableSpells == null || m_availableSpells.Count == 0)
        {
            m_availableSpells.AddRange(GetComponentsInChildren<SpellBase>(true));
            // When networked, spells are sorted by their second instantiation data value, so list
            // indices follow that value instead of child order.
            if (NetworkUtils.ConnectedToGame)
                m_availableSpells = m_availableSpells.OrderBy(x => x.photonView.instantiationData[1]).ToList();

        }

        // At least one spell is required, because index 0 is read without a check.
        ChangeSpell(m_availableSpells[0]);

        if (UI != null)
            UI.HideUI();

        // InstantiateDotPool returns early when the pool child already exists, so later runs of
        // Start do not add more dots.
        InstantiateDotPool();
        ContainsArmor = false;

        // Only the owning client, or a game that is not connected, sets up the relic UI and sends
        // the loadout analytics.
        if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
        {
            Dictionary<string, object> loadoutEventData = new Dictionary<string, object>();

            for (int i = 0; i < m_availableSpells.Count; i++)
            {
                if (m_availableSpells[i] == null) continue;
                if (UI != null)
                    UI.SetupRelic(m_availableSpells[i], i);
                // Index 0 is left out of both the analytics keys and the armor check. For example,
                // a loadout of three spells produces the keys Spell_1 and Spell_2.
                if (i > 0)
                {
                    if (m_availableSpells[i] is Spell_ArmorOfTheSun)
                        ContainsArmor = true;
                    loadoutEventData.Add(string.Format("Spell_{0}", i), m_availableSpells[i].Name);
                }
            }

            WandsAnalytics.RaiseAnalyticsEvent("Loadout", loadoutEventData);
        }
    }

    #region Spell Machine
    /// <summary>
    /// The steps run in this order: lock player controls, clear the relic UI, clean up and destroy
    /// each current spell, store the new wand index, and spawn new relics. Finally every client
    /// rebuilds its spell list, with the RPC buffered so late joiners receive it too.
    /// </summary>
    public void ChangeLoadout(int wandIndex)
    {
        if (Wielder == null || Wielder.Player == null)
            return;
        Wielder.Player.SetControlsActive(false);
        UI.ResetRelics();
        foreach (var spell in m_availableSpells)
        {
            if (spell == null) continue;
            // Cleanup specific to the spell type runs before the general abort and the destroy, so
            // duplicates and area effects are removed while the spell still exists.
            if (spell is Spell_DevilsTwins) (spell as Spell_DevilsTwins).ClearDuplicates();
            else if (spell is Tile_AreaEffect) (spell as Tile_AreaEffect).RemoveActiveEffect(false);
            spell.AbortSpellCasting(true);
            NetworkUtils.DestroyObject(spell.gameObject);
        }
        WandManager.ActiveWandIndex = wandIndex;
        Wielder.SpawnRelics(photonView.viewID);

        if (NetworkUtils.ConnectedToGame)
            photonView.RPC("PunUpdateAvailableSpells", PhotonTargets.AllBufferedViaServer);
        else
            PunUpdateAvailableSpells();
    }

    [PunRPC]
    private void PunUpdateAvailableSpells()
    {
        // Clearing the list makes the delayed Start refill it from the newly spawned children
        // instead of keeping the destroyed spells.
        m_availableSpells.Clear();
        Invoke("Start", 0.1f);
        if (Wielder != null && Wielder.Player != null)
            Wielder.Player.Invoke("SetControlsActive", 0.1f);
    }

    /// <summary>
    /// partial is true when the spell is already selected. In that case the old spell gets no
    /// OnSpellChange and no RPC is sent, but OnSpellSelect still runs. Wands owned by another
    /// client ignore the call, so only the owner changes the selection and sends it out.
    /// </summary>
    private void ChangeSpell(SpellBase newSpell, bool partial = false)
    {
        if (newSpell == null)
            return;
        if (NetworkUtils.ConnectedToGame && photonView.owner != null && !photonView.owner.isLocal) return; 
        var oldSpell = m_activeSpell;
        m_activeSpell = newSpell;

        if (!partial && oldSpell != null)
            oldSpell.OnSpellChange();

        m_activeSpell.OnSpellSelect();

        if (!partial && NetworkUtils.ConnectedToGame)
            photonView.RPC("PunSetActiveSpell", PhotonTargets.Others, (int)m_activeSpell.Type);
    }

    [PunRPC]
    private void PunSetActiveSpell(int spellIndex)
    {
        ActiveSpellIndex = spellIndex;
        if (SceneControl.Instance != null && SceneControl.Instance.LocalSpectator != null)
            SceneControl.Instance.LocalSpectator.UpdateActiveSpell(Wielder != null ? SceneControl.sm_allWielders.IndexOf(Wielder) : -1, ActiveSpellIndex);
    }

    /// <summary>
    /// The previous light is switched off before the new one is stored. Passing null just switches
    /// off the old light.
    /// </summary>
    public void SetRealTimeLight(Light light)
    {
        if (m_realTimeLight != null)
            m_realTimeLight.enabled = false;
        m_realTimeLight = light;
    }

    /// <summary>
    /// Zero is turned into 1, so the stored multiplier is never zero. Any other value, including a
    /// negative one, is stored as given.
    /// </summary>
    public void SetDamageMultiplier(int value)
    {
        if (value == 0)
            value = 1;
        PlayerProperty.SetPlayerProperty("G1", value, Wielder.Owner);
    }

    /// <summary>
    /// Returns true only when a UI exists, the UI is not active, and no spell in the list is
    /// currently active.
    /// </summary>
    public bool CanCastSpell()
    {
        bool isEnabled = UI != null && !UI.IsActive;

        foreach (var spell in m_availableSpells)
        {
            if (spell == null || !spell.IsActive)
                continue;
            isEnabled = false;
        }

        return isEnabled;
    }

    /// <summary>
    /// A cast counts as out of mana if it would leave less than 1 mana. With 10 mana, a cost of 9.5
    /// leaves 0.5 and fails, while a cost of 9 leaves exactly 1 and passes. Wielders with infinite
    /// mana always pass. While a screen fade is running, the feedback is skipped, but the method
    /// still returns true.
    /// </summary>
    public bool OutOfMana(float manaCost)
    {
        if (Wielder.ManaIsInfinite)
            return false;
        if (Wielder.Mana == 0 || Wielder.Mana - manaCost < 1f)
        {
            if (!FadeHandler.Instance.IsFading)
            {
                if (Wielder.m_mode == WandWielder.Mode.Player)
                    InputManager.Instance.ResetRequired = true;
                if (UI != null)
                {
                    UI.SetBarActive(1);
                    FadeHandler.Instance.ScreenFlash(Color.blue);
                    SoundManager.Instance.PlaySoundAtPoint("No Mana", 0.8f, transform.position);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs on the scene reset event. It sets every spell's total damage back to 0, then returns to
    /// the first spell.
    /// </summary>
    private void ResetWand()
    {
        foreach (var spell in m_availableSpells)
        {
            if (spell == null)
                continue;
            spell.SetTotalDamage(0);
        }
        ResetActiveSpell();
    }

    /// <summary>
    ///  Resets Active Spell to first index
    /// </summary>
    public void ResetActiveSpell()
    {
        // The dots are hidden and the current cast is aborted before switching, so no trajectory
        // or cast carries over into the new selection.
        HideDots();
        if (m_activeSpell != null)
            m_activeSpell.AbortSpellCasting(false);
        if (m_availableSpells.Count > 0)
            ChangeSpell(m_availableSpells[0]);
    }

    /// <summary>
    /// An unknown spell is rejected by playing the "No Mana" sound. Selecting the spell that is
    /// already current passes partial as true, so nothing is sent out again.
    /// </summary>
    public void SelectSpell(SpellBase spell)
    {
        if (!m_availableSpells.Contains(spell))
        {
            SoundManager.Instance.PlaySoundAtPoint("No Mana", 0.8f, transform.position);
            return;
        }

        ChangeSpell(spell, ActiveSpell == spell);
        PlaySpellActiveSound();
    }


    public void SelectSpell(int i)
    {
        // An index past the last spell is rejected with the same sound as an unknown spell.
        if (i > m_availableSpells.Count - 1)
        {
            SoundManager.Instance.PlaySoundAtPoint("No Mana", 0.8f, transform.position);
            return;
        }

        SelectSpell(m_availableSpells[i]);
    }
    #endregion

    #region Accessors
    /// <summary>
    /// Players report their aim's hit point and bots report their own. Without either, the result
    /// is Vector3.zero.
    /// </summary>
    public Vector3 GetCurrentHitPoint()
    {
        if (Wielder != null)
        {
            if (Wielder.Player != null)
                return Wielder.Player.Aim.CurrentHitPoint;
            else if (Wielder is BotAIController)
                return (Wielder as BotAIController).CurrentHitPoint;
        }
        return Vector3.zero;
    }

    private void PlaySpellActiveSound()
    {
        if (Source == null || ActiveSpell == null || ActiveSpell.m_selectSound == null)
            return;
        // Stopping first makes the clip start over when the same spell is selected again.
        Source.Stop();
        Source.clip = ActiveSpell.m_selectSound;
        Source.Play();
    }
    #endregion

    /// <summary>
    /// When not connected, the armor is hit directly. When connected, only the owner acts, sending
    /// the RPC to its own local player along with its view ID.
    /// </summary>
    public void OnArmorHit()
    {
        if (!NetworkUtils.ConnectedToGame)
            ArmorHit();
        else if (photonView.owner.isLocal)
            photonView.RPC("PunArmorHit", PhotonNetwork.player, photonView.viewID);
    }

    [PunRPC]
    private void PunArmorHit(int viewID)
    {
        // The view ID check means only the wand that sent the call reacts to it.
        if (Armor != null && photonView.viewID == viewID)
            Armor.ArmorHit();
    }



    private void ArmorHit()
    {
        if (Armor != null)
            Armor.ArmorHit();
    }

    #region Calculate Curve
    /// <summary>
    /// Copies the points in order. An empty array leaves the previous positions in place.
    /// </summary>
    public void CalculateProjectileLine(Vector3[] arcs)
    {
        if (arcs.Length == 0)
            return;

        if (m_archPositions.Count > 0)
            m_archPositions.Clear();
        for (int i = 0; i < arcs.Length; i++)
            m_archPositions.Add(arcs[i]);
    }



    public void CalculateProjectileCurve(Vector3[] arcs, bool bounceActive)
    {
        CalculateProjectileCurve(arcs, bounceActive, true, Vector3.zero);

    }

    /// <summary>
    /// Places dots along a quadratic Bezier through points[0..2] and takes the dot count from the
    /// length of the control polygon. Example with 30 dots: control points 3 and 4 units apart give
    /// distance 7, so roundedCount = clamp(12, 5, 30) = 12, with a maximum of 24 when bounceActive
    /// is set. Dots 1 to 12 are placed with t = j/11, dots 13 to 29 are hidden, and the loop never
    /// touches dot 0. With fewer than 3 points, nothing changes.
    /// </summary>
    public void CalculateProjectileCurve(Vector3[] points, bool bounceActive, bool showProjection, Vector3 offset)
    {
        if (points.Length < 3)
            return;

        if (m_archPositions.Count > 0)
            m_archPositions.Clear();

        float distance = Vector3.Distance(points[0], points[1]) + Vector3.Distance(points[1], points[2]);

        int roundedCount = Mathf.Clamp(5 + Mathf.CeilToInt(distance), 5, bounceActive ? m_dots.Count - 6 : m_dots.Count);

        for (int j = 1; j < m_dots.Count; j++)
        {
            if (j > roundedCount)
            {
                m_dots[j].SetActive(false);
                continue;
            }

            GameObject dotObject = m_dots[j];
            float t = j / (roundedCount - 1f);

            Vector3 point = Bezier.GetPoint(points[0], points[1], points[2], t);

            // A point that is already recorded is skipped, and its dot keeps whatever state it had
            // before.
            if (!m_archPositions.Contains(point))
            {
                m_archPositions.Add(point);

                // The offset moves only the visible dot; m_archPositions keeps the unshifted
                // point.
                dotObject.transform.position = point + offset;
                dotObject.SetActive(showProjection);
            }
        }
    }

    /// <summary>
    /// Builds m_numberOfArchPoints inactive dots under a "ProjectorPool" child. It uses the prefab
    /// if one is set; otherwise each dot is a sphere scaled to a tenth of its size with its
    /// collider removed.
    /// </summary>
    private void InstantiateDotPool()
    {
        string poolName = "ProjectorPool";
        if (transform.RetrieveChild(poolName, false, false) != null)
            return;
        GameObject dotParent = new GameObject(poolName);
        dotParent.transform.SetParent(transform);

        for (int i = 0; i < m_numberOfArchPoints; i++)
        {
            GameObject item = null;
            if (m_trajectoryPrefab != null)
            {
                item = Instantiate(m_trajectoryPrefab);
            }
            else
            {
                item = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                item.transform.localScale *= 0.1f;
                Destroy(item.GetComponent<Collider>());
            }
            item.transform.SetParent(dotParent.transform);
            item.SetActive(false);

            m_dots.Add(item);
        }
    }

    /// <summary>
    /// Only deactivates the dots; their positions and m_archPositions stay as they are.
    /// </summary>
    public void HideDots()
    {
        if (m_dots.Count == 0)
            return;
        foreach (var dot in m_dots)
        {
            if (dot.activeSelf)
                dot.SetActive(false);
        }

    }
    #endregion
}
