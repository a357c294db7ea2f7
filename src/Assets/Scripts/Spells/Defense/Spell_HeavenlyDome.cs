/*
 * Dome shield that follows the wielder while the cast button is held, paying mana each frame.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Utils;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

public class Spell_HeavenlyDome : SpellBase_Defense
{
	protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.SerializeView(stream, info);

		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
		}
		else
		{   
			transform.position = (Vector3)stream.ReceiveNext();
		}
	}

	protected override void OnUpdate()
	{
		// Cost per frame is rate times frame time, for example 10 per second at 0.02 s is 0.2. If
		// the wand cannot pay, the dome ends.
		if (Wand.OutOfEnergy(m_manaDrainPerSecond * Time.deltaTime, m_costType))
		{
			AbortSpellCasting();
			return;
		}

		Wielder.ChangeMana(-m_manaDrainPerSecond * Time.deltaTime);

		transform.position = m_player.Movement.GetPlayerPosition();
	}

	protected override void OnPress() { }

	/// <summary>
	/// The dome starts on hold rather than press, so a short tap does not raise it.
	/// </summary>
	protected override void OnHold()
	{
		m_casting = true;
		DrainEnergy();
		SetActive(true);
	}

	protected override void OnRelease(bool forceRelease = false)
	{
		m_casting = false;
		AbortSpellCasting();
	}

	protected override void SetActive(bool active, bool playSound = true, bool playAnimation = true)
	{
		base.SetActive(active);
		FadeLight(active);
		Col.enabled = active;
		m_drainMana = active;

		if (playSound)
		{
			PlaySound(active ? "heavenly_dome_start" : "heavenly_dome_end", 0.8f);
		}
	}
}
