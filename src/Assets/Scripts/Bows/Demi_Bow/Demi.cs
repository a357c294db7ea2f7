/*
 * Projectile damage handler whose hits take half of the target's current health, floored, instead
 * of a fixed amount. Training dummies in the basement, players, dummies and turrets each derive
 * damage from their own health or durability. Targets at zero or less are skipped.
 * Non-destructable colliders that moved away from the recorded collision position are ignored,
 * unless the player is on an elevator tile.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using Assets.Scripts.ViewModels;
using UnityEngine;
using CollectionExtensions = Assets.Scripts.Utils.CollectionExtensions;

public class Demi : ProjectileMover
{
	protected override void DealDamage(out bool dmgReceived, Collider col, int dmg, Vector3 normal, bool splashDmg = false)
	{
		dmgReceived = false;

		if (col == null)
		{
			return;
		}

		PlayerControl playerControl = null;

		if (GameControl.InBasement == true)
		{
			TrainingDummy trainingDummy = col.GetComponentInParent<TrainingDummy>();
			
			if (trainingDummy != null)
			{
				
				// Half of current HP, floored: 9 HP gives 4, and 0 HP gives 0, which the next
				// check rejects.
				dmg = Mathf.FloorToInt(trainingDummy.CurrentHP / 2f);
				if (dmg >= trainingDummy.CurrentHP) return;

				dmgReceived = trainingDummy.TakeDamage(dmg);

				if (m_spell.Type == Spell.Spell_HailOfDeath || m_spell.Type == Spell.Spell_BloodBolt)
				{
					Transform spine = trainingDummy.transform.RetrieveChild("Dummy.002");
					if (spine != null)
					{
						this.transform.SetParent(spine);
					}
				}

				return;
			}
		}
		else if (!col.CompareTag(Tags.Destructable))
		{
			playerControl = col.GetComponentInParent<PlayerControl>();

			// SqrMagnitude over 0.1 means the collider moved more than about 0.32 units since the
			// collision position was stored.
			if (m_colPosition != Vector3.zero &&
				Vector3.SqrMagnitude(m_colPosition - col.transform.position) > 0.1f)
			{
				if (playerControl == null || !playerControl.Movement.m_onElevatorTile)
				{
					//	If the player has moved then ignore this dmg
					return;
				}
			}
		}

		if (playerControl != null)
		{
			dmg = Mathf.FloorToInt(playerControl.Wielder.HP / 2f);
			if (dmg >= playerControl.Wielder.HP) return;

			if (m_spell != null)
			{
				//	Just in case, shouldnt happen outside training
				if (splashDmg && playerControl.Wielder == m_spell.Wielder)
				{
					// Splash on the caster's own wielder is halved again, so 4 becomes 2 before it
					// is added to the spell's damage total.
					dmg /= 2;
				}

				m_spell.AddTotalDamage(dmg);
			}

			dmgReceived = playerControl.Wielder.TakeDamage(m_dmgType, dmg, normal);
		}
		else
		{
			Dummy dummy = col.GetComponentInParent<Dummy>();
			if (dummy != null)
			{
				dmg = Mathf.FloorToInt(dummy.m_wielder.HP / 2f);
				if (dmg >= dummy.m_wielder.HP) return;

				dummy.OnHit(m_dmgType, dmg, normal);

				// A duplicate hit directly, with no bounces and no splash, sends the projectile
				// back; otherwise these two spell types stick to the dummy.
				if (dummy.IsDuplicate && !splashDmg && m_currentBounces == 0)
				{
					ReturnToSender();
				}
				else if (m_spell.Type == Spell.Spell_HailOfDeath || m_spell.Type == Spell.Spell_BloodBolt)
				{
					transform.SetParent(dummy.transform);
				}
			}
			else if (col.CompareTag(Tags.Destructable))
			{
				var turret = col.GetComponentInParent<TurretBase>();
				if (turret != null)
				{
					dmg = Mathf.FloorToInt(turret.Durability / 2f);
					if (dmg >= turret.Durability) return;

					turret.OnHit(dmg);
				}
				else
				{
					// Destructables without a TurretBase receive the halved damage through an
					// optional OnHit message.
					col.transform.SendMessage("OnHit", dmg, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
