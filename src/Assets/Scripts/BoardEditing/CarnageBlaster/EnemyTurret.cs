/*
 * Aims a turret at its enemy's target whenever a ray reaches a player or shield first. It fires a
 * straight projectile each time the visible time adds up to m_fireInterval.
 */
using UnityEngine;

public class EnemyTurret : MonoBehaviour
{
    public EnemyControl m_enemyControl;
    public GameObject m_projectilePrefab;
    public int m_projectileDamage;

    public float m_fireInterval;
    float m_intervalTime;

    void Update()
    {
        if (m_enemyControl == null || m_enemyControl.m_target == null)
        {
            return;
        }

        if (SightClear())
        {
            transform.rotation = Quaternion.LookRotation((m_enemyControl.GetTargetPoint(1.5f) - transform.position).normalized);
            PrepareToFire();
        }
    }

    void PrepareToFire()
    {
        if (m_projectilePrefab == null)
        {
            return;
        }

        // The timer only runs while sight is clear, so blocked sight pauses it without resetting
        // it; e.g. an interval of 2 at 60 fps fires after about 120 clear frames.
        m_intervalTime += Time.deltaTime;
        if (m_intervalTime < m_fireInterval)
        {
            return;
        }

        m_intervalTime = 0f;
        Fire();   
    }

    void Fire()
    {
        // The path runs from the muzzle through a midpoint to one unit ahead, along the turret's
        // new facing.
        Vector3[] positions = new Vector3[3] { transform.position, MathUtils.GetMidPoint(transform.position, transform.position + transform.forward), transform.position + transform.forward };
        GameObject go = Instantiate(m_projectilePrefab, transform.position, transform.rotation) as GameObject;
        ProjectileMover mover = go.GetComponent<ProjectileMover>();

        if(mover != null)
        {
            mover.Initialize(m_enemyControl.HitMask, SpellBase_Projectile.ProjectileBehaviours.Straight, DamageTypes.OnceContinuous, positions, 1f, m_projectileDamage, -1, 0f);
        }
    }

    bool SightClear()
    {
        Ray ray = new Ray(transform.position, (m_enemyControl.GetTargetPoint(1.5f) - transform.position).normalized);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 50f, m_enemyControl.HitMask))
        {
            // The first HitMask hit within 50 units must carry a player or shield tag; anything
            // else blocks the shot.
            return hit.collider.tag == "Player" || hit.collider.tag == "Player1" || hit.collider.tag == "Shield";
        }

        return false;
    }
}
