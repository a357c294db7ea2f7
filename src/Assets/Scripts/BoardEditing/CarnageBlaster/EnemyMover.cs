/*
 * Steers an enemy toward its EnemyControl target each frame, then sphere-casts 0.35 units ahead.
 * Kamikaze flies at a point 1.6 above the target, and Evading also detours after an Environment
 * hit. Circling closes on a point 4 above the target and then orbits it, with m_evade holding the
 * detour or orbit state.
 */
using UnityEngine;

[RequireComponent(typeof(EnemyControl))]
public class EnemyMover : MonoBehaviour
{
    public enum EnemyMovementBehaviour
    {
        Kamikaze,
        Evading,
        Circling
    }

    [Header("Movement")]
    public float m_moveSpeed = 1f;
    public float m_turnSpeed = 2f;

    public EnemyMovementBehaviour m_movementBehaviour;

    public EnemyControl m_enemyControl;

    public float m_collisionRadius;

    [Header("Circling")]
    public float m_circleSpeed;
    public float m_circleDistance;

    private Vector3 m_evadePoint;

    bool m_evade;

    #region Test Methods

    Ray LookRay { get { return new Ray(transform.position, transform.forward); } }

    Vector3 TargetPoint {
        get
        {
            if (m_movementBehaviour == EnemyMovementBehaviour.Circling)
            {
                return m_enemyControl.GetTargetPoint(4f);
            }

            return m_enemyControl.GetTargetPoint(1.6f);
        }
    }

    #endregion

    void Update()
    {
        // The enemy stays idle until EnemyControl has a target.
        if (m_enemyControl == null || m_enemyControl.m_target == null)
        {
            return;
        }

        Move();

        CheckCollision();
    }

    void Move()
    {
        switch (m_movementBehaviour)
        {
            case EnemyMovementBehaviour.Kamikaze:
                SimpleMove();
                break;
            case EnemyMovementBehaviour.Evading:
                if (m_evade)
                {
                    // Turns toward the detour point and flies forward; the detour ends within 1
                    // unit of it.
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(m_evadePoint - transform.position), Time.deltaTime * m_turnSpeed);
                    transform.position += transform.forward * Time.deltaTime * m_moveSpeed;

                    if ((m_evadePoint - transform.position).magnitude < 1)
                    {
                        m_evade = false;
                    }
                }
                else
                {
                    SimpleMove();
                }
                break;
            case EnemyMovementBehaviour.Circling:
                if (m_evade)
                {                    
                    // Orbits the raised target point about world up at m_circleSpeed degrees per
                    // second while facing it.
                    transform.position = RotatePointAroundPivot(transform.position, TargetPoint, Quaternion.Euler(0f, m_circleSpeed * Time.deltaTime, 0f));                    
                    transform.rotation = Quaternion.LookRotation((TargetPoint - transform.position).normalized);
                }
                else
                {                    
                    SimpleMove();
                }
                // Rechecked after moving, so the enemy switches between chasing and orbiting as
                // its distance crosses m_circleDistance.
                m_evade = (TargetPoint - transform.position).magnitude <= m_circleDistance;
                break;
        }
    }

    void SimpleMove()
    {
        // The Lerp factor is frame-based, e.g. a turn speed of 2 at 60 fps closes about 3% of the
        // remaining angle per frame.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(m_enemyControl.GetTargetPoint(1.6f) - transform.position), Time.deltaTime * m_turnSpeed);
        transform.position += transform.forward * Time.deltaTime * m_moveSpeed;
    }

    /// <summary>
    /// Rotates the offset from the pivot and adds it back, e.g. point (2,0,0) turned 90° around Y
    /// about the origin gives (0,0,-2).
    /// </summary>
    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion angle)
    {
        var dir = point - pivot;
        dir = angle * dir;
        point = dir + pivot;
        return point;
    }

    void CheckCollision()
    {
        RaycastHit hit;
        if (Physics.SphereCast(LookRay, m_collisionRadius, out hit, 0.35f, m_enemyControl.HitMask))
        {
            CollisionDetected(hit);
        }
    }

    void CollisionDetected(RaycastHit hit)
    {
        if (hit.collider == null)
        {
            return;
        }

        // Only player tags reach EnemyControl here; other tags are ignored.
        switch (hit.collider.tag)
        {
            case "Player":
            case "Player1":
                m_enemyControl.OnCollision(hit);
                break;
            case "Environment":
                if (m_movementBehaviour == EnemyMovementBehaviour.Evading)
                {
                    // An ongoing detour is not replaced; the new point is 5 units behind along the
                    // view, 3 up and 2 toward world left.
                    if (!m_evade)
                    {
                        m_evadePoint = LookRay.GetPoint(-5f) + (Vector3.up * 3f) + (Vector3.left * 2);
                        m_evade = true;
                    }
                }
                break;
            default:
                break;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Physics contacts pass a fixed forward normal, and OnCollision then damages the enemy by
        // its full health on any tag.
        m_enemyControl.OnCollision(collision.collider, Vector3.forward);
    }
}
