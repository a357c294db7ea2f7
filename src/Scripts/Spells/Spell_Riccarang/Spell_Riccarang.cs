/*
 * Riccarang is a bouncing projectile spell. While held, it shows the predicted path as one line
 * per segment, up to m_maxBounces+1 segments, and colours segments that hit a player or dummy.
 * Release and abort hide the lines. FireProjectile waits for the room fire time when connected,
 * drains energy, then instantiates the prefab locally, loading it from the spells bundle on first
 * use. It then hands the Riccarang its mana refund for returning to the caster.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Platform;
using Assets.Scripts.Spells;
using UnityEngine;

public class Spell_Riccarang : SpellBase_Projectile
{
	[SerializeField]
	private LineRenderer[] m_trajectoryLines;

	[SerializeField]
	private Material[] m_materials;

	[Header("Riccarang")]
	[SerializeField]
	private int m_manaGainOnReturn = 10;

	protected override void OnHold()
	{
		m_tapHold = !m_readyToFire;
		SetHoldEffectActive(enable: true);
		SetTrajectoryLinesActive(enable: true);
		// Segment count is bounces plus one; the first segment runs from the spawn point to the
		// wand's hit point.
		CalculateTrajectory(m_maxBounces + 1, SpawnPosition, Wand.GetCurrentHitPoint(m_collisionRadius));
		m_readyToFire = true;
		IncreaseStat();
	}

	protected override void OnRelease(bool forceRelease = false)
	{
		SetTrajectoryLinesActive(enable: false);
		base.OnRelease(forceRelease);
	}

	protected override IEnumerator FireProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
	{
		if (NetworkUtils.ConnectedToGame)
		{
			while (PunSingleton<TimeManager>.Instance.CurrentRoomTime < fireTime)
			{
				yield return null;
			}
		}
		DrainEnergy();
		if (m_projectilePrefab == null)
		{
			m_projectilePrefab = MonoSingleton<AssetHandler>.Instance.LoadAsset<GameObject>(Assets.Scripts.Enums.AssetBundleType.Spells, Path);
		}
		// A local, non-networked instance.
		GameObject go = Object.Instantiate(m_projectilePrefab, archPositions[0], Quaternion.LookRotation((archPositions[1] - archPositions[0]).normalized));
		Riccarang riccarang = go.GetComponent<Riccarang>();
		if (riccarang == null)
		{
			yield break;
		}
		riccarang.Initialize(this, archPositions, moveSpeed, dmg * ((Wand != null) ? Wand.DmgMp : 1), opponentId, PunSingleton<TimeManager>.Instance.CurrentRoomTime - fireTime);
		riccarang.ManaReturnValue = m_manaGainOnReturn;
	}

	public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
	{
		SetTrajectoryLinesActive(enable: false);
		// backButtonForce is always passed as false, whatever the caller gave.
		base.AbortSpellCasting(discret, backButtonForce: false);
	}

	private void SetTrajectoryLinesActive(bool enable)
	{
		// Skips when there are too few lines for every segment, or when the first line already has
		// the requested state.
		if (m_trajectoryLines == null || m_trajectoryLines.Length < m_maxBounces + 1 || m_trajectoryLines[0].gameObject.activeSelf == enable)
		{
			return;
		}
		for (int i = 0; i < m_trajectoryLines.Length; i++)
		{
			m_trajectoryLines[i].gameObject.SetActive(enable);
		}
	}

	private void CalculateTrajectory(int trajectoryCount, params Vector3[] originalPoints)
	{
		if (m_trajectoryLines == null || m_trajectoryLines.Length < trajectoryCount)
		{
			return;
		}
		Vector3[] bounceTrajectory = new Vector3[2];
		bool hitPlayer = false;
		// The first segment uses the given points; each later one draws the reflected ray from the
		// previous segment and feeds it forward.
		for (int i = 0; i < trajectoryCount; i++)
		{
			if (i == 0)
			{
				m_trajectoryLines[i].positionCount = originalPoints.Length;
				m_trajectoryLines[i].SetPositions(originalPoints);
				bounceTrajectory = GetBounceTrajectory(out hitPlayer, originalPoints);
			}
			else
			{
				m_trajectoryLines[i].positionCount = 2;
				m_trajectoryLines[i].SetPositions(bounceTrajectory);
				bounceTrajectory = GetBounceTrajectory(out hitPlayer, bounceTrajectory);
			}
			if (hitPlayer)
			{
				// hitPlayer comes from this segment's own ray, so m_materials[1] marks segments
				// that hit a Player or Dummy tag.
				m_trajectoryLines[i].material = m_materials[1];
			}
			else
			{
				m_trajectoryLines[i].material = m_materials[0];
			}
		}
	}

	private Vector3[] GetBounceTrajectory(out bool hitPlayer, Vector3[] prevPoints)
	{
		hitPlayer = false;
		// If the ray hits nothing, the normal stays zero and Vector3.Reflect returns the direction
		// unchanged.
		Vector3 normalized = (prevPoints[1] - prevPoints[0]).normalized;
		Vector3 normal = Vector3.zero;
		Ray ray = new Ray(prevPoints[0], normalized);
		if (Physics.Raycast(ray, out var hitInfo))
		{
			hitPlayer = hitInfo.collider.CompareTag("Player") || hitInfo.collider.CompareTag("Dummy");
			normal = hitInfo.normal;
		}
		// The bounce starts at the segment's second point, not at the ray's hit point.
		ray = new Ray(prevPoints[1], Vector3.Reflect(normalized, normal));
		Vector3[] bounce = new Vector3[2]
		{
			ray.origin,
			Vector3.zero
		};
		// If the reflected ray hits nothing, the end point stays Vector3.zero.
		if (Physics.Raycast(ray, out hitInfo))
		{
			bounce[1] = hitInfo.point;
		}
		return bounce;
	}
}
