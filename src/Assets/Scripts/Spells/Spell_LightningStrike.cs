/*
 * Lightning Strike projectile spell. Pressing resets the arc points and drains a fixed charge
 * cost. Releasing fires the spell, unless casting is blocked until charged and the charge is not
 * yet ready. ReturnToSender fires straight along given Bezier points.
 */
using UnityEngine;

namespace Assets.Scripts.Spells
{
	public class Spell_LightningStrike : SpellBase_Projectile
	{
		[SerializeField]
		private AudioSource m_abortSound;

		[Header("Lightning Strike")]
		[SerializeField]
		private int m_chargeManaCost = 10;

		protected override void OnPress()
		{
			ResetArcPoints();
			DrainEnergy(m_chargeManaCost);
		}

		public override void SpellRelease(bool forceRelease = false)
		{
			if (!m_casting || m_cooldownActive)
			{
				return;
			}
			if (m_castTime > 0f)
			{
				// With blocking on, a release before the charge is ready aborts instead of firing
				// and plays the optional abort sound.
				if (m_blockUntilCharged && !m_readyToFire)
				{
					AbortSpellCasting();
					if (m_abortSound != null)
					{
						m_abortSound.Play();
					}
					return;
				}
				if (m_prepFireCoroutine != null)
				{
					StopCoroutine(m_prepFireCoroutine);
				}
			}
			m_readyToFire = false;
			GameControl.Instance.Platform.TriggerHaptics(m_spellReleaseHaptics, true);
			OnRelease(forceRelease);
			Wielder.UpdatePlayerPropertyManaUsed();
		}

		public void ReturnToSender(params Vector3[] bezierPoints)
		{
			// Uses the wielder's own view id, no force release and no energy drain.
			FireStraight(Wielder.ViewID, false, false, bezierPoints);
		}
	}
}
