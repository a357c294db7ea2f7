/*
 * Stone demon turret that picks a target, fires only while facing it with clear sight, and spends
 * its summon's durability per shot. UpdateRaycasts refreshes m_sightClear every 0.1 s, and Update
 * advances the fire timer while aimed. WaitForFire starts Fire once the timer reaches
 * m_fireRateActual. Fire charges, shoots, picks a new target and fades back. Targeting and firing
 * run only offline or on the owning client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Spells;
using Assets.Scripts.Utils;
using UnityEngine;

public class TurretDemon : TurretBase
{
	private Vector3 m_localStartPos;

	private float m_fireRateActual;

	private float m_nextFireTime;

	private float m_currentChargeTime;

	private RaycastHit m_sightHit;

	private Ray m_turretRay;

	private bool m_destroy;

	private bool m_sightClear;

	private bool m_targetCaster;

	private Vector3 TargetPoint => TargetTf.position + Vector3.up * 1.5f;

	public override Assets.Scripts.Enums.Spell Type => Assets.Scripts.Enums.Spell.Spell_StoneDemon;

	public Transform TargetTf { get; private set; }

	protected override string Path => $"{m_projectilePrefab.name}";

	protected override void OnDisable()
	{
		base.OnDisable();
		// The coroutine is started by name, and Unity's string StopCoroutine only stops coroutines
		// started that way.
		StopCoroutine("UpdateRaycasts");
	}

	public void SetSpellVariables()
	{
		if (!(Summoned == null))
		{
			SpellBase_Summon summonSpell = Summoned.Spell as SpellBase_Summon;
			m_spellDmg = summonSpell.ProjectileDamage;
			m_targetCaster = summonSpell.CanTargetCaster;
		}
	}

	protected override void Start()
	{
		base.Start();
		// The first shot comes after half the interval of aimed time. For example, m_fireRate 3
		// gives an interval of 2 and a starting timer of 1.
		m_fireRateActual = m_fireRate - 1f;
		m_nextFireTime = m_fireRateActual / 2f;
		if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
		{
			StartCoroutine("UpdateRaycasts");
		}
	}

	private void Update()
	{
		if (IsPaused || (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal) || Summoned == null || m_destroy)
		{
			return;
		}
		if (TargetTf == null)
		{
			UpdateTarget();
			return;
		}
		if (Summoned.IsPrisonActive)
		{
			return;
		}
		if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
		{
			Vector3 position = TargetTf.position;
			position.y = base.transform.position.y;
			// A dot product above 0.95 means the flat direction to the target lies within about 18
			// degrees of forward. The timer only grows while aimed and in sight.
			if (Vector3.Dot(base.transform.forward, Vector3.Normalize(position - base.transform.position)) > 0.95f && m_sightClear)
			{
				WaitForFire(TargetPoint);
				m_nextFireTime += Time.deltaTime;
			}
		}
	}

	public void UpdateTarget()
	{
		if (m_destroy || (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal))
		{
			return;
		}
        // In the basement a random training dummy is chosen. Elsewhere, dummy bodies and Oxymora
        // are gathered. With none, the caster is targeted only if CanTargetCaster was set. A
        // single target is taken without a sight check, and several go to GetBestTarget.
        if (GameControl.InBasement)
        {
            Assets.Scripts.Player.TrainingDummy[] trainingDummies = Object.FindObjectsOfType<Assets.Scripts.Player.TrainingDummy>();
            if (trainingDummies != null && trainingDummies.Length != 0)
            {
                TargetTf = trainingDummies[Random.Range(0, trainingDummies.Length)].transform;
            }
        }
        else
        {
            List<Transform> targets = new List<Transform>();
            targets.AddRange(Object.FindObjectsOfType<Assets.Scripts.Player.Dummy>().Select((x) => x.Movement.Body.transform));
            targets.AddRange(Object.FindObjectsOfType<Oxymora>().Select((x) => x.transform));
            if (targets == null || targets.Count == 0)
            {
                if (Summoned == null || Summoned.Spell == null)
                {
                    return;
                }
                if (m_targetCaster)
                {
                    TargetTf = Summoned.Spell.Wielder.Player.ColliderTf;
                }
            }
            else if (targets.Count == 1)
            {
                TargetTf = targets[0].transform;
            }
            else
            {
                TargetTf = GetBestTarget(targets.ToArray());
            }
        }
	}

	private Transform GetBestTarget(Transform[] targetTfs)
	{
		// Chooses the nearest target by ground distance whose ray toward the fire point first hits
		// this turret. Targets 100 or more units away, or all hidden, leave the result null.
		float closestDistance = 100f;
		Transform result = null;
		for (int i = 0; i < targetTfs.Length; i++)
		{
			Transform target = targetTfs[i];
			if (target == null)
			{
				continue;
			}
			float distance = MathUtils.Distance2D(base.transform.position, target.transform.position);
			Ray ray = new Ray(target.transform.position + Vector3.up * 1.5f, (GetFirePos() - (target.transform.position + Vector3.up * 1.5f)).normalized);
			if (SightClear(ray) && distance < closestDistance)
			{
				closestDistance = distance;
				result = target;
			}
		}
		return result;
	}

	public override void AddTotalDamage(int value)
	{
		if ((bool)Summoned && (bool)Summoned.Spell)
		{
			Summoned.Spell.AddTotalDamage(value);
		}
	}

	private void WaitForFire(Vector3 targetPoint)
	{
		// Fires only with FreeFire set and the timer at the interval. Restarting Fire drops any
		// charge in progress.
		if (FreeFire && !(m_nextFireTime < m_fireRateActual))
		{
			m_nextFireTime = 0f;
			StopCoroutine("Fire");
			StartCoroutine("Fire", targetPoint);
		}
	}

	private IEnumerator Fire(Vector3 targetPoint)
	{
		// Charges over one second, raising the summon's dissolve value from 0 to 1. An active
		// prison ends the coroutine without firing.
		m_currentChargeTime = 0f;
		float t = 0f;
		while (t < 1f)
		{
			m_currentChargeTime += Time.deltaTime;
			t = ((!Summoned.IsPrisonActive) ? (m_currentChargeTime / 1f) : 0f);
			Summoned.SetDissolveRenderer(1, Mathf.Lerp(0f, 1f, t));
			if (Summoned.IsPrisonActive)
			{
				yield break;
			}
			yield return null;
		}
		Summoned.PlaySound("stone_demon_shoot");
		// Each shot costs the summon m_castCostFirst of durability, applied as a hit.
		Summoned.OnHit(m_castCostFirst);
		FireStraight(-1, forceRelease: false, drainEnergy: false, GetFirePos(), MathUtils.GetMidPoint(GetFirePos(), targetPoint), targetPoint);
		UpdateTarget();
		m_currentChargeTime = 0f;
		t = 0f;
		// Fades the dissolve value back to 0 over 0.25 s.
		while (t < 1f)
		{
			m_currentChargeTime += Time.deltaTime;
			t = m_currentChargeTime / 0.25f;
			Summoned.SetDissolveRenderer(1, Mathf.Lerp(1f, 0f, t));
			yield return null;
		}
	}

	public override void OnHit(float damage)
	{
		if (!m_destroy)
		{
			base.OnHit(damage);
		}
	}

	private IEnumerator UpdateRaycasts()
	{
		while (true)
		{
			// The ray runs from the target point back toward the fire position. Sight counts as
			// clear only if the first hit within 50 units on m_sightMask is this turret.
			m_turretRay = ((!(TargetTf != null)) ? new Ray(base.transform.position, base.transform.forward) : new Ray(TargetPoint, (GetFirePos() - TargetPoint).normalized));
			m_sightClear = SightClear();
			yield return new CustomWaitForSeconds(0.1f);
		}
	}

	private bool SightClear()
	{
		if (TargetTf == null)
		{
			return false;
		}
		if (Physics.Raycast(m_turretRay, out m_sightHit, 50f, m_sightMask) && m_sightHit.transform == base.transform)
		{
			return true;
		}
		return false;
	}

	private bool SightClear(Ray ray)
	{
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 50f, m_sightMask) && hit.transform == base.transform)
		{
			return true;
		}
		return false;
	}
}
