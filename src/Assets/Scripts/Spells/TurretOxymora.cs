/*
 * Summoned turret with two fire points that scans for targets and shoots projectiles at them, on
 * the owning client only. Targets come from spawn events while the turret is enabled and from
 * UpdateTargets, which the scan loop calls with a full refresh whenever the list is empty.
 * RaycastTarget checks the two fire points in turn. When ShouldFire sees a target, Fire launches a
 * three-point straight shot and blocks that fire point until the fire-rate wait ends.
 * FireProjectile then spawns the projectile, picking its asset and damage sign by opponent index.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TurretOxymora : TurretBase
{
    private List<Transform> m_targets = new List<Transform>();
    private bool[] m_fire;
    private WaitForSeconds m_fireRateWait;

    public override Spell Type
    {
        get
        {
            return Spell.Spell_Oxymora;
        }
    }

    protected override string Path
    {
        get
        {
            // Face 0 selects the asset name ending in Projectile_Bad.
            return GetPath(0);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Both events add the new destructable's transform to m_targets. The handlers are removed
        // again in OnDisable.
        Dummy.DestructableSpawned += OnDestructableSpawned;
        Summoned.DestructableSpawned += OnDestructableSpawned;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Dummy.DestructableSpawned -= OnDestructableSpawned;
        Summoned.DestructableSpawned -= OnDestructableSpawned;
        // Stops the scan loop and any pending Fire waits.
        StopAllCoroutines();
    }

    private void OnDestructableSpawned(MonoBehaviour destructable)
    {
        if (destructable == null) { return; }
        if (!m_targets.Contains(destructable.transform))
        {
            m_targets.Add(destructable.transform);
        }
    }

    protected override void Start()
    {
        base.Start();
        // Only the owner, or offline play, scans and fires.
        if (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal) { return; }
        m_fire = new bool[2];
        // Cached once so that every Fire call reuses the same wait of m_fireRate seconds.
        m_fireRateWait = new WaitForSeconds(m_fireRate);
        StartCoroutine(RaycastTarget());
    }

    public void UpdateTargets(bool full = false)
    {
        if (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal) { return; }
        // In the basement only training dummies are gathered; elsewhere a full refresh adds every
        // Dummy body and every StoneDemon.
        if (GameControl.InBasement)
        {
            TrainingDummy[] trainingDummies = FindObjectsOfType<TrainingDummy>();
            if (trainingDummies != null && trainingDummies.Length > 0)
            {
                for (int i = 0; i < trainingDummies.Length; ++i)
                {
                    var targetTf = trainingDummies[i].transform;
                    if (!m_targets.Contains(targetTf))
                    {
                        m_targets.Add(targetTf);
                    }
                }
            }
        }
        else if (full)
        {
            Dummy[] dummies = FindObjectsOfType<Dummy>();
            m_targets.AddRange(dummies.Select(x => x.Movement.Body.transform).ToList());
            StoneDemon[] demons = FindObjectsOfType<StoneDemon>();
            m_targets.AddRange(demons.Select(x => x.transform).ToList());
        }

        // The local player's collider is added on any call that finds it missing, so once a local
        // player exists it is always a candidate target.
        if (PlayerManager.Instance.LocalPlayer != null && !m_targets.Contains(PlayerManager.Instance.LocalPlayer.ColliderTf))
        {
            m_targets.Add(PlayerManager.Instance.LocalPlayer.ColliderTf);
        }
    }

    private IEnumerator RaycastTarget()
    {
        Ray ray;
        RaycastHit hit;
        while (true)
        {
            if (m_targets.Count == 0)
            {
                UpdateTargets(true);
            }
            if (FreeFire)
            {
                // Fire points are checked one at a time, with a CustomWaitForSeconds of 0.1
                // yielded after each whether or not it fired, so one pass over both takes about
                // 0.2 seconds plus a frame.
                for (int i = 0; i < 2; ++i)
                {
                    // A fire point that is still inside its fire-rate wait is skipped.
                    if (!m_fire[i])
                    {
                        Vector3 pos = GetFirePos(i);
                        Vector3 dir = GetFireDirection(i);
                        ray = new Ray(pos, dir);
                        if (ShouldFire(ray, out hit))
                        {
                            m_fire[i] = true;

                            StartCoroutine(Fire(i, hit.point));
                        }
                    }
                    yield return new CustomWaitForSeconds(0.1f);
                }
            }
            yield return null;
        }
    }

    private bool ShouldFire(Ray ray, out RaycastHit hit)
    {
        hit = new RaycastHit();
        if (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal) { return false; }
        for (int i = 0; i < m_targets.Count; ++i)
        {
            if (m_targets[i] == null)
            {
                m_targets.RemoveAt(i);
                continue;
            }
            Vector3 flatTarget = m_targets[i].position;
            // The target is flattened to the turret's height before the cone test. A dot product
            // above 0.9 means the target lies within about 25.8 degrees of the ray direction.
            flatTarget.y = transform.position.y;
            if (Vector3.Dot(ray.direction, Vector3.Normalize(flatTarget - transform.position)) > 0.9f)
            {
                // The ray aims 1.5 units above the target's pivot and is cast up to 50 units
                // against m_sightMask. The first in-cone target whose ray hits anything decides
                // the result, and later targets are not checked.
                Vector3 target = m_targets[i].position + (Vector3.up * 1.5f);
                ray = new Ray(ray.origin, (target - ray.origin).normalized);
                if (Physics.Raycast(ray, out hit, 50, m_sightMask))
                {
                    return hit.collider.CompareTag("Player") || hit.collider.CompareTag("Dummy") || hit.collider.CompareTag("Destructable");
                }
            }
        }
        return false;
    }

    private IEnumerator Fire(int index, Vector3 targetPoint)
    {
        // The path runs from the fire point to the midpoint to the hit point, a straight line
        // given as three points.
        FireStraight(index, false, false, new Vector3[] { GetFirePos(index), MathUtils.GetMidPoint(GetFirePos(index), targetPoint), targetPoint });
        yield return m_fireRateWait;
        // Frees this fire point for the scan loop again.
        m_fire[index] = false;
    }

    protected override IEnumerator FireProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
    {
        if (NetworkUtils.ConnectedToGame)
        {
            // Networked shots wait until the turret is unpaused and the shared room clock reaches
            // the scheduled fireTime.
            while (IsPaused || PunSingleton<Assets.Scripts.TimeManager>.Instance.CurrentRoomTime < fireTime)
            {
                yield return null;
            }
        }

        GameObject go = Instantiate(MonoSingleton<AssetHandler>.Instance.LoadAsset<GameObject>(AssetBundleType.Spells, GetPath(opponentId)), archPositions[0], Quaternion.LookRotation((archPositions[1] - archPositions[0]).normalized));
        // Opponent 0 deals dmg unchanged; any other index deals floor(dmg * -0.5), so 10 becomes
        // -5 and 5 becomes -3. The last argument is how far the room clock already is past
        // fireTime.
        go.GetComponent<ProjectileMover>().Initialize(this, archPositions, moveSpeed, Mathf.FloorToInt(dmg * (opponentId == 0 ? 1f : -0.5f)), -1, PunSingleton<Assets.Scripts.TimeManager>.Instance.CurrentRoomTime - fireTime);
        if (Summoned != null && photonView.owner.isLocal)
        {
            // Only the owner reports half the damage to the summoned object's OnHit.
            Summoned.OnHit(dmg * 0.5f);
        }
    }

    private string GetPath(int faceIndex)
    {
        // Strips the "(Clone)" suffix from the summoned object's name, so a name of Turret(Clone)
        // with face 1 gives TurretProjectile_Good.
        return string.Format("{0}Projectile_{1}", Summoned.name.Replace("(Clone)", string.Empty), faceIndex == 0 ? "Bad" : "Good");
    }
}
