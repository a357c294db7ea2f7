using UnityEngine;

public class Spell_Grenade : SpellBase_Projectile
{
	protected override void IncreaseStat()
	{
	}
}
