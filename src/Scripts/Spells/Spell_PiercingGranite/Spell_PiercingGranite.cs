/*
 * Piercing Granite raises damage while charging, from its starting damage toward m_maxDmg; a float
 * accumulator is floored into m_spellDmg.
 */
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_PiercingGranite : SpellBase_Projectile
{
	[Header("Piercing Granite")]
	public int m_maxDmg;

	private float m_tempDmg;

	private int m_startSpellDmg;

	protected override void Start()
	{
		base.Start();
		m_startSpellDmg = m_spellDmg;
		if (m_maxDmg < m_startSpellDmg)
		{
			m_maxDmg = m_startSpellDmg * 3;
		}
	}

	public override void SpellPress()
	{
		m_spellDmg = m_startSpellDmg;
		m_tempDmg = m_spellDmg;
		base.SpellPress();
	}

	protected override void IncreaseStat()
	{
		if (m_casting)
		{
			// E.g. start 10, max 30, cast time 2 adds 10 per second; after 0.95 s that is 19.5,
			// floored to 19.
			m_tempDmg += Time.deltaTime * (float)(m_maxDmg - m_startSpellDmg) / m_castTime;
			m_tempDmg = Mathf.Clamp(m_tempDmg, m_startSpellDmg, m_maxDmg);
			m_spellDmg = Mathf.FloorToInt(m_tempDmg);
		}
	}
}
