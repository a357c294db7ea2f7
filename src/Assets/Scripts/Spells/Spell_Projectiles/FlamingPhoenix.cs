/*
 * Homing projectile that first follows a Bezier curve, then steers toward a target and lunges at
 * it. Its damage starts at a quarter of the spell's damage and grows while it decelerates, scaling
 * its core and grow-sound volume with it. When close to and facing the target, FlamingAttack
 * builds a fresh curve straight to the target and keeps boost mode on, so Move keeps following
 * curves. On destruction it can leave a detached disintegrate effect behind.
 */
using UnityEngine;

public class FlamingPhoenix : ProjectileMover
{
	[Header("Phoenix")]
	public float m_boostMovementSpeed = 0.5f;
	public GameObject m_disintegrateEffect;
	public AudioSource m_boostAudioSource;
	public AudioSource m_growAudioSource;

	private Transform m_core;
	private float m_maxVolume = 0.6f;
	private float m_currentTime;
	private float m_tempDmg, m_maxDamage;
	private Vector3 m_startSize, m_maxSize;
	private bool m_boost = true, m_boostPersistant;

	private Vector3 TargetPosition
	{
		// Aims 1.6 units above the target's origin, or at the world origin with no target.
		get { return m_targetTf == null ? Vector3.zero : m_targetTf.position + Vector3.up * 1.6f; }
	}

	public int InitialRunwayLength { get; set; }

	protected override void Start()
	{
		base.Start();

		m_core = transform.RetrieveChild("Core");
		if (m_core != null)
		{
			m_startSize = m_core.localScale;
			m_maxSize = Vector3.one * 1.2f;
		}

		m_maxDamage = m_spell.m_spellDmg;
		// E.g. spell damage 40 starts the phoenix at 10.
		m_tempDmg = m_maxDamage / 4f;
		m_spellDmg = (int) m_tempDmg;

		// Turns on deceleration, during which Decelerate grows the damage.
		m_decreaseSpeed = true;
	}

