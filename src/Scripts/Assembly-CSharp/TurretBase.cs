/*
 * Base for turrets under a Summoned parent. It caches the parent lookup, tracks match pause
 * through IsPaused, supplies firing points with fallbacks, and routes hits to the summon's
 * durability.
 */
using Assets.Scripts.Controllers;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Spells;
using UnityEngine;

public class TurretBase : SpellBase_Projectile, IDestructableObject, IPauseObject
{
	[Header("Turret")]
	[SerializeField]
	protected LayerMask m_sightMask;

	[SerializeField]
	private Transform m_rotationPivot;

	[SerializeField]
	private Transform[] m_firePositionTfs;

	private Summoned m_summoned;

	protected Summoned Summoned
	{
		// Looked up in the parent hierarchy and cached. If no Summoned parent exists, the lookup
		// repeats on every access.
		get
		{
			if (m_summoned == null)
			{
				m_summoned = GetComponentInParent<Summoned>();
			}
			return m_summoned;
		}
	}

	public Transform RotationPivot => m_rotationPivot;

	public float Durability => Summoned.Durability;

	public bool FreeFire { get; set; }

	public bool IsPaused { get; set; }

	protected override void OnEnable()
	{
		base.OnEnable();
		PauseController.OnMatchPaused += OnPause;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		PauseController.OnMatchPaused -= OnPause;
	}

	public void OnPause(bool pause)
	{
		IsPaused = pause;
	}

	protected Vector3 GetFirePos(int index = 0)
	{
		// A missing or too-short array falls back to the turret's own transform, for example index
		// 2 with only two entries.
		if (m_firePositionTfs == null || m_firePositionTfs.Length <= index)
		{
			return base.transform.position;
		}
		return m_firePositionTfs[index].position;
	}

	protected Vector3 GetFireDirection(int index = 0)
	{
		if (m_firePositionTfs == null || m_firePositionTfs.Length <= index)
		{
			return base.transform.forward;
		}
		return m_firePositionTfs[index].forward;
	}

	public virtual void OnHit(float damage)
	{
		// Damage reaches the summon only offline or on the owning client; other clients ignore the
		// hit.
		if (!(Summoned == null) && (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal))
		{
			Summoned.OnHit(damage);
		}
	}
}
