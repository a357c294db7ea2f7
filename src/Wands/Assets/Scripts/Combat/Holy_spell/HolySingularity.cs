/*
 * Pulls listed projectiles in a tightening orbit toward this object's position each frame. Their
 * movement and turning speeds rise until the projectile comes within one unit, and then it
 * explodes. Instantiate starts a timed destroy coroutine from the spell's time frame and scales
 * the "Bounds" child by the spell's radius. A scene reset destroys it at once. On destruction
 * every non-null projectile still listed is exploded, and then the object is removed through
 * NetworkUtils.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HolySingularity : MonoBehaviour {
    public float m_turnSpeedIncrease = 0.2f;
    public float m_speedIncrease = 0.01f;


    private Coroutine m_destroyCoroutine;
    private Vector3 m_axis;
    public List<ProjectileMover> m_affectedProjectiles = new List<ProjectileMover>();


    private void OnEnable ()
    {
        SceneControl.onReset += ManualDestroy;
    }


    private void OnDisable ()
    {
        SceneControl.onReset -= ManualDestroy;
    }


    public void Instantiate (Spell_HolySingularity spell) {
        m_destroyCoroutine = StartCoroutine(DestroySingularity(spell.m_timeFrame));
        transform.RetrieveChild("Bounds")
                    .localScale = Vector3.one * spell.m_singularityRadius;
    }

    private void Update () {
        for (int i = 0; i < m_affectedProjectiles.Count; i++) {
            // Null entries and projectiles with m_decreaseSpeed set are skipped but stay in the
            // list.
            if (m_affectedProjectiles[i] == null || m_affectedProjectiles[i].m_decreaseSpeed) {
                continue;
            }
            if (m_affectedProjectiles[i].Exploded) {
                // Removing inside this forward loop shifts the next entry into index i, so that
                // entry is not visited until the next frame.
                m_affectedProjectiles.Remove(m_affectedProjectiles[i]);
                continue;
            }

            ProjectileMover mover = m_affectedProjectiles[i];
            // Speed grows by m_speedIncrease per second and stops growing once it reaches 5. With
            // the default of 0.01 per second, that takes a long time.
            if (mover.m_moveSpeed < 5f) {
                mover.m_moveSpeed += Time.deltaTime * m_speedIncrease;
            }
            if (mover.m_turnSpeed < 20f) {
                // m_turnSpeed is capped near 20 and is later passed to RotateAround as degrees per
                // frame, not scaled by deltaTime.
                mover.m_turnSpeed += Time.deltaTime * m_turnSpeedIncrease;
            }

            if (Vector3.Distance(mover.transform.position, transform.position) < 1f) {
                mover.Explode();
                // This also removes from the list during the loop, with the same index shift as
                // above.
                RemoveProjectile(mover);
            } else {
                // find axis to move around
                m_axis = Vector3.Cross(mover.transform.position - transform.position, mover.transform.forward).normalized;
                // When the offset is parallel to the projectile's forward direction, the cross
                // product is zero and normalizing leaves zero. In that case world up is tried,
                // then world right.
                if (m_axis.magnitude < 0.01f) {
                    m_axis = Vector3.Cross(mover.transform.position - transform.position, Vector3.up).normalized;
                }
                if (m_axis.magnitude < 0.01f) {
                    m_axis = Vector3.right;
                }

                mover.transform.RotateAround(transform.position, m_axis, mover.m_turnSpeed);
                mover.transform.position = Vector3.MoveTowards(mover.transform.position, transform.position, Time.deltaTime * mover.m_moveSpeed);
            }
        }
    }


    public void AddProjectile (ProjectileMover proj)
    {
        if (proj == null || m_affectedProjectiles.Contains(proj)) {
            return;
        }
        m_affectedProjectiles.Add(proj);
    }


    public void RemoveProjectile (ProjectileMover proj)
    {
        if (proj == null || !m_affectedProjectiles.Contains(proj)) {
            return;
        }
        m_affectedProjectiles.Remove(proj);
    }



    public void ManualDestroy ()
    {
        // The handle is null if Instantiate was never called, so only a running timed destroy is
        // stopped.
        if (m_destroyCoroutine != null) {
            StopCoroutine (m_destroyCoroutine);
        }
        // A zero wait makes the destroy run on the next frame rather than after the spell's time
        // frame.
        StartCoroutine (DestroySingularity (0f));
    }

    private IEnumerator DestroySingularity (float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        for (int i = 0; i < m_affectedProjectiles.Count; i++) {
            if (m_affectedProjectiles[i] != null) {
                m_affectedProjectiles[i].Explode();
            }
        }
        NetworkUtils.DestroyObject(gameObject);
    }
}
