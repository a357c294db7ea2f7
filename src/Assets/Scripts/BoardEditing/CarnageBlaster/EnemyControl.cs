/*
 * Drives an enemy that hurts player wielders on contact and gives mana to its target when killed.
 * A spawner passes the target in through AssignTarget, and damage counts only while a target is
 * set. Once hit points run out, the target gets the mana reward, the optional child enemies spawn
 * with the same target, and then the enemy is destroyed. Match end and reset also destroy it.
 */
using UnityEngine;

public class EnemyControl : MonoBehaviour, IDestructableObject
{
    [Header("General")]
    public float m_hp;
    public float m_manaReturn;
    public float m_collisionDamage;
    public float m_collisionRadius;

    public Wielder m_target;

    [Header("On Destroy")]
    public GameObject m_destroySpawnObj;
    public int m_spawnAmount;

    public LayerMask HitMask { get; private set; }

    public Ray LookRay { get { return new Ray(transform.position, transform.forward); } }

    void OnEnable()
    {
        // Unsubscribed in OnDisable, so a disabled or destroyed enemy is never called by these
        // scene events.
        SceneControl.onMatchEnd += ManualDestroy;
        SceneControl.onReset += ManualDestroy;
    }

    void OnDisable()
    {
        SceneControl.onMatchEnd -= ManualDestroy;
        SceneControl.onReset -= ManualDestroy;
    }

    protected virtual void Start()
    {
        HitMask = (1 << LayerMask.NameToLayer("Player")) |
            (1 << LayerMask.NameToLayer("Player1")) |
            (1 << LayerMask.NameToLayer("Shield")) |
            (1 << LayerMask.NameToLayer("Enemy")) |
            (1 << LayerMask.NameToLayer("Environment")) |
            (1 << LayerMask.NameToLayer("Lava"));

        // A radius of zero or less falls back to half the x scale, so a scale of 2 gives a radius
        // of 1.
        if (m_collisionRadius <= 0f)
        {
            m_collisionRadius = transform.localScale.x / 2;
        }
    }

    public void AssignTarget(Wielder target)
    {
        m_target = target;
    }

    public void OnHit(float damage)
    {
        // Damage is ignored until AssignTarget runs, and again after DestroySelf clears the
        // target.
        if(m_target == null)
        {
            return;
        }

        m_hp -= damage;

        if(m_hp <= 0)
        {
            DestroySelf();
        }
    }

    void DestroySelf()
    {
        if(m_target == null)
        {
            return;
        }

        m_target.ChangeMana(m_manaReturn, false);
        SpawnDestroyObj();
        // Clearing the target makes later OnHit calls return early, so the mana reward is paid
        // only once.
        m_target = null;
    }

    void SpawnDestroyObj()
    {
        if(m_destroySpawnObj == null || m_spawnAmount == 0)
        {
            // With no prefab or a zero amount, the whole root hierarchy is destroyed, not just
            // this object.
            Destroy(transform.root.gameObject);
            return;
        }

        for (int i = 0; i < m_spawnAmount; i++)
        {
            GameObject go = Instantiate(m_destroySpawnObj, transform.position + Random.insideUnitSphere, transform.rotation) as GameObject;
            EnemyControl enemy = go.GetComponent<EnemyControl>();
            if (enemy == null)
            {
                // Spawning stops at the first copy without EnemyControl.
                break;
            }

            enemy.AssignTarget(m_target);
        }

        ManualDestroy();
    }

    void ManualDestroy()
    {
        Destroy(transform.gameObject);
    }

    protected virtual void DealCollisonDamage(Collider col, Vector3 normal)
    {
        PlayerControl player = col.GetComponentInParent<PlayerControl>();
        if (player != null)
        {
            player.Wielder.TakeDamage(DamageTypes.OnceContinuous, m_collisionDamage, normal);
        }
    }

    #region Misc Methods

    public virtual void OnCollision(RaycastHit hit)
    {
        OnCollision(hit.collider, hit.normal);
    }

    public virtual void OnCollision(Collider col, Vector3 normal)
    {
        if (col == null)
        {
            return;
        }

        switch (col.tag)
        {
            case "Player":
            case "Player1":
                DealCollisonDamage(col, normal);
                // Passing the current hp drops it to zero, so any collision kills this enemy once
                // a target is set.
                OnHit(m_hp);
                break;
            default:
                OnHit(m_hp);
                break;
        }
    }

    public Vector3 GetTargetPoint(float height)
    {
        // Returns Vector3.zero when there is no target; a height of 2 gives a point 2 units above
        // the target.
        return m_target != null ? m_target.transform.position + (Vector3.up * height) : Vector3.zero;
    }

    #endregion
}
