/*
 * Riccarang projectile damage. In the basement it only damages training dummies. Elsewhere it
 * ignores a non-destructable hit whose collider has moved from the recorded collision position,
 * unless a player is on an elevator tile. Hitting its own caster refunds mana instead of dealing
 * damage, and splash damage to the wielder is halved. A direct hit before any bounce on a
 * duplicate dummy sends it back.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using UnityEngine;

public class Riccarang : ProjectileMover
{
	public int ManaReturnValue { get; set; }

	protected override void DealDamage(out bool dmgReceived, Collider col, int dmg, Vector3 normal, bool splashDmg = false)
	{
		dmgReceived = false;
		if (col == null)
		{
			return;
		}
		PlayerControl playerControl = null;
		if (Assets.Scripts.GameControl.InBasement)
		{
			TrainingDummy trainingDummy = col.GetComponentInParent<TrainingDummy>();
			if (trainingDummy != null)
			{
				dmgReceived = trainingDummy.TakeDamage(dmg);
				if (m_spell.Type == Assets.Scripts.Enums.Spell.Spell_HailOfDeath || m_spell.Type == Assets.Scripts.Enums.Spell.Spell_BloodBolt)
				{
					// HailOfDeath and BloodBolt projectiles stick by parenting to the dummy's
					// named bone when it exists.
					Transform dummyBone = trainingDummy.transform.RetrieveChild("Dummy.002");
					if (dummyBone != null)
					{
						base.transform.SetParent(dummyBone);
					}
				}
				return;
			}
		}
		else if (!col.CompareTag("Destructable"))
		{
			playerControl = col.GetComponentInParent<PlayerControl>();
			// A zero m_colPosition means no position was recorded, so the check is skipped;
			// players on an elevator tile are exempt.
			if (m_colPosition != Vector3.zero && m_colPosition != col.transform.position && (playerControl == null || !playerControl.Movement.m_onElevatorTile))
			{
				return;
			}
		}
		if (playerControl != null)
		{
			if (m_spell != null)
			{
				// Reaching its own caster returns ManaReturnValue mana and deals no damage.
				if (m_spell.m_player != null && m_spell.m_player == playerControl)
				{
					playerControl.Wielder.ChangeMana(ManaReturnValue);
					return;
				}
				if (splashDmg && playerControl.Wielder == m_spell.Wielder)
				{
					// Integer halving: a splash of 15 becomes 7.
					dmg /= 2;
				}
				m_spell.AddTotalDamage(dmg);
			}
			dmgReceived = playerControl.Wielder.TakeDamage(m_dmgType, dmg, normal);
			return;
		}
		Dummy dummy = col.GetComponentInParent<Dummy>();
		if (dummy != null)
		{
			dummy.OnHit(m_dmgType, dmg, normal);
			// Only a direct hit on a duplicate dummy with no bounces yet triggers ReturnToSender.
			if (dummy.IsDuplicate && !splashDmg && m_currentBounces == 0)
			{
				ReturnToSender();
			}
			else if (m_spell.Type == Assets.Scripts.Enums.Spell.Spell_HailOfDeath || m_spell.Type == Assets.Scripts.Enums.Spell.Spell_BloodBolt)
			{
				base.transform.SetParent(dummy.transform);
			}
		}
		else if (col.CompareTag("Destructable"))
		{
			// Destructable objects receive OnHit by SendMessage, and no receiver is required.
			col.transform.SendMessage("OnHit", dmg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
