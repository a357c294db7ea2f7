/*
 * Projectile that hits only when its Spell_BloodArrow component can drain mana, and then deals the
 * damage that component supplies instead of the amount passed in.
 */
using Assets.Scripts.AssetImporters;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using Assets.Scripts.ViewModels;
using UnityEngine;

public class BloodArrow : ProjectileMover
{
	protected override void DealDamage(out bool dmgReceived, Collider col, int dmg, Vector3 normal, bool splashDmg)
	{
		var bloodArrow = m_projectileView.GetComponent<Spell_BloodArrow>();
		var canDrainMana = bloodArrow.CanDrainMana(out dmg);

		if (!canDrainMana)
		{
			// No mana drained means no hit, so the base damage path is skipped entirely.
			dmgReceived = false;
			return;
		}

		base.DealDamage(out dmgReceived, col, dmg, normal, splashDmg);
	}
}
