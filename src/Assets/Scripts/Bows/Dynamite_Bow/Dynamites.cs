/*
 * Networked dynamite projectile that flies a Bezier arc, detonates on a timer, and reacts to
 * collisions by tag. OnPhotonInstantiate unpacks spawn data into Initialize, and Start then arms
 * the timed detonation. Move advances along the arc and, on reaching its end, checks for a
 * collision and starts a new downward arc. CollisionDetected acts only once per projectile. It
 * deals damage, deflects off shields or shows the attached object; OnHit hides that object again.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Attack;
using Assets.Scripts.Spells.Defense;
using Assets.Scripts.Utils;
using UnityEngine;

public class Dynamite : ProjectileMover
{
	public float InitialTimer { get; set; }

	[Header("Dynamite")]
	[SerializeField]	private GameObject m_attachObj = null;

	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{	
		// Spawn data layout: 0 is the spell's view id, 1 the path points, 2 to 5 the Initialize
		// arguments, 6 the fuse time.
		object[] data = photonView.instantiationData;
		InitialTimer = (float)data[6];
		Initialize(PhotonView.Find((int)data[0]).GetComponent<SpellBase_Projectile>(),
			(Vector3[])data[1],
			(float)data[2],
			(int)data[3],
			(int)data[4], 
			(float)data[5]);
	}

	protected override void Start()
	{
		// An uninitialized dynamite gets a zero wait and so explodes and is removed right away.
		m_destroyCoroutine = StartCoroutine(DestroyAfterTime(m_initialized ? InitialTimer : 0f, true));
	}

	protected override void Move()
	{
		// The step is scaled by arc length, so longer arcs take longer. The negative factor when
		// returning makes time run back toward P0.
		m_bezierFollowTime +=
			(Time.deltaTime / MoveSpeed) /
			(BezierLength * (m_returnToSender ? -0.1f : 0.1f));

		m_bezierFollowTime = Mathf.Clamp01(m_bezierFollowTime);

		transform.LookAt(transform.position + GetDirection(transform.position, m_bezierFollowTime));

		Vector3 pos = Bezier.GetPoint(P0, P1, P2, m_bezierFollowTime);

		transform.position = pos;

		// Arrival within 0.1 units of the target endpoint ends the current arc, whichever
		// direction it was travelling.
		if (Vector3.Distance(transform.position, m_returnToSender ? P0 : P2) < 0.1f)
		{
			m_returnToSender = false;
			m_followPath = false;

			DetectCollision();
			
			// The follow-up arc runs 10 units ahead, then ends 12 ahead and 10 down, so the
			// dynamite keeps falling forward.
			Vector3 p1 = transform.position + transform.forward * 10f;
			Vector3 p2 = transform.position + transform.forward * 12f + Vector3.up * -10f;
			SetBezierPointsAndLength(transform.position, p1, p2);

			m_bezierFollowTime = 0f;
			m_followPath = true;
		}
	}

	protected override void ReturnToSender()
	{
		//	Dont care for this spell
	}

	protected override void CollisionDetected(Collider col, Vector3 hitPoint, Vector3 normal)
	{
		// Guards against handling more than one collision for the same dynamite.
		if (m_collided)
		{
			return;
		}

		m_collided = true;
		bool colliderRecognized = true;

		int sfxIndex = 0;

		if (col == null)
		{
			OnCollision(sfxIndex, col, hitPoint, colliderRecognized);
			return;
		}

		switch (col.gameObject.tag)
		{
			case Tags.Lava:
				sfxIndex = 3;
				break;

			case Tags.Player:
			case Tags.Destructable:
			case Tags.Dummy:
				// Destructables use sound index 0, players and dummies index 2. These cases return
				// before the attach object is shown.
				sfxIndex = col.gameObject.CompareTag(Tags.Destructable)
					? 0
					: 2;

				DealDamage(col, m_spellDmg, normal);
				OnCollision(sfxIndex, col, hitPoint, colliderRecognized);
				return;
			
			
			case Tags.Environment:
			case Tags.Tile:
				break;
				
			case Tags.Shield:
				sfxIndex = 1;
				SpellBase_Defense shield = col.GetComponentInParent<SpellBase_Defense>();
				if (shield == null)
					break;

				shield.OnSpellHit(m_spellDmg, hitPoint);

				if (shield.m_reflective)
				{
					// ReturnToSender is empty here, so a reflective shield just stops further
					// handling.
					ReturnToSender();
					return;
				}
				else if (shield.m_deflective)
				{
					if (shield.photonView.owner == m_spell.photonView.owner)
					{
						//	Changed reflect to standard bounce
						Bounce(normal);
					}
					else
					{
						//	https://docs.unity3d.com/ScriptReference/Vector3.Reflect.html
						Vector3 inDirection = (m_originalMoveVectors[0] - transform.position).normalized;
						Vector3 reflect = Vector3.Reflect(transform.forward, normal);

						// The blend factor is the average of two dot products, clamped to 0 to 1.
						// If both equal 1 it is 1; if their average is negative it is 0.
						float newA = Mathf.Clamp01((Vector3.Dot(normal, shield.transform.forward) + Vector3.Dot(inDirection, shield.transform.forward)) / 2f);

						Bounce(inDirection, reflect, newA);
					}

					return;
				}

				break;
			
			case Tags.KillPlane:
				ManualDestroy();
				break;
			default:
				colliderRecognized = false;
				break;
		}

		// Reached for lava, environment, tiles, unhandled shields, kill planes and unknown tags,
		// but not for a null collider.
		if (m_attachObj != null)
		{
			m_attachObj.SetActive(true);
		}
	}

	protected override void OnHit(int sfxIndex)
	{
		base.OnHit(sfxIndex);

		if (m_attachObj != null)
		{
			m_attachObj.SetActive(false);
		}
	}

	protected override IEnumerator DestroyAfterTime(float waitTime, bool explode)
	{
		yield return new CustomWaitForSeconds(waitTime);

		if (explode)
		{
			// The timed explosion reuses the collision path with sound index 2 and no collider,
			// then waits briefly before removal.
			OnCollision(2, null, Vector3.zero, true);
			yield return new CustomWaitForSeconds(0.1f);
		}

		// Only the owning client destroys the networked object; offline it is destroyed locally.
		if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
		{
			NetworkUtils.DestroyObject(photonView);
		}
	}
}
