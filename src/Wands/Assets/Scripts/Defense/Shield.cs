/*
 * Holding the spell charges the cast cost once, enables the shield and its collider, and calls
 * DrainMana every 0.2 s. Releasing aborts casting. SetActive also plays a start or end sound when
 * playSound is set.
 */
using UnityEngine;
using Assets.Scripts.Spells;

public class Shield : SpellBase_Defense {
    protected override void OnPress() {
    }

    protected override void OnHold() {
		m_casting = true;
        Wand.Wielder.ChangeMana(-GetCastCost(), false);
		SetActive (true);
		InvokeRepeating ("DrainMana", 0.2f, 0.2f);
    }

    protected override void OnRelease(bool forceRelease = false) {
        AbortSpellCasting();
    }

    protected override void SetActive(bool active, bool playSound = true, bool playAnimation = true) {
		base.SetActive (active, playSound, playAnimation);
		Col.enabled = active;

        if (playSound) {
            SoundManager.Instance.PlaySoundAtPoint(active ? "shield_start" : "shield_end", 0.8f, transform.position);
        }
	}
}
