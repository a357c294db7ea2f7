/*
 * Projectile spell whose hold-time stat increase does nothing.
 */
using UnityEngine;
using Assets.Scripts.Spells;

public class Spell_Grenade : SpellBase_Projectile
{
	protected override void IncreaseStat()
	{
	}
}
