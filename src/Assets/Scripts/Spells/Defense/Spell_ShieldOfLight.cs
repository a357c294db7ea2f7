/*
 * Held shield placed in front of the aim or camera ray while mana lasts, and smoothed on remote
 * clients. The owner streams position and rotation. The first packet after activation carries an
 * extra true flag, so receivers snap into place instead of lerping from a stale pose.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_ShieldOfLight : SpellBase_Defense
{
	/// <summary>
	/// Lowers the shield by 0.2 units when aiming with the head.
	/// </summary>
	private Vector3 m_headOffsetPosition = Vector3.up * -0.2f;
	private Vector3 m_targetPosition;
	private Quaternion m_targetRotation = Quaternion.identity;
	private bool m_justActivated = false;
	/// <summary>
	/// Remote smoothing uses a per-frame lerp factor of frame time times 16, about 0.27 at 60 fps.
	/// </summary>
	private const float LerpSpeed = 16f;

	protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.SerializeView(stream, info);

		if (stream.isWriting)
		{
			// The flag is sent once and then cleared; SetActive sets it again on each activation.
			if (m_justActivated)
			{
				stream.SendNext(true);
				m_justActivated = false;
			}

			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
		}
		else
		{
			// A Vector3 first means a normal update; anything else is the activation flag, which
			// is consumed before snapping.
			if (stream.PeekNext() is Vector3)
			{
				//	Is waiting for next position/rotation updates
				m_targetPosition = (Vector3)stream.ReceiveNext();
				m_targetRotation = (Quaternion)stream.ReceiveNext();
			}
			else
			{
				//	Has just been activated
				stream.ReceiveNext();
				transform.position = m_targetPosition = (Vector3)stream.ReceiveNext();
				transform.rotation = m_targetRotation = (Quaternion)stream.ReceiveNext();
			}
		}
	}

	void LateUpdate()
	{
		// Only copies of other players' shields are smoothed; the owner positions it directly in
		// OnUpdate.
		if (Wielder.Owner.isLocal == false)
		{
			transform.position = Vector3.Lerp(transform.position, m_targetPosition, Time.deltaTime * LerpSpeed);
			transform.rotation = Quaternion.Lerp(transform.rotation, m_targetRotation, Time.deltaTime * LerpSpeed);
		}

	}

	protected override void OnUpdate()
	{
		if (Wand.OutOfEnergy(m_manaDrainPerSecond * Time.deltaTime, m_costType))
		{
			AbortSpellCasting();
			return;
		}

		Wielder.ChangeMana(-m_manaDrainPerSecond * Time.deltaTime);
		
		if (GameControl.Instance.GetInputAim() == AimInput.Head)
		{
			// The shield sits 0.9 units along the ray, taken from the camera for head aim and from
			// the aim ray otherwise.
			transform.position = m_player.Aim.CameraRay.GetPoint(0.9f) + m_headOffsetPosition;
		}
		else
		{
			transform.position = m_player.Aim.AimRay.GetPoint(0.9f);
		}

		transform.rotation = m_player.Aim.AimPivotTransform.rotation;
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

	protected override void SetActive(bool active, bool playSound = true, bool playAnimation = true)
	{
		base.SetActive(active, playSound, playAnimation);
		FadeLight(active);
		m_justActivated = active;
		Col.enabled = active;
		m_drainMana = active;

		if (playSound)
		{
			PlaySound(active ? "shield_of_light_start" : "shield_of_light_end", 0.7f);
		}
	}
}
