/*
 * Blood Arrow is a straight projectile. Its flight speed falls from m_moveSpeed toward
 * m_minMoveSpeed while charging, and it flies a shallow arc to the wand's hit point. CanDrainMana
 * scales damage and cost by the wand multiplier, then drains energy if the wielder can afford it.
 */
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_BloodArrow : SpellBase_Projectile
{
	[Header("Blood Arrow")]
	public float m_minMoveSpeed = 0.55f;

	private float m_tempMoveSpeed = 1f;

	protected override void Start()
	{
		base.Start();
		m_projectileBehaviour = Assets.Scripts.Enums.ProjectileBehaviour.Straight;
	}

	public bool CanDrainMana(out int dmg)
	{
		dmg = m_spellDmg * Wand.DmgMp;
		// Cost is current mana times the multiplier, kept between the cast cost and 99. E.g. mana
		// 30, multiplier 1, cast cost 10 gives cost 30, leaving 0, which passes. Mana 40 with
		// multiplier 2 gives 80, which fails.
		float cost = Mathf.Clamp(Wielder.Mana * Wand.DmgMp, GetCastCost(), 99f);
		if (Wielder.Mana - cost < 0f)
		{
			Wand.OutOfEnergy(cost, m_costType);
			return false;
		}
		// Drains offline, or only on the owning client when connected.
		if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
		{
			DrainEnergy();
		}
		return true;
	}

	protected override void IncreaseStat()
	{
		if (m_casting)
		{
			// The step is negative, so speed falls from m_moveSpeed to m_minMoveSpeed over
			// m_castTime; e.g. 1 to 0.55 over 1.5 s loses 0.3 per second.
			m_tempMoveSpeed += Time.deltaTime * (m_minMoveSpeed - m_moveSpeed) / m_castTime;
			m_tempMoveSpeed = Mathf.Clamp(m_tempMoveSpeed, m_minMoveSpeed, m_moveSpeed);
		}
	}

	public override void SpellPress()
	{
		if (!CanCast())
		{
			AbortSpellCasting();
			return;
		}
		m_casting = true;
		m_tempMoveSpeed = m_moveSpeed;
		StopCoroutine("PrepareFire");
		StartCoroutine("PrepareFire");
	}

	protected override void FireStraight(int wielderId, bool forceRelease, bool drainEnergy)
	{
		if (drainEnergy)
		{
			DrainEnergy();
		}
		m_spellArcPoints[0] = SpawnPosition;
		m_spellArcPoints[2] = Wand.GetCurrentHitPoint(m_collisionRadius);
		// The control point is the midpoint raised by a tenth of the distance, so a 10 m shot
		// bulges 1 m.
		m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]) + Vector3.up * (Vector3.Distance(m_spellArcPoints[0], m_spellArcPoints[2]) * 0.1f);
		if (NetworkUtils.ConnectedToGame)
		{
			// A buffered RPC is also delivered to clients that join later.
			photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_tempMoveSpeed, m_spellDmg, FireTime, wielderId);
		}
		else
		{
			CreateProjectile(m_spellArcPoints, m_tempMoveSpeed, m_spellDmg, FireTime, wielderId);
		}
	}
}
