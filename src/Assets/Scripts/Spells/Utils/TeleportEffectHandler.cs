/*
 * Removes a networked teleport effect after m_lifeSpan seconds. Only the master client runs the
 * timer, so the destroy is issued from that single client.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class TeleportEffectHandler : Photon.PunBehaviour
{
    [SerializeField] private float m_lifeSpan = 4f;

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void Start()
    {
        if (photonView.owner != null)
        {
            if (photonView.owner.isMasterClient)
            {
                StartCoroutine(DestroyAfterTime(m_lifeSpan));
            }
        }
    }

    private IEnumerator DestroyAfterTime(float waitTime)
    {
        WaitForSeconds wait = new WaitForSeconds(waitTime);
        yield return wait;

        NetworkUtils.DestroyObject(photonView);
    }
}
