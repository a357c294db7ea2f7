/*
 * Fires a straight projectile along given points, tagged with the wielder's ID.
 */
using UnityEngine;

public class Spell_LightningStrike : SpellBase_Projectile
{
	public void ReturnToSender(params Vector3[] bezierPoints)
	{
		FireStraight(Wielder.ViewID, bezierPoints);
	}
}
