/*
 * Defense spell that makes its wielder intangible while held. Press drains energy and activates;
 * release or any abort deactivates. Activation goes through a buffered RPC when connected, so
 * every client disables the wielder's collider and shows the effect. Position and rotation are
 * streamed from the owner.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.EnvironmentalSpells;
using UnityEngine;

public class Spell_EtherealForm : SpellBase_Defense
{
	protected override Collider Col
	{
		get 
		{
			if (m_col == null)
			{
				// Uses the player's collider when a player exists, otherwise the dummy's, and
				// stays null without a wielder.
				m_col = Wielder == null
					? null
					: Wielder.Player != null
						? Wielder.Player.GetComponent<Collider>()
						: Wielder.Dummy.GetComponent<Collider>();
			}

			return m_col;
		}
	}

	protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.SerializeView(stream, info);

		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
		}
		else
		{	
			transform.position = (Vector3)stream.ReceiveNext();
			transform.rotation = (Quaternion)stream.ReceiveNext();
		}
	}

	protected override void Start()
	{
		base.Start();

		if (Wand != null)
		{
			Wand.Gas = this;
		}
	}

	protected override void OnPress()
	{
		m_casting = true;
		DrainEnergy();
		SetActive(true);
	}

	protected override void OnHold() { }
	
	protected override void OnRelease(bool forceRelease = false)
	{
		AbortSpellCasting();
	}

	/// <summary>
	/// Empty on purpose in effect: hits on this form are not tracked or absorbed.
	/// </summary>
	public override void OnSpellHit(float dmg, Vector3 hitPoint) { }

	public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
	{
		m_casting = false;
		m_drainMana = false;
		// Mana drain is switched off before DrainEnergy(0), and deactivation plays sound and
		// animation only when the abort is not discret.
		DrainEnergy(0);
		SetActive(false, !discret, !discret);
	}

	protected override void SetActive(bool active, bool playSound = true, bool playAnimation = true)
	{
		if (NetworkUtils.ConnectedToGame)
		{
			// AllBufferedViaServer runs the change on every client including the caster, in server
			// order, and replays it to late joiners.
			photonView.RPC("PunSetActive", PhotonTargets.AllBufferedViaServer, active, playSound, playAnimation);
		}
		else
		{
			PunSetActive(active, playSound, playAnimation);
		}
	}
	
	[PunRPC]
	private void PunSetActive(bool active, bool playSound = true, bool playAnimation = true)
	{
		m_instantiated = active;
		m_drainMana = active;
		// The collider is disabled while active, the reverse of the other shields.
		Col.enabled = !active;
		EffectObj.SetActive(active);
	}
}
