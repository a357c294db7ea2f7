/*
 * Moves a networked spell projectile along a three-point Bezier curve, detects what it is about to
 * hit, and applies the outcome: damage, splash damage, bounces, reflection back to the caster,
 * sound, particle and light effects, and finally destruction. Initialize must run before Start so
 * the curve, speed and masks are set and the lifespan timer gets its real length. Each FixedUpdate
 * adjusts speed, advances along the curve and sphere-casts ahead. A cast hit starts a coroutine
 * that waits until the projectile reaches the hit point, then CollisionDetected picks the reaction
 * by tag. Bounces and returns call ContinueMove to resume flight; all other outcomes go through
 * OnCollision, which schedules destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Utils;
using DG.Tweening;
using UnityEngine;

public class ProjectileMover : BezierFollower, IPauseObject, IEffectEmitter
{
	[SerializeField]
	private UnityEngine.Light m_light;

	[SerializeField]
	private GameObject m_disableOnImpact;

	[SerializeField]
	private GameObject m_decalProjector;

	[SerializeField]
	protected float m_turnSpeed = 2f;

	[SerializeField]
	protected float m_lifeSpan = 10f;

	[Header("Movement"), SerializeField]
	protected bool m_decreaseSpeed;

	[SerializeField]
	protected bool m_increaseSpeed;

	[Header("Init"), SerializeField]
	private AudioSource m_initObj;

	[SerializeField]
	private AudioClip[] m_initSounds;

	[Header("Hit"), SerializeField]
	private bool m_disableCoreOnHit;

	[SerializeField]
	private AudioSource m_hitObj;

	[SerializeField]
	private AudioClip[] m_hitSounds;

	[Header("Bounce"), SerializeField]
	private AudioSource m_bounceObj;

	[SerializeField]
	private AudioClip[] m_bounceSounds;

	[Header("Splash Damage"), SerializeField]
	private LayerMask m_splashDamageMask;

	[SerializeField]
	private bool m_dealSplashDmg;

	[SerializeField]
	protected float m_minSplashDamage;

	[SerializeField]
	private float m_splashRadius;

	/// <summary>
	/// Set on the first resolved hit so CollisionDetected runs once per flight; ContinueMove clears
	/// it after a bounce or return.
	/// </summary>
	protected bool m_collided;

	protected bool m_followPath;

	/// <summary>
	/// When true, Move runs the curve parameter downward from P1 toward P0 instead of upward toward
	/// P2.
	/// </summary>
	protected bool m_returnToSender;

	protected PhotonView m_projectileView;

	protected bool m_initialized;

	protected float m_bezierFollowTime;

	protected int m_currentBounces;

	protected Vector3 m_colPosition;

	protected SpellBase_Projectile m_spell;

	public LayerMask m_hitMask;

	protected ProjectileBehaviour m_behaviour;

	protected DamageType m_dmgType;

	protected Transform m_targetTf;

	/// <summary>
	/// The curve points passed to Initialize, kept so ReturnToSender can restore the original path
	/// and shield deflection can aim back at the launch point.
	/// </summary>
	protected Vector3[] m_originalMoveVectors;

	protected Coroutine m_destroyCoroutine;

	/// <summary>
	/// Cleared once a cast finds a hit, so only one arrival coroutine is pending at a time;
	/// ContinueMove sets it again.
	/// </summary>
	protected bool m_collisionActive;

	private bool m_destroyOnPlayerHit;

	private Coroutine m_arrivalCoroutine;

	private bool m_bounceActive;

	private int m_maxBounces;

	private float m_accelerationValue;

	private float m_defaultLightIntensity;

	protected int m_spellDmg = 4;

	/// <summary>
	/// Stays at -1 unless a Threaded projectile stores a sound index in it, which then overrides
	/// the index chosen in OnHit.
	/// </summary>
	private int m_threadedSfxIndex = -1;

	protected float m_collisionRadius = 0.03f;

	/// <summary>
	/// Lower MoveSpeed means faster travel in Move, so acceleration lerps MoveSpeed down toward
	/// this value.
	/// </summary>
	private float m_maxSpeed = 0.55f;

	/// <summary>
	/// The ray starts one collision radius ahead of the projectile and points along its facing.
	/// </summary>
	private Ray CollisionRay => new Ray(base.transform.position + base.transform.forward * m_collisionRadius, base.transform.forward);

	public float MoveSpeed { get; private set; }

	public bool IsPaused { get; set; }

	public bool Exploded { get; set; }

	public ParticleSystem[] Emitters { get; set; }

	/// <summary>
	/// Subscriptions here are undone in OnDisable; without a SceneControl instance, match reset and
	/// end do not destroy the projectile.
	/// </summary>
	protected virtual void OnEnable()
	{
		PauseController.OnMatchPaused += OnPause;
		if (PunSingleton<SceneControl>.Instance != null)
		{
			PunSingleton<SceneControl>.Instance.OnMatchReset += ManualDestroy;
			PunSingleton<SceneControl>.Instance.OnMatchEnd += ManualDestroy;
		}
	}

	protected virtual void OnDisable()
	{
		PauseController.OnMatchPaused -= OnPause;
		if (PunSingleton<SceneControl>.Instance != null)
		{
			PunSingleton<SceneControl>.Instance.OnMatchReset -= ManualDestroy;
			PunSingleton<SceneControl>.Instance.OnMatchEnd -= ManualDestroy;
		}
	}

	public void OnPause(bool pause)
	{
		// Emitters are fetched again each time so particle systems added after the last fetch are
		// also paused or resumed.
		SetEmitterState(pause ? EmitterState.Pause : EmitterState.Play, base.gameObject, refetchEmitters: true);
		IsPaused = pause;
	}

	protected virtual void Start()
	{
		// The lifespan timer explodes the projectile when it runs out; if Initialize has not run
		// yet the wait is zero and it explodes at once.
		m_destroyCoroutine = StartCoroutine(DestroyAfterTime(m_initialized ? m_lifeSpan : 0f, explode: true));
	}

	protected virtual void FixedUpdate()
	{
		// Pausing, a pending collision or an explosion freezes all movement and collision checks.
		if (!IsPaused && !m_collided && !Exploded)
		{
			if (m_decreaseSpeed)
			{
				Decelerate();
			}
			if (m_increaseSpeed)
			{
				Accelerate();
			}
			if (m_followPath)
			{
				Move();
			}
			DetectCollision();
		}
	}

	public virtual void Initialize(LayerMask hitMask, ProjectileBehaviour behaviour, DamageType dmgType, Vector3[] archPositions, float speed, int damage, int opponentID, float timeOffset)
	{
		m_initialized = true;
		SetBezierPointsAndLength(archPositions);
		PlayInitEffect(archPositions[0]);
		m_originalMoveVectors = archPositions;
		MoveSpeed = speed;
		m_spellDmg = damage;
		m_hitMask = hitMask;
		m_behaviour = behaviour;
		m_dmgType = dmgType;
		// Offsets of 1 or more restart at 0; smaller ones are clamped to 0..0.25, so 0.4 becomes
		// 0.25 and -0.1 becomes 0.
		m_bezierFollowTime = ((timeOffset >= 1f) ? 0f : Mathf.Clamp(timeOffset, 0f, 0.25f));
		base.transform.LookAt(base.transform.position + GetDirection(base.transform.position, m_bezierFollowTime));
		SetProjectileActive(opponentID);
		m_collisionActive = true;
		// The spawn probe uses the hit mask minus the local player's layer bit.
		LayerMask mask = m_hitMask - (1 << PlayerManager.Instance.LocalPlayer.gameObject.layer);
		// A short 0.25 cast checks for something directly in front at spawn; such a hit is
		// resolved now instead of waiting for arrival, so the arrival coroutine the cast just
		// started is stopped.
		if (DetectCollision(out var hit, 0.25f, mask))
		{
			StopCoroutine(m_arrivalCoroutine);
			CollisionDetected(hit);
		}
		else
		{
			m_followPath = true;
		}
	}

	public virtual void Initialize(SpellBase_Projectile spell, Vector3[] archPositions, float speed, int damage, int opponentID, float timeOffset)
	{
		if (spell == null)
		{
			throw new UnityException("ProjectileMover | No spell defined on projectile!");
		}
		m_initialized = true;
		SetBezierPointsAndLength(archPositions);
		PlayInitEffect(archPositions[0]);
		FadeLight(fadeIn: true);
		m_originalMoveVectors = archPositions;
		MoveSpeed = speed;
		m_spellDmg = damage;
		m_spell = spell;
		m_hitMask = spell.HitMask;
		m_behaviour = spell.m_projectileBehaviour;
		m_dmgType = spell.m_dmgType;
		m_projectileView = spell.photonView;
		m_collisionRadius = spell.m_collisionRadius;
		m_bezierFollowTime = ((timeOffset >= 1f) ? 0f : Mathf.Clamp(timeOffset, 0f, 0.25f));
		m_bounceActive = spell.m_bounceActive;
		if (m_bounceActive)
		{
			m_destroyOnPlayerHit = spell.m_destroyOnPlayerHit;
			m_maxBounces = spell.m_maxBounces;
		}
		base.transform.LookAt(base.transform.position + GetDirection(base.transform.position, m_bezierFollowTime));
		// Threaded projectiles reuse opponentID as their hit sound index instead of activating
		// against an opponent.
		if (m_behaviour == ProjectileBehaviour.Threaded)
		{
			m_threadedSfxIndex = opponentID;
		}
		else
		{
			SetProjectileActive(opponentID);
		}
		m_collisionActive = true;
		// The spawn probe leaves out the caster's layer, or the "Player" layer when the spell has
		// no player.
		LayerMask mask = m_hitMask - ((m_spell.m_player == null) ? (1 << LayerMask.NameToLayer("Player")) : (1 << m_spell.m_player.gameObject.layer));
		if (DetectCollision(out var hit, 0.25f, mask))
		{
			StopCoroutine(m_arrivalCoroutine);
			CollisionDetected(hit);
		}
		else
		{
			m_followPath = true;
		}
	}

	protected virtual void SetProjectileActive(int opponentID)
	{
	}

	protected void PlayInitEffect(Vector3 point)
	{
		PlayInitEffect(point, 3f);
	}

	protected void PlayInitEffect(Vector3 point, float timeFrame)
	{
		if (m_initObj != null)
		{
			if (m_initSounds != null && m_initSounds.Length != 0)
			{
				if (m_initSounds.Length == 1)
				{
					m_initObj.clip = m_initSounds[0];
				}
				else if (m_initSounds.Length > 1)
				{
					m_initObj.clip = m_initSounds[UnityEngine.Random.Range(0, m_initSounds.Length)];
				}
			}
			m_initObj.transform.SetParent(null);
			m_initObj.transform.position = point;
			m_initObj.gameObject.SetActive(true);
			Destroy(m_initObj.gameObject, timeFrame);
		}
	}

	protected virtual void Move()
	{
		// MoveSpeed divides the step, so larger values are slower; with deltaTime 0.02, MoveSpeed
		// 0.5 and BezierLength 4 the step is 0.02/0.5/0.4 = 0.05, crossing the curve in 20 steps.
		// A returning projectile uses a negative factor, so the parameter falls toward 0.
		m_bezierFollowTime += Time.deltaTime / MoveSpeed / (BezierLength * ((!m_returnToSender) ? 0.1f : (-0.1f)));
		m_bezierFollowTime = Mathf.Clamp01(m_bezierFollowTime);
		base.transform.LookAt(base.transform.position + GetDirection(base.transform.position, m_bezierFollowTime));
		Vector3 point = Bezier.GetPoint(P0, P1, P2, m_bezierFollowTime);
		base.transform.position = point;
		Vector3 endPoint = (m_returnToSender ? P0 : P2);
		// Near the end point the projectile checks once more for a hit, then continues straight
		// along its facing on a fresh curve of the current length, so it keeps flying until it
		// hits something or its lifespan ends.
		if (Vector3.Distance(base.transform.position, endPoint) < 0.1f)
		{
			m_returnToSender = false;
			m_followPath = false;
			DetectCollision();
			ResetBezierCurve(base.transform.forward * 5f);
			m_bezierFollowTime = 0f;
			m_followPath = true;
		}
	}

	public virtual void FollowTarget()
	{
		if (m_targetTf != null)
		{
			// Aims at the target from a point one unit ahead and moves at MoveSpeed units per
			// second, unlike Move where MoveSpeed slows the curve step.
			Vector3 forward = m_targetTf.position - (base.transform.position + base.transform.forward);
			base.transform.rotation = Quaternion.Lerp(base.transform.rotation, Quaternion.LookRotation(forward), Time.deltaTime * m_turnSpeed);
			base.transform.position += base.transform.forward * Time.deltaTime * MoveSpeed;
		}
		else
		{
			m_followPath = false;
		}
	}

	/// <summary>
	/// Resumes flight after a bounce or return: collision checks are re-armed, the collided guard
	/// is cleared and any acceleration is reset.
	/// </summary>
	protected void ContinueMove()
	{
		m_accelerationValue = 0f;
		m_increaseSpeed = false;
		m_collisionActive = true;
		m_followPath = true;
		m_collided = false;
	}

	protected virtual void Decelerate()
	{
		// Raising MoveSpeed slows curve travel; starting from 0.5 it reaches 10 in about 0.95
		// seconds, after which path following stops.
		MoveSpeed += Time.deltaTime * 10f;
		if (MoveSpeed >= 10f)
		{
			m_decreaseSpeed = false;
			m_followPath = false;
			MoveSpeed = 0.01f;
			m_turnSpeed = 0.1f;
		}
	}

	private void Accelerate()
	{
		m_accelerationValue += Time.deltaTime / MoveSpeed;
		// Mathf.Lerp clamps its factor, so MoveSpeed stays between 1 and m_maxSpeed and drops
		// faster the further along the curve the projectile is.
		MoveSpeed = Mathf.Lerp(1f, m_maxSpeed, m_accelerationValue * m_bezierFollowTime * 1.2f);
		if (!(MoveSpeed > 0.35f))
		{
			m_increaseSpeed = false;
			MoveSpeed = 0.35f;
		}
	}

	/// <summary>
	/// The new curve runs straight from the current position along the given direction for the
	/// current BezierLength, with its middle point halfway.
	/// </summary>
	protected void ResetBezierCurve(Vector3 forward)
	{
		Vector3 endPoint = base.transform.position + forward * BezierLength;
		SetBezierPointsAndLength(base.transform.position, MathUtils.GetMidPoint(base.transform.position, endPoint), endPoint);
	}

	/// <summary>
	/// Reflects the facing about the surface normal and restarts on a straight curve from the
	/// contact point.
	/// </summary>
	protected virtual void Bounce(Vector3 normal)
	{
		PlayBounceSfx();
		ResetBezierCurve(Vector3.Reflect(base.transform.forward, normal));
		m_bezierFollowTime = 0f;
		// P1 is the midpoint of the new straight curve, so this faces the projectile along the
		// reflected direction.
		base.transform.LookAt(P1);
		ContinueMove();
	}

	protected virtual void Bounce(Vector3 reflect, Vector3 deflect, float accuracy)
	{
		PlayBounceSfx();
		// The direction blends from the mirrored direction at accuracy 0 to the direction back to
		// the sender at accuracy 1.
		Vector3 forward = Vector3.Lerp(deflect, reflect, accuracy);
		ResetBezierCurve(forward);
		m_bezierFollowTime = 0f;
		ContinueMove();
	}

	private void PlayBounceSfx()
	{
		if (m_bounceObj != null && m_bounceSounds != null && m_bounceSounds.Length != 0)
		{
			m_bounceObj.transform.SetParent(null);
			m_bounceObj.clip = m_bounceSounds[UnityEngine.Random.Range(0, m_bounceSounds.Length)];
			m_bounceObj.gameObject.SetActive(true);
			Destroy(m_bounceObj.gameObject, m_bounceObj.clip.length);
		}
	}

	protected virtual void ReturnToSender()
	{
		// Lightning strike spells build their own return path from the reversed curve points; the
		// projectile itself changes nothing here.
		if (m_spell != null && m_spell is Spell_LightningStrike)
		{
			Vector3[] archPositions = new Vector3[3] { P2, P1, P0 };
			(m_spell as Spell_LightningStrike).ReturnToSender(archPositions);
			return;
		}
		if (m_behaviour != ProjectileBehaviour.Instant)
		{
			SetBezierPointsAndLength(m_originalMoveVectors);
			m_returnToSender = true;
			// Below 0.1 the projectile is still near the launch point, so the next Move step puts
			// it at P2 and it travels the whole curve back.
			if (m_bezierFollowTime < 0.1f)
			{
				m_bezierFollowTime = 1f;
			}
			ContinueMove();
		}
	}

	protected bool DetectCollision()
	{
		RaycastHit hit;
		return DetectCollision(out hit, 1f, m_hitMask);
	}

	protected bool DetectCollision(out RaycastHit hit, float length)
	{
		return DetectCollision(out hit, length, m_hitMask);
	}

	/// <summary>
	/// Returns false while collision is disarmed or when the cast only finds the projectile's own
	/// transform.
	/// </summary>
	protected bool DetectCollision(out RaycastHit hit, float length, LayerMask hitMask)
	{
		hit = default(RaycastHit);
		if (!m_collisionActive)
		{
			return false;
		}
		if (Physics.SphereCast(CollisionRay, m_collisionRadius, out hit, length, hitMask))
		{
			if (hit.collider.transform == base.transform)
			{
				return false;
			}
			// A hit ahead is not resolved yet: the coroutine waits until the projectile actually
			// reaches it.
			m_arrivalCoroutine = StartCoroutine(AwaitCollisionArrival(hit));
			m_collisionActive = false;
			return true;
		}
		return false;
	}

	private IEnumerator AwaitCollisionArrival(RaycastHit hit)
	{
		// Environment hits store Vector3.zero; anything else stores the hit object's position.
		m_colPosition = (hit.collider.CompareTag("Environment") ? Vector3.zero : hit.transform.position);
		// Waits while the projectile is farther than one collision radius from the hit point and
		// the point is still ahead of its facing.
		while (Vector3.Distance(base.transform.position, hit.point) > m_collisionRadius && Vector3.Dot(base.transform.forward, hit.point - base.transform.position) > 0.1f)
		{
			yield return null;
		}
		CollisionDetected(hit);
	}

	protected virtual void CollisionDetected(RaycastHit hit)
	{
		CollisionDetected(hit.collider, hit.point, hit.normal);
	}

	protected virtual void CollisionDetected(Collider col, Vector3 hitPoint, Vector3 normal)
	{
		// Guards against resolving two hits, for example from the spawn probe and an arrival
		// coroutine.
		if (m_collided)
		{
			return;
		}
		m_collided = true;
		bool enableHitEffect = true;
		int sfxIndex = 0;
		// With no collider, as in Explode, the projectile goes straight to the impact handling
		// with sound index 0.
		if (col == null)
		{
			OnCollision(sfxIndex, col, hitPoint, enableHitEffect);
			return;
		}
		switch (col.gameObject.tag)
		{
		case "Lava":
			sfxIndex = 3;
			break;
		case "Player":
		case "Destructable":
		case "Dummy":
			// Sound index 0 is used for destructables and 2 for players and dummies; lava uses 3
			// and shields 1.
			sfxIndex = (col.gameObject.CompareTag("Destructable") ? 0 : 2);
			// With bounces left the projectile bounces and still damages the target, unless the
			// spell destroys the projectile on player hits.
			if (m_bounceActive && !m_destroyOnPlayerHit && m_currentBounces < m_maxBounces)
			{
				m_currentBounces++;
				Bounce(normal);
				DealDamage(col, m_spellDmg, normal);
				break;
			}
			DealDamage(col, m_spellDmg, normal);
			break;
		case "Environment":
		case "Tile":
			if (m_bounceActive && m_currentBounces < m_maxBounces)
			{
				m_currentBounces++;
				Bounce(normal);
			}
			break;
		case "Shield":
		{
			sfxIndex = 1;
			SpellBase_Defense shield = col.GetComponentInParent<SpellBase_Defense>();
			if (shield == null)
			{
				break;
			}
			shield.OnSpellHit(m_spellDmg, hitPoint);
			// Lightning strike projectiles damage the shield but never reflect or deflect off it.
			if (this is LightningStrike)
			{
				break;
			}
			// A reflective shield sends the projectile back along its own path; returning here
			// skips the impact handling.
			if (shield.m_reflective)
			{
				ReturnToSender();
				return;
			}
			// Deflection uses up bounces while any are left; after that, a shield owned by the
			// same player as the spell still bounces it for free, and a foreign shield steers it
			// partly back toward the sender.
			if (!(this is FlamingPhoenix) && shield.m_deflective)
			{
				if (m_bounceActive && m_currentBounces < m_maxBounces)
				{
					m_currentBounces++;
					Bounce(normal);
				}
				else if (m_spell != null && shield.photonView.owner == m_spell.photonView.owner)
				{
					Bounce(normal);
				}
				else
				{
					Vector3 toSender = (m_originalMoveVectors[0] - base.transform.position).normalized;
					Vector3 mirrored = Vector3.Reflect(base.transform.forward, normal);
					// Accuracy averages how well the hit normal and the direction to the sender
					// line up with the shield's forward; if both dot products are 1 it flies
					// straight back, if both are 0 it mirrors off the surface.
					float accuracy = Mathf.Clamp01((Vector3.Dot(normal, shield.transform.forward) + Vector3.Dot(toSender, shield.transform.forward)) / 2f);
					Bounce(toSender, mirrored, accuracy);
				}
				break;
			}
			break;
		}
		case "KillPlane":
			ManualDestroy();
			break;
		default:
			enableHitEffect = false;
			break;
		}
		// Every bounce calls ContinueMove, which clears the guard, so a bounced projectile skips
		// the impact handling and keeps flying.
		if (m_collided)
		{
			OnCollision(sfxIndex, col, hitPoint, enableHitEffect);
		}
	}

	/// <summary>
	/// Handles the final impact: fades the light, plays the hit effect, applies splash damage,
	/// silences the projectile and schedules its destruction.
	/// </summary>
	protected void OnCollision(int sfxIndex, Collider col, Vector3 hitPoint, bool enableHitEffect)
	{
		FadeLight(fadeIn: false);
		if (enableHitEffect && m_hitObj != null)
		{
			OnHit(sfxIndex);
		}
		// Splash damage is skipped for shield (1) and lava (3) hits and for index 99.
		if (m_dealSplashDmg && sfxIndex != 1 && sfxIndex != 3 && sfxIndex != 99)
		{
			DealSplashDamage(col);
		}
		AudioSource audioSource = base.gameObject.GetComponent<AudioSource>();
		if (audioSource != null)
		{
			audioSource.Stop();
		}
		// Only when a local spectator exists is the projectile's Light component switched off on
		// impact.
		if (PlayerManager.Instance.LocalSpectator != null)
		{
			UnityEngine.Light projectileLight = base.gameObject.GetComponent<UnityEngine.Light>();
			if (projectileLight != null)
			{
				projectileLight.enabled = false;
			}
		}
		// Exploded stops FixedUpdate, and the lifespan timer is cancelled so it cannot explode the
		// projectile a second time.
		Exploded = true;
		if (m_destroyCoroutine != null)
		{
			StopCoroutine(m_destroyCoroutine);
		}
		switch (m_behaviour)
		{
		case ProjectileBehaviour.Arching:
		case ProjectileBehaviour.Straight:
		case ProjectileBehaviour.Threaded:
		case ProjectileBehaviour.Scatter:
		case ProjectileBehaviour.Arrow:
		case ProjectileBehaviour.Tile:
			// With a hit effect the object lingers four seconds, presumably so its effects can
			// finish; without one it goes after 0.1 seconds. Behaviours not listed schedule no
			// destruction here.
			StartCoroutine(DestroyAfterTime((!enableHitEffect) ? 0.1f : 4f));
			break;
		case ProjectileBehaviour.Homing:
			StartCoroutine(DestroyAfterTime(0.1f));
			break;
		case ProjectileBehaviour.Instant:
			StartCoroutine(DestroyAfterTime(m_lifeSpan));
			break;
		}
	}

	protected void DealDamage(Collider col, int dmg, Vector3 normal, bool splashDmg = false)
	{
		DealDamage(out var _, col, dmg, normal, splashDmg);
	}

	protected virtual void DealDamage(out bool dmgReceived, Collider col, int dmg, Vector3 normal, bool splashDmg = false)
	{
		dmgReceived = false;
		// Projectiles initialized without a spell deal no damage through this method.
		if (col == null || m_spell == null)
		{
			return;
		}
		// In the basement, training dummies take the damage instead of any other target.
		if (GameControl.InBasement)
		{
			TrainingDummy trainingDummy = col.GetComponentInParent<TrainingDummy>();
			if (trainingDummy != null)
			{
				DisableDecal();
				dmgReceived = trainingDummy.TakeDamage(dmg);
				return;
			}
		}
		PlayerControl playerControl = col.GetComponentInParent<PlayerControl>();
		if (playerControl != null)
		{
			DisableDecal();
			if (m_spell != null)
			{
				if (splashDmg && playerControl.Wielder == m_spell.Wielder)
				{
					// Splash damage on the spell's own wielder is halved with integer division, so
					// 7 becomes 3.
					dmg /= 2;
				}
				m_spell.AddTotalDamage(dmg);
			}
			dmgReceived = playerControl.Wielder.TakeDamage(m_dmgType, dmg, normal);
			return;
		}
		Dummy dummy = col.GetComponentInParent<Dummy>();
		if (dummy != null)
		{
			DisableDecal();
			dummy.OnHit(m_dmgType, dmg, normal);
			// A direct, unbounced hit on a duplicate dummy sends the projectile back toward its
			// sender.
			if (dummy.IsDuplicate && !splashDmg && m_currentBounces == 0)
			{
				ReturnToSender();
			}
		}
		else if (col.CompareTag("Destructable"))
		{
			TurretBase turret = col.GetComponentInParent<TurretBase>();
			if (turret != null)
			{
				turret.OnHit(dmg);
			}
			else
			{
				// Destructables without a turret get the damage through an upward OnHit message
				// that may have no receiver.
				col.transform.SendMessageUpwards("OnHit", dmg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected void DealSplashDamage(Collider hitCol)
	{
		Collider[] colliders = Physics.OverlapSphere(base.transform.position, m_splashRadius, m_splashDamageMask);
		// Hits are handled in order of tag.
		colliders = colliders.OrderBy((Collider x) => x.tag).ToArray();
		foreach (Collider splashCol in colliders)
		{
			// The collider hit directly already took full damage, so it is skipped here.
			if (splashCol == hitCol)
			{
				continue;
			}
			// Damage falls linearly with distance; with damage 10, minimum 2 and radius 4, a
			// target 1 unit away takes Lerp(10, 2, 0.25) = 8.
			float damage = Mathf.Lerp(m_spellDmg, m_minSplashDamage, Mathf.Clamp01(Vector3.Distance(splashCol.transform.position, base.transform.position) / m_splashRadius));
			if (splashCol.CompareTag("Player") || splashCol.CompareTag("Dummy"))
			{
				// Players and dummies take splash damage only with a clear line from the blast,
				// and the float damage is truncated to an int.
				if (NotShielded(splashCol.transform.position, splashCol.CompareTag("Dummy")))
				{
					DealDamage(splashCol, (int)damage, splashCol.ClosestPointOnBounds(base.transform.position), splashDmg: true);
				}
			}
			else if (splashCol.CompareTag("Destructable"))
			{
				// Destructable damage is divided by the number of colliders found, all tags
				// counted, so 8 shared among 4 colliders gives 2.
				damage /= colliders.Length;
				TurretBase turret = splashCol.GetComponentInParent<TurretBase>();
				if (turret != null)
				{
					turret.OnHit(damage);
				}
				else
				{
					splashCol.transform.SendMessageUpwards("OnHit", damage, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	private bool NotShielded(Vector3 colPosition, bool dummy)
	{
		bool result = true;
		// Aims one unit above the target's position; if the first thing hit within the splash
		// radius is neither a player nor a dummy, the target counts as covered, and hitting
		// nothing counts as open.
		Ray ray = new Ray(base.transform.position, (colPosition + Vector3.up - base.transform.position).normalized);
		if (Physics.Raycast(ray, out var hitInfo, m_splashRadius, m_hitMask) && !hitInfo.collider.CompareTag("Player") && !hitInfo.collider.CompareTag("Dummy"))
		{
			result = false;
		}
		return result;
	}

	protected virtual void OnHit(int sfxIndex)
	{
		// A stored threaded index replaces the index chosen for the hit, and an index past the end
		// of the clip list falls back to 0.
		if (m_threadedSfxIndex >= 0)
		{
			sfxIndex = m_threadedSfxIndex;
		}
		if (sfxIndex >= m_hitSounds.Length)
		{
			sfxIndex = 0;
		}
		if (m_hitSounds != null && m_hitSounds.Length != 0 && m_hitSounds.Length > 0)
		{
			m_hitObj.clip = m_hitSounds[sfxIndex];
		}
		else if (m_hitObj != null)
		{
			// Without hit clips, a child sound player chooses a player sound for index 2 and an
			// object sound otherwise.
			ProjectileSfxPlayer sfxPlayer = m_hitObj.GetComponentInChildren<ProjectileSfxPlayer>();
			if (sfxPlayer != null)
			{
				if (sfxIndex == 2)
				{
					sfxPlayer.SetAudioClip(ProjectileSfxPlayer.SfxTypes.Player);
				}
				else
				{
					sfxPlayer.SetAudioClip(ProjectileSfxPlayer.SfxTypes.Object);
				}
			}
		}
		// The hit effect is detached 0.15 units behind the projectile so it outlives it, and is
		// destroyed after five seconds.
		m_hitObj.transform.position = base.transform.position - base.transform.forward * 0.15f;
		m_hitObj.gameObject.SetActive(true);
		m_hitObj.transform.SetParent(null);
		Destroy(m_hitObj.gameObject, 5f);
		if (base.transform.childCount > 0)
		{
			DisableCore();
		}
	}

	/// <summary>
	/// Hides the projectile body when configured and stops all its particle systems so trails fade
	/// out instead of vanishing.
	/// </summary>
	private void DisableCore()
	{
		if (m_disableCoreOnHit && m_disableOnImpact != null)
		{
			m_disableOnImpact.SetActive(false);
		}
		SetEmitterState(EmitterState.Stop, base.gameObject, refetchEmitters: true);
	}

	private void DisableDecal()
	{
		if (m_decalProjector != null)
		{
			m_decalProjector.SetActive(false);
		}
	}

	public void SetEmitterState(EmitterState newState, GameObject effectParent, bool refetchEmitters = false)
	{
		// The cached emitter list is reused unless a fresh fetch is requested or the cache is
		// empty.
		if (refetchEmitters || Emitters == null || Emitters.Length == 0)
		{
			Emitters = effectParent.GetComponentsInChildren<ParticleSystem>();
		}
		foreach (ParticleSystem emitter in Emitters)
		{
			switch (newState)
			{
			case EmitterState.Play:
				emitter.Play();
				break;
			case EmitterState.Pause:
				emitter.Pause();
				break;
			case EmitterState.Stop:
				emitter.Stop();
				break;
			}
		}
	}

	/// <summary>
	/// Removes the projectile without any impact effect; used on match reset and match end.
	/// </summary>
	public virtual void ManualDestroy()
	{
		if (base.gameObject != null)
		{
			StopAllCoroutines();
			DestroyProjectile(explode: false);
			StartCoroutine(DestroyAfterTime(0f));
		}
	}

	/// <summary>
	/// Cancels the lifespan timer and any pending arrival, then runs the impact handling at the
	/// current position.
	/// </summary>
	public void Explode()
	{
		if (base.gameObject != null)
		{
			StopAllCoroutines();
			DestroyProjectile(explode: true);
		}
	}

	protected virtual IEnumerator DestroyAfterTime(float waitTime, bool explode = false)
	{
		yield return new CustomWaitForSeconds(waitTime);
		DestroyProjectile(explode);
	}

	/// <summary>
	/// The owner removes the projectile's buffered RPCs so players joining later do not replay it.
	/// </summary>
	protected void DestroyProjectile(bool explode)
	{
		if (PhotonNetwork.connectedAndReady && m_projectileView != null && m_projectileView.isMine)
		{
			PhotonNetwork.RemoveRPCs(m_projectileView);
		}
		if (explode)
		{
			// Exploding reuses the impact path with player sound index 2, full hit effect and no
			// collider, so splash damage centres on the projectile.
			OnCollision(2, null, Vector3.zero, enableHitEffect: true);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	protected void FadeLight(bool fadeIn)
	{
		if (m_light != null)
		{
			// The default intensity is captured the first time it is positive and restored on each
			// fade-in.
			if (m_defaultLightIntensity <= 0f)
			{
				m_defaultLightIntensity = m_light.intensity;
			}
			DOTween.Kill(base.gameObject);
			m_light.intensity = ((!fadeIn) ? m_light.intensity : 0f);
			// Fade-in starts from zero and rises over 0.2 seconds; fade-out drops from the current
			// intensity to zero over 0.5 seconds.
			m_light.DOIntensity(fadeIn ? m_defaultLightIntensity : 0f, (!fadeIn) ? 0.5f : 0.2f).SetEase((!fadeIn) ? Ease.InBack : Ease.OutBack);
		}
	}
}
