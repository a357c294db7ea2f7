/*
 * Dynamite is a thrown projectile whose fuse burns from the press. IncreaseStat accumulates held
 * time, and the projectile spawns with the remaining fuse: castTime minus held time, clamped to
 * zero. The throw lands on the aim ray between 5 and m_maxThrowDistance. When connected, spawning
 * waits until the shared room time reaches the fire time.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_Dynamite : SpellBase_Projectile
{
	private float m_tempFuseTime;

	[Header("Dynamite")]
	[SerializeField]
	private float m_maxThrowDistance = 10f;

	protected override void OnPress()
	{
		m_tempFuseTime = 0f;
		base.OnPress();
	}

	protected override void IncreaseStat()
	{
		m_tempFuseTime += Time.deltaTime;
	}

	protected override void FireStraight(int wielderId, bool forceRelease, bool drainEnergy)
	{
		if (drainEnergy)
		{
			DrainEnergy();
		}
		m_spellArcPoints[0] = SpawnPosition;
		// Aim distance is clamped; with the default maximum, 2 becomes 5 and 14 becomes 10.
		m_spellArcPoints[2] = m_player.Aim.AimRay.GetPoint(Mathf.Clamp(m_player.Aim.AimDistance, 5f, m_maxThrowDistance));
		// The up offset is added to the end point before the midpoint is taken, so the control
		// point rises by half of it.
		m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2] + Vector3.up * m_maxOffset * (Vector3.Distance(m_spellArcPoints[0], m_spellArcPoints[2]) * 0.1f));
		Fire(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, wielderId);
	}

	private void Fire(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
	{
		if (!(Wand == null) && (!NetworkUtils.ConnectedToGame || !photonView.removedFromLocalViewList))
		{
			StartCoroutine(FireProjectile(archPositions, moveSpeed, dmg, fireTime, opponentId));
		}
	}

	protected override IEnumerator FireProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
	{
		if (PhotonNetwork.connected)
		{
			while (PunSingleton<TimeManager>.Instance.CurrentRoomTime < fireTime)
			{
				yield return new WaitForFixedUpdate();
			}
		}
		// Seven entries go to the networked instance: view id, arc, speed, scaled damage,
		// opponent, lateness and remaining fuse.
		object[] instantiationData = new object[7]
		{
			photonView.viewID,
			archPositions,
			moveSpeed,
			dmg * ((Wand != null) ? Wand.DmgMp : 1),
			opponentId,
			PunSingleton<TimeManager>.Instance.CurrentRoomTime - fireTime,
			Mathf.Clamp(m_castTime - m_tempFuseTime, 0f, m_castTime)
		};
		GameObject go = NetworkUtils.Instantiate(Path, archPositions[0], Quaternion.LookRotation(archPositions[1] - archPositions[0]), 0, instantiationData);
		// Offline, the spawned Dynamite is initialised directly; e.g. castTime 3 held 1.2 leaves a
		// 1.8 fuse.
		if (go != null && !NetworkUtils.ConnectedToGame)
		{
			Dynamite dynamite = go.GetComponent<Dynamite>();
			dynamite.InitialTimer = Mathf.Clamp(m_castTime - m_tempFuseTime, 0f, m_castTime);
			dynamite.Initialize(this, archPositions, moveSpeed, dmg * Wand.DmgMp, opponentId, PunSingleton<TimeManager>.Instance.CurrentRoomTime - fireTime);
		}
	}

	/// <summary>
	/// Only blocks a new press while already casting.
	/// </summary>
	public override bool CanCast()
	{
		return !m_casting;
	}
}
