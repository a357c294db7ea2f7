/*
 * Moves a teleport trail effect along a Bezier curve whose points arrive in the Photon
 * instantiation data. The master client removes the object after m_lifeSpan seconds. The owner
 * hides the trail for itself, and FixedUpdate advances only an active trail, so the movement plays
 * on the other clients.
 */
using System.Collections;
using UnityEngine;

public class TeleportEffectTransporter : BezierFollower
{
    [SerializeField] private Transform m_trailEffectTf;

    private float m_bezierFollowTime;
    [SerializeField] private float m_lifeSpan = 4f;
    [SerializeField] private float m_moveSpeed = 0.2f;

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (m_trailEffectTf == null) { return; }
        // Element 0 of the instantiation data must be the Vector3 array of curve points.
        SetBezierPointsAndLength((Vector3[])photonView.instantiationData[0]);
        m_trailEffectTf.LookAt(transform.position + GetDirection(transform.position, m_bezierFollowTime));
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void Start()
    {
        if (photonView.owner == null) { return; }

        if (photonView.owner.isLocal)
        {
            if (m_trailEffectTf != null)
            {
                m_trailEffectTf.gameObject.SetActive(false);
            }
        }

        if (photonView.owner.isMasterClient)
        {
            StartCoroutine(DestroyAfterTime(m_lifeSpan));
        }
    }

    private IEnumerator DestroyAfterTime(float waitTime)
    {
        WaitForSeconds wait = new WaitForSeconds(waitTime);
        yield return wait;

        NetworkUtils.DestroyObject(photonView);
    }

    private void FixedUpdate()
    {
        if (m_trailEffectTf?.gameObject.activeSelf != true) { return; }
        // Progress per second is 1 / m_moveSpeed / (length * 0.1). A length of 20 with a speed of
        // 0.2 gives 2.5, so the curve is crossed in 0.4 seconds, after which Clamp01 holds the
        // trail at the end.
        m_bezierFollowTime += Time.deltaTime / m_moveSpeed / (BezierLength * 0.1f);
        m_bezierFollowTime = Mathf.Clamp01(m_bezierFollowTime);
        m_trailEffectTf.LookAt(transform.position + GetDirection(transform.position, m_bezierFollowTime));
        Vector3 posn = Bezier.GetPoint(P0, P1, P2, m_bezierFollowTime);
        m_trailEffectTf.position = posn;
    }
}