	protected override void SetProjectileActive(int opponentID)
	{
		base.SetProjectileActive(opponentID);

		// Target choice: the opponent projectile if found, else the first other wielder when there
		// are several, else a temporary object at start tile 1 that outlives the projectile's
		// lifespan by half.
		PhotonView opponentProjectile = PhotonView.Find(opponentID);
		if (opponentProjectile != null)
		{
			m_targetTf = opponentProjectile.transform;
		}
		else if (SceneControl.sm_allWielders.Count > 1 && m_spell != null)
		{
			foreach (Wielder p in SceneControl.sm_allWielders)
			{
				if (p != m_spell.Wand.Wielder)
				{
					m_targetTf = p.transform;
					break;
				}
			}
		}
		else
		{
			GameObject temp = new GameObject("_TempTarget");
			Destroy(temp, m_lifeSpan * 1.5f);
			temp.transform.position = SceneControl.Instance.GetStartTile(1).transform.position;
			m_targetTf = temp.transform;
		}

		Transform glow = transform.RetrieveChild("Glow", true);
		if (glow != null)
		{
			// Glow size follows the first child's scale, e.g. 0.9 gives 1.2.
			glow.GetComponent<ParticleSystem>().startSize = transform.GetChild(0).localScale.x * (16f / 12f);
			glow.gameObject.SetActive(true);
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
	}

	protected override void Decelerate()
	{
		if (m_spellDmg < m_maxDamage)
		{
			// Damage grows 5 per second, so 10 reaching 40 takes six seconds; the lerp starts at
			// 0.25, giving volume 0.225.
			m_tempDmg += Time.deltaTime * 5f;
			m_spellDmg = (int) m_tempDmg;
			float lerp = m_tempDmg / m_maxDamage;

			if (m_growAudioSource != null)
			{
				m_growAudioSource.volume = Mathf.Lerp(0.1f, m_maxVolume, lerp);
			}
			if (m_core != null)
			{
				m_core.transform.localScale = Vector3.Lerp(m_startSize, m_maxSize, lerp);
			}
		}
		else
		{
			// Once full damage is reached, damage, size and deceleration are settled in one step.
			m_spellDmg = m_spell.m_spellDmg;

			if (m_core != null)
			{
				m_core.transform.localScale = m_maxSize;
			}

			m_decreaseSpeed = false;
		}
	}

	protected override void Move()
	{
		// Follows the curve while boosting or with no target; otherwise homes in.
		if (m_targetTf == null || m_boost)
		{
			base.Move();

			// Calculate bezier curves in a way that speeds up as arrow travels.
			m_bezierFollowTime += Time.deltaTime / m_boostMovementSpeed / (BezierLength * (m_returnToSender ? -0.10f : 0.10f));

			// Clamp the bezier follow time to make sure it doesn't reach above max/below min.
			m_bezierFollowTime = Mathf.Clamp01(m_bezierFollowTime);

			// Make sure the object is actually facing it's direction.
			transform.LookAt(transform.position + GetDirection(transform.position, m_bezierFollowTime));

			// Get the bezier point for the current step.
			Vector3 newPosition = Bezier.GetPoint(P0, P1, P2, m_bezierFollowTime);

			// Apply the position to our object.
			transform.position = newPosition;

			// On reaching the end of the curve, boost drops unless persistent, a collision check
			// runs and a new curve starts along the current heading.
			if (Vector3.Distance(transform.position, (m_returnToSender ? P0 : P2)) < 0.01f)
			{
				if (!m_boostPersistant)
				{
					m_boost = false;
				}

				m_returnToSender = false;
				m_followPath = false;

				DetectCollision();

				ResetBezierCurve(transform.forward);
				m_bezierFollowTime = 0f;
				m_followPath = true;
			}
		}
		else
		{
			FollowTarget();
		}
	}

	private void FlamingAttack(int length, bool persistant = false)
	{
		// Skipped while already boosting, so an active lunge is not rebuilt.
		if (m_boost) return; // This should never happen...

		if (persistant)
		{
			#region Sound Effects

			// Boost sound is detached so it keeps playing for two seconds after the projectile may
			// be gone.
			m_boostAudioSource.transform.SetParent(null);
			m_boostAudioSource.gameObject.SetActive(true);
			Destroy(m_boostAudioSource.gameObject, 2.0f);

			#endregion
		}

		Vector3[] ap = new Vector3[3];
		ap[0] = transform.position;
		ap[2] = TargetPosition;
		ap[1] = MathUtils.GetMidPoint(ap[0], ap[2]);

		SetBezierPointsAndLength(ap);
		// This divisor slows curve travel compared with the 0.5 default, and persistence keeps
		// boost on after the curve ends.
		m_boostMovementSpeed = 0.95f;
		m_boostPersistant = true;
		m_boost = true;
	}

	public override void FollowTarget()
	{
		if (m_targetTf == null)
		{
			m_followPath = false;
			return;
		}

		// Adjust aim when close to target.
		if (Vector3.Distance(transform.position, TargetPosition) < 5f &&
		    Vector3.Dot(transform.forward,
		    (TargetPosition - transform.position).normalized) > 0.9f)
		{
			FlamingAttack(10, true);
		}
		else
		{
			// Continuously adjust aim in fliht.
			transform.rotation =
				Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(TargetPosition - transform.position), Time.deltaTime * m_turnSpeed);

			// Move forwards.
			transform.position += transform.forward * Time.deltaTime * m_moveSpeed;
		}
	}

	protected override void ReturnToSender()
	{

	}

	protected override System.Collections.IEnumerator DestroyAfterTime(float waitTime, bool explode)
	{
		// Only the owner clears the projectile's buffered RPCs.
		if (PhotonNetwork.connectedAndReady && 
		    m_projectileView != null &&
		    m_projectileView.owner == PhotonNetwork.player)
		{
			PhotonNetwork.RemoveRPCs(m_projectileView);
		}
		
		var wait = new WaitForSeconds(waitTime);
		yield return (wait);

		// The effect is detached so it survives the destroy, and removed 3 seconds later.
		if (explode && m_disintegrateEffect != null)
		{
			m_disintegrateEffect.transform.SetParent(null);
			m_disintegrateEffect.SetActive(true);
			Destroy(m_disintegrateEffect, 3f);

			wait = new WaitForSeconds(0.1f);
			yield return (wait);

			Destroy(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
