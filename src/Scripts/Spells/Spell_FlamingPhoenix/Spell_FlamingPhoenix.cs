/*
 * Flaming Phoenix is a homing projectile whose runway, the distance along the aim ray to its end
 * point, grows while charging and is previewed as a curve. Pressing sets a downward preview offset
 * for head aiming, and IncreaseStat extends the runway and redraws the preview. FireStraight
 * builds the arc from the final runway. FireProjectile waits for the room fire time, spawns with
 * the runway truncated to an int, then Reset hides the preview and restores the starting runway
 * and size.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_FlamingPhoenix : SpellBase_Projectile
{
	private float m_tempRunway;

	private float m_tempSize;

	private Vector3 m_offset;

	/// <summary>
	/// Starting values that Reset restores; the runway is clamped at MaxRunway.
	/// </summary>
	private readonly float StartSize = 0.25f;

	private readonly float StartRunway = 3f;

	private readonly float MaxRunway = 16f;

	/// <summary>
	/// Collision radius at size 1.5; GetCollisionPercentage scales linearly below that.
	/// </summary>
	private float m_maxCollisionRadius = 0.28f;

	protected override void Start()
	{
		base.Start();
		m_projectileBehaviour = ProjectileBehaviour.Homing;
	}

	protected override void OnPress()
	{
		// Head aiming lowers the preview by half a unit; other inputs use no offset.
		m_offset = ((Assets.Scripts.GameControl.Instance.GetInputAim() != AimInput.Head) ? Vector3.zero : (Vector3.up * -0.5f));
		base.OnPress();
	}

	protected override void IncreaseStat()
	{
		if (!m_casting)
		{
			return;
		}
		if (m_player == null)
		{
			return;
		}
		// Rate spans MaxRunway+1-StartRunway, i.e. 14 units per m_castTime, so the clamp hits 16
		// at about 13/14 of the cast; a starting 0 is lifted to StartRunway.
		m_tempRunway += Time.deltaTime * (MaxRunway + 1f - StartRunway) / m_castTime;
		m_tempRunway = Mathf.Clamp(m_tempRunway, StartRunway, MaxRunway);
		m_spellArcPoints[0] = SpawnPosition;
		m_spellArcPoints[2] = m_player.Aim.AimRay.GetPoint(m_tempRunway);
		m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]);
		Wand.CalculateProjectileCurve(m_spellArcPoints, bounceActive: false, showProjection: true, m_offset);
	}

	protected override void FireStraight(int wielderId, bool forceRelease, bool drainEnergy)
	{
		if (drainEnergy)
		{
			DrainEnergy();
		}
		if (!(m_player == null))
		{
			m_spellArcPoints[0] = SpawnPosition;
			m_spellArcPoints[2] = m_player.Aim.AimRay.GetPoint(m_tempRunway);
			m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]);
			Fire(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, wielderId, m_tempSize);
		}
	}

	[PunRPC]
	private void Fire(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId, float size)
	{
		if (!(Wand == null) && (!NetworkUtils.ConnectedToGame || !photonView.removedFromLocalViewList))
		{
			StartCoroutine(FireProjectile(archPositions, moveSpeed, dmg, fireTime, opponentId, size));
		}
	}

	private IEnumerator FireProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId, float size)
	{
		if (PhotonNetwork.connected)
		{
			while (PunSingleton<TimeManager>.Instance.CurrentRoomTime < fireTime)
			{
				yield return null;
			}
		}
		// At StartSize 0.25 the radius is 0.28*0.25/1.5, about 0.047.
		m_collisionRadius = GetCollisionPercentage(size);
		// The runway is truncated to an int, e.g. 9.8 becomes 9.
		object[] instantiationData = new object[7]
		{
			photonView.viewID,
			archPositions,
			moveSpeed,
			dmg * ((Wand != null) ? Wand.DmgMp : 1),
			opponentId,
			PunSingleton<TimeManager>.Instance.CurrentRoomTime - fireTime,
			(int)m_tempRunway
		};
		GameObject go = NetworkUtils.Instantiate(Path, archPositions[0], Quaternion.LookRotation(archPositions[1] - archPositions[0]), 0, instantiationData);
		// Offline, the phoenix is initialised directly with the same runway and scaled damage.
		if (!NetworkUtils.ConnectedToGame)
		{
			FlamingPhoenix phoenix = go.GetComponent<FlamingPhoenix>();
			phoenix.InitialRunwayLength = (int)m_tempRunway;
			phoenix.Initialize(this, archPositions, moveSpeed, dmg * Wand.DmgMp, opponentId, PunSingleton<TimeManager>.Instance.CurrentRoomTime - fireTime);
		}
		// Resets after spawning so the next cast starts from StartRunway with the preview cleared.
		Reset();
	}

	private void Reset()
	{
		Wand.HideDots();
		Wand.m_archPositions.Clear();
		m_tempRunway = StartRunway;
		m_tempSize = StartSize;
		m_collisionRadius = GetCollisionPercentage(StartSize);
	}

	private float GetCollisionPercentage(float size)
	{
		// Mathf.Lerp clamps size/1.5 to 0..1, so sizes above 1.5 give the full radius.
		return Mathf.Lerp(0f, m_maxCollisionRadius, size / 1.5f);
	}
}
