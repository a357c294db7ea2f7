/*
 * Lightning Leash speeds its projectile up while charging, from the speed captured at Start to
 * m_maxSpeed over m_castTime. A maximum below the start speed becomes three times the start speed,
 * e.g. 4 gives 12.
 */
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_LightningLeash : SpellBase_Projectile
{
	[Header("Lightning Leash")]
	public float m_maxSpeed;

	private float m_startMoveSpeed;

	protected override void Start()
	{
		base.Start();
		m_startMoveSpeed = m_moveSpeed;
		if (m_maxSpeed < m_startMoveSpeed)
		{
			m_maxSpeed = m_startMoveSpeed * 3f;
		}
	}

	public override void SpellPress()
	{
		// Restores the start speed so each cast charges from the beginning.
		m_moveSpeed = m_startMoveSpeed;
		base.SpellPress();
	}

	protected override void IncreaseStat()
	{
		if (m_casting)
		{
			m_moveSpeed += Time.deltaTime * (m_maxSpeed - m_startMoveSpeed) / m_castTime;
			m_moveSpeed = Mathf.Clamp(m_moveSpeed, m_startMoveSpeed, m_maxSpeed);
		}
	}
}
