/*
 * Implements a single-press armor spell. Pressing, when CanCast allows it and mana suffices, pays
 * m_manaCost and raises the armor. Raising it marks the wielder armored, tints the HP bar and
 * tells other clients through a buffered RPC to recolor the dummy. Each ArmorHit spends one
 * durability. At zero, and on match end or reset, AbortSpellCasting restores durability and lowers
 * the armor. Hold and release do nothing. Start spawns the Start and End effects at y -50 and
 * registers the spell as the wand's Armor.
 */
using UnityEngine;

[RequireComponent (typeof (PhotonView))]
public class Spell_ArmorOfTheSun : SpellBase {
	public Color m_surfaceColor, m_accentColor, m_baseColor;
    [Header("Armor")]
    public int m_maxDurability = 1;
    private int m_durability;
    private Renderer m_effectRenderer;
    private bool m_shieldActive;

    private Renderer Renderer {
        get {
        	if (m_effectRenderer == null) {
        		m_effectRenderer = GetComponentInChildren<Renderer> ();
        	}
            return m_effectRenderer;
        }
    }

    #region Monobehaviour methods

    protected override void OnEnable ()
    {
        base.OnEnable ();
        SceneControl.onMatchEnd += AbortSpellCasting;
        SceneControl.onReset += AbortSpellCasting;
    }


    protected override void OnDisable ()
    {
        base.OnDisable ();
        SceneControl.onMatchEnd -= AbortSpellCasting;
        SceneControl.onReset -= AbortSpellCasting;
    }
    #endregion


    #region SpellBase
    protected override void Start () {
        base.Start();
        SpawnEffect ("Start", new Vector3 (0f, -50f, 0f));
        SpawnEffect ("End", new Vector3 (0f, -50f, 0f));
        // Durability begins full and is restored on every abort.
        m_durability = m_maxDurability;

        if (Wand != null) {
        	Wand.Armor = this;
        }
    }
    #endregion


    public void ArmorHit ()
    {
        // With the default maximum of 1, the first hit ends the armor.
        m_durability --;

        if (m_durability <= 0) {
            AbortSpellCasting ();
        }
    }


    #region IProjectile
    public override void SpellPress ()
    {
        if (!CanCast ()) {
            return;
        }

        if (Wand.OutOfMana (m_manaCost)) {
            return;
        }

        OnPress ();
    }

    protected override void OnPress ()
    {
    	Wielder.ChangeMana (-m_manaCost, false);
        // Passing false as discret means the Start effect is spawned at the spell's position.
        SetActive (true, false);
    }


    public override void SpellHold ()
    {
    }


    public override void SpellRelease ()
    {
    }


    protected override void OnHold ()
    {
    }


    protected override void OnRelease ()
    {
    }
    #endregion


    public override void AbortSpellCasting (bool discret = false)
    {
        m_durability = m_maxDurability;
        // The armor is lowered only while it is up, so repeated aborts only reset durability. When
        // discret is true, the End effect is not spawned.
        if (m_shieldActive) {
            SetActive(false, discret);
        }
    }


    protected void SetActive (bool active, bool discret = false)
    {
        m_shieldActive = active;
        if (!discret) {
            SpawnEffect (active ? "Start" : "End", transform.position);
        }

        if (Wand != null && Wand.Wielder != null) {
            Wand.Wielder.IsArmorActive = active;
        }
        SetHPColor (active);

        if (NetworkUtils.ConnectedToGame) {
        	// Buffered RPCs are also delivered to players who join later, so they see the current
        	// armor state.
        	photonView.RPC ("PunHighlightActive", PhotonTargets.OthersBuffered, active);
        }
    }


    private void SetHPColor (bool active)
    {
        if (Wand == null || Wand.UI == null) {
            return;
        }
        Wand.UI.SetBarActive ((int)HUDManager.HPBars.CurrentHP);
        if (active) {
            Wand.UI.SetBarColor((int)HUDManager.HPBars.CurrentHP, m_surfaceColor, m_accentColor, m_baseColor);
        } else {
            Wand.UI.ResetBarColor((int)HUDManager.HPBars.CurrentHP);
        }
    }


    [PunRPC]
    private void PunHighlightActive (bool active)
    {
        if (Wielder.Dummy != null) {
            // When active, material slot 1 is set to the accent color. When inactive, slot 0 is
            // set to white.
            Wielder.Dummy.SetMaterial(active ? 1 : 0, active ? m_accentColor : Color.white);
        }
    }


    #region Unnecessary
    public override void OnSpellSelect ()
    {
        if (m_player != null) {
            m_player.Aim.SetActive (false);
        }
    }


    public override void OnSpellChange ()
    {
    }


    public override bool CanCast ()
    {
        // Returning false while the armor is up stops a second cast from stacking on the first.
        return !m_casting && !m_shieldActive;
    }
    #endregion


    private void SpawnEffect (string endLine, Vector3 position)
    {
        // The resource path is "VFX/" followed by the relic type, then the spell name with spaces
        // removed, then an underscore and endLine.
        GameObject go = NetworkUtils.Instantiate(
            string.Format("VFX/{0}/{1}_{2}",
            m_relicType,
            Name.Replace(" ", ""),
            endLine),
            position,
            Quaternion.identity,
            0, null);
    }
}
