/*
 * Moves a physics-driven grenade. While in flight, it points along its velocity and sphere-casts
 * ahead for surfaces. When a hit is found, it waits until it reaches the hit point, then bounces
 * or reverses, and only then turns its own collider on. A timer started at launch, or contact with
 * a player or dummy, triggers the explosion. The explosion damages each player root in range once,
 * breaks destructables and sets off nearby grenades.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class GravelGrenade : MonoBehaviour {

    public GameObject m_explosionEffect;

    private Ray CollisionRay {
        // The ray starts one collision radius ahead of the centre, along the grenade's forward
        // direction.
        get { return new Ray(transform.position + transform.forward * m_collisionRadius, transform.forward); }
    }

    private SphereCollider m_col;
    private Rigidbody m_rb;
    private LayerMask m_hitMask;

    private bool m_collided = false;
    private bool m_explode = false;

    /// <summary>
    /// These defaults are replaced by the spell's values in Instantiate.
    /// </summary>
    private float m_effectiveRange = 3.0f;
    private float m_collisionRadius = 0.105f;

    private float m_startRadius, m_endRadius;

    private Vector3 m_startScale, m_endScale;

    private float m_dmg = 25;

    /// <summary>
    /// The SphereCollider is fetched lazily on first use.
    /// </summary>
    private SphereCollider Col {
        get {
            if(m_col == null) {
                m_col = GetComponent<SphereCollider>();
            }

            return m_col;
        }
    }

    public Rigidbody RB {
        get {
            if (m_rb == null) {
                m_rb = GetComponent<Rigidbody>();
            }

            return m_rb;
        }
    }

    private void OnEnable() {
        SceneControl.onReset += ManualDestroy;
        SceneControl.onMatchEnd += ManualDestroy;
    }

    private void OnDisable() {
        SceneControl.onReset -= ManualDestroy;
        SceneControl.onMatchEnd -= ManualDestroy;

        // This also cancels a pending EnableCollisionDetection.
        CancelInvoke();
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawRay(CollisionRay);

        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, m_collisionRadius);
    }

    public void Instantiate(Spell_GravelGrenade spell, LayerMask mask, float dmg) {
        // The collider stays off until a bounce or reflection, so OnCollisionEnter does not fire
        // during the first flight.
        Col.enabled = false;

        m_hitMask = mask;
        m_collisionRadius = spell.m_collisionRadius;
        m_effectiveRange = spell.m_effectiveRange;
        m_dmg = dmg;

        // Starting the coroutine by name keeps the fuse cancellable, and StopAllCoroutines stops
        // it when a player or another grenade's blast triggers an earlier explosion.
        StartCoroutine("Explode", spell.m_explodeTime);

        // A hit within 3 units at launch sets m_collided at once. Update then stops casting and
        // the grenade flies toward that hit.
        if (!DetectInitialCollision(3.0F)) {
            Invoke("EnableCollisionDetection", 0.05F);
        }
    }

    private void Update() {
        // After a hit, orientation and casting stop until m_collided is cleared again.
        if (m_collided) {
            // Nothing.
        }
        else {
            transform.rotation = Quaternion.LookRotation(RB.velocity);
            DetectCollision();
        }
    }

    /// <summary>
    /// Hits are checked in array order, and colliders under the local player's root are skipped.
    /// Hitting this grenade's own collider ends the whole check with no collision. The first other
    /// hit starts the arrival wait.
    /// </summary>
    private bool DetectInitialCollision(float length) {
        var hits = Physics.SphereCastAll(CollisionRay, m_collisionRadius, length, m_hitMask);

        if (hits.Length == 0) {
            return false;
        }

        foreach (var hit in hits) {
            if (hit.collider.transform.root == SceneControl.Instance.LocalPlayer.transform) {
                continue;
            }

            if(hit.collider.transform == transform) {
                return false;
            }

            StartCoroutine(AwaitCollisionArrival(hit));

            m_collided = true;
            return true;
        }

        return false;
    }

    private bool DetectCollision() {
        RaycastHit hit;
        // In flight, the sweep reaches 1 unit ahead each frame.
        return DetectCollision(out hit, 1);
    }

    private bool DetectCollision(out RaycastHit hit, float length) {
        hit = new RaycastHit();

        if (Physics.SphereCast(CollisionRay, m_collisionRadius, out hit, length, m_hitMask)) {
            if (hit.collider.transform == transform) {
                return false;
            }

            StartCoroutine(AwaitCollisionArrival(hit));

            m_collided = true;
            return true;
        }

        return false;
    }

    private IEnumerator AwaitCollisionArrival(RaycastHit hit) {
        // The wait ends once the grenade is within one radius of the hit point, or once the point
        // is no longer ahead. It counts as ahead while the dot product with forward stays above
        // 0.1. This covers grenades that pass the point between frames.
        while(Vector3.Distance(transform.position, hit.point) > m_collisionRadius && 
            Vector3.Dot(transform.forward, hit.point - transform.position) > 0.1f) {
            yield return null;
        }

        if (hit.collider.CompareTag("Mirror")) {
            ReturnToSender();
        }
        else {
            Bounce(hit.normal);
        }
    }

    private void OnCollisionEnter(Collision colData) {
        // Contacts only count after a sweep hit has set m_collided. The collider is also off until
        // Bounce or ReturnToSender.
        if (!m_collided) {
            return;
        }

        var col = colData.collider;

        if (col != null) {
            switch (col.tag) {
                case "Player":
                case "Dummy":
                    StopAllCoroutines();
                    // A short 0.1 s fuse replaces the launch timer.
                    StartCoroutine("Explode", 0.1f);
                    break;

                case "Lava":
                    InstantiateExplosionEffect();
                    break;

                case "Mirror":
                    ReturnToSender();
                    break;

                case "KillPlane":
                    ManualDestroy();
                    break;
            }
        }
    }

    #region Su Calculo Actions
    private void EnableCollisionDetection() {
        m_collided = false;
    }

    private void EnableCollider() {
        Col.enabled = true;
    }

    private void Bounce(Vector3 normal) {
        // The velocity is zeroed so the reflected impulse alone sets the new direction.
        RB.velocity = Vector3.zero;

        // For a flat floor the normal is up, so mp is 1 and the impulse is 7. For a steeper
        // surface, mp falls to 0.95 or below and the impulse is 1.5.
        var mp = Vector3.Dot(Vector3.up, normal);

        RB.AddForce(Vector3.Reflect(transform.forward, normal) * (mp > 0.95f ? mp * 7 : 1.5f), ForceMode.Impulse);
        EnableCollider();
    }

    private void ReturnToSender() {
        // The impulse is minus twice the velocity. For a mass of 1, the velocity goes from v to
        // -v.
        RB.AddForce(-RB.velocity * 2.0f,ForceMode.Impulse);
        EnableCollider();
    }

    public IEnumerator Explode(float timer) {
        yield return new WaitForSeconds(timer);

        InstantiateExplosionEffect();

        // Destroy inside InstantiateExplosionEffect takes effect at the end of the frame. The
        // overlap check therefore still uses this position.
        var touchedColliders = Physics.OverlapSphere(transform.position, m_effectiveRange, m_hitMask);

        if (touchedColliders.Length > 0) {
            var roots = new HashSet<Transform>();

            foreach (var col in touchedColliders) {
                // Each player or dummy root is damaged once, even when several of its colliders
                // are in range. Destructables are not recorded, so each of their colliders sends
                // the message.
                if (roots.Contains(col.transform.root)) {
                    continue;
                }

                if (col.CompareTag("Player") || col.CompareTag("Dummy")) {
                    roots.Add(col.transform.root);
                    DealDamage(col);
                }
                else if (col.CompareTag("Destructable")) {
                    col.transform.root.SendMessage("DestroyObject", false);
                }
                else if (col != Col) {
                    var grenade = col.GetComponent<GravelGrenade>();

                    if (grenade != null) {
                        grenade.StopAllCoroutines();
                        grenade.StartCoroutine(grenade.Explode(0.15f));
                    }
                }
            }
        }
    }

    private void DealDamage(Collider col) {
        if (col == null) {
            return;
        }

        // In the Tutorial scene a TrainingDummy parent takes damage. A PlayerControl under the
        // same root can be hit as well.
        if (string.Equals(SceneManagerHelper.ActiveSceneName, "Tutorial")) {
            var dummy = col.GetComponentInParent<TrainingDummy>();

            if (dummy != null) {
                dummy.TakeDamage(m_dmg);
            }
        }

        var player = col.transform.root.GetComponentInChildren<PlayerControl>();

        if (player != null) {
            player.Wielder.TakeDamage(DamageTypes.OnceContinuous, m_dmg, 
                col.ClosestPointOnBounds(transform.position));
        }
    }

    private void InstantiateExplosionEffect() {
        if(m_explosionEffect == null) {
            // If no effect is assigned, the first child is used.
            m_explosionEffect = transform.GetChild(0).gameObject;
        }

        // The effect is detached so it survives this object's destruction. It is then removed
        // after 5 seconds.
        m_explosionEffect.transform.SetParent(null);
        m_explosionEffect.SetActive(true);
        Destroy(m_explosionEffect, 5.0f);

        SoundManager.Instance.PlaySoundAtPoint("grenade_explosion", transform.position);

        ManualDestroy();
    }

    private void ManualDestroy() {
        Destroy(gameObject);
    }
    #endregion
}
