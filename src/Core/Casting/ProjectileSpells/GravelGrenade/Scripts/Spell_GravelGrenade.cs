/*
 * Runs a charge-and-throw spell. OnPress resets the throw strength to its minimum. OnHold raises
 * it linearly toward the maximum over CastTime and recomputes the throw force from the camera
 * direction. On release it charges mana, then throws through a buffered RPC to everyone, or
 * locally when offline. ThrowGrenade creates the grenade at the wand tip and passes it the wand's
 * hit mask and the scaled damage.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class Spell_GravelGrenade : SpellBase {

    protected bool m_tapHold;

    private float m_throwMp;
    private Vector3 m_throwForce;

    [Header("Grenade")]
    public float m_minThrowMp = 500;
    public float m_maxThrowMp = 750;
    public float m_collisionRadius = 0.105f;
    public int m_spellDmg = 35;
    public float m_effectiveRange = 3.0f;
    public float m_explodeTime = 5.0f;

    private float CastTime {
        get {
            // A cast time of zero or less falls back to 3 seconds.
            return m_castTime > 0 ? m_castTime : 3.0f;
        }
    }

    protected override void OnPress() {
        m_throwMp = m_minThrowMp;
    }

    protected override void OnHold() {
        m_tapHold = true;

        // The upward lift is 5% of the distance from the wand tip to the aim point, clamped to
        // 0.15–0.5. At 6 units it is 0.3, and at 20 units it is capped to 0.5.
        var mp = Mathf.Clamp(Vector3.Distance(m_player.Aim.CurrentHitPoint, Wand.TipPos) * 0.05f, 0.15f, 0.5f);

        // With the defaults 500 and 750 and a 3 second cast time, the multiplier grows by about
        // 83.3 per second and reaches 750 after 3 seconds.
        m_throwMp += Time.deltaTime * ((m_maxThrowMp - m_minThrowMp) / CastTime);
        if(m_throwMp > m_maxThrowMp) {
            m_throwMp = m_maxThrowMp;
        }

        m_throwForce = (Camera.main.transform.forward + (Vector3.up * mp)) * m_throwMp;
    }

    #region Actions
    protected override void OnRelease() {
        m_tapHold = false;
        AbortSpellCasting();
        Wand.Wielder.ChangeMana(-m_manaCost, false);
        Wand.Wielder.SetAnimationState("CastSpell", false);

        if (NetworkUtils.ConnectedToGame) {
            // Buffered via the server, every client, including those that join later, runs
            // ThrowGrenade with the same origin and force.
            photonView.RPC("ThrowGrenade", PhotonTargets.AllBufferedViaServer, Wand.TipPos, m_throwForce);
        }
        else {
            ThrowGrenade(Wand.TipPos, m_throwForce);
        }
    }

    [PunRPC]
    private void ThrowGrenade(Vector3 origin, Vector3 force) {
        // Nothing is thrown if this view has left the local view list or no wand holds the spell.
        if (this.photonView.removedFromLocalViewList || Wand == null) {
            return;
        }

        var grenade = Instantiate(Resources.Load("VFX/" + Name.Replace(" ", string.Empty)), origin,
            Quaternion.LookRotation(m_player.CameraRig.forward)) as GameObject;
        var script = grenade.GetComponent<GravelGrenade>();

        // Damage is the spell's base damage times the wand's damage multiplier. For example, 35 ×
        // 1.2 gives 42.
        script.Instantiate(this, Wand.m_hitMask, this.m_spellDmg * Wand.DmgMp);
        // ForceMode.Force applied once gives a velocity change of force × fixed step / mass. With
        // a 0.02 s step and mass 1, a force of 750 gives about 15 units per second.
        script.RB.AddForce(force, ForceMode.Force);
    }

    public override void AbortSpellCasting(bool discret = false) {
        if (Wielder.m_mode == PlayerMode.DesktopPlayer) {
            InputManager.Instance.ResetRequired = true;
        }

        m_casting = false;

        // The aiming arc's dots and stored arc positions are cleared with the cast.
        Wand.HideDots();
        Wand.m_archPositions.Clear();
    }
    #endregion

    #region Spell States
    public override void OnSpellSelect() {
        m_player.Aim.SetActive(true);
    }
    #endregion

    #region Description Variables
    public override string SpellDamage {
        get {
            return m_spellDmg.ToString();
        }
    }

    public override bool TapHold {
        get {
            return m_tapHold;
        }
    }
    #endregion
}
