/*
 * Rapid-fire projectile spell that fires one straight shot every m_fireRate seconds while held.
 * Each shot lands around the aim hit point with random jitter. The first arrow of each press costs
 * triple mana.
 */
using UnityEngine;

public class Spell_HailOfDeath : SpellBase_Projectile
{
	private float m_nextFire = 0f;
	private bool m_instantiated;
	public bool m_firstArrow;

	protected override void Start()
	{
		base.Start();

		m_projectileBehaviour = ProjectileBehaviours.Straight;
	}

	protected override void IncreaseStat()
	{
		// E.g. fire rate 0.2 with 0.05-second frames fires on every fourth call.
		if (!(m_nextFire >= m_fireRate))
		{
			m_nextFire += Time.deltaTime;
			return;
		}
		m_nextFire = 0f;
		
		// Running out of mana aborts the cast.
		if (Wand.OutOfMana(m_manaCost))
		{
			AbortSpellCasting();
			return;
		}

		FireStraight(-1);
	}

	protected override void OnPress()
	{
		m_nextFire = 0;
		m_firstArrow = true;
	}

	// Overwriting the Fire() function.
	protected override void FireStraight(int opponentID)
	{
		// Select a random position in front of the aim hit point + some randomness offset.
		m_spellArcPoints[0] = Wand.TipPos;
		// Jitters the end point along the camera's right and up axes by three quarters of a random
		// offset.
		m_spellArcPoints[2] = Wand.GetCurrentHitPoint() + m_player.CameraRig.right * Random.Range(-m_minOffset, m_maxOffset) * 0.75f +
		                      m_player.CameraRig.up * Random.Range(-m_minOffset, m_maxOffset) * 0.75f;
		// Arc is raised by a tenth of its length, e.g. 2 units over 20.
		m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]) +
		                      Vector3.up * (Vector3.Distance(m_spellArcPoints[0], m_spellArcPoints[2]) * 0.1f);
		if (NetworkUtils.ConnectedToGame)
		{
			// Sent buffered via server with no opponent target.
			photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentID);
		}
		else
		{
			CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentID);
		}
	}

	public override bool DrainMana()
	{
		if (Wand != null && (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal))
		{
			// E.g. mana cost 5 charges 15 for the first arrow of a press, then 5 per arrow.
			Wand.Wielder.ChangeMana(m_firstArrow ? -((int) (m_manaCost * 3.0f)) : -m_manaCost, false);
			if (m_firstArrow) m_firstArrow = false;
			return true;
		}
		return false;
	}
}
