/*
 * Grows a spike's first child to full scale, or shrinks it to 0.2, over 0.15 seconds, starting
 * from its current scale. The component is switched on for each call and switched off once a
 * shrink finishes.
 */
using System.Collections;
using UnityEngine;

public class Spike : MonoBehaviour
{
    private Transform m_spikeTf;

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void ActivateSpike(bool enable)
    {
        if (this == null || transform == null) { return; }
        if (m_spikeTf == null) { m_spikeTf = transform.GetChild(0); }
        enabled = true;

        // StartCoroutine needs an active GameObject, and a child that is active in the hierarchy
        // means this object is active as well.
        if (m_spikeTf == null || !m_spikeTf.gameObject.activeInHierarchy) { return; }

        // Cancels a running grow or shrink so the new one continues from the current scale.
        StopAllCoroutines();
        StartCoroutine(SetSpikeActive(enable));
    }

    private IEnumerator SetSpikeActive(bool enable)
    {
        Vector3 startScale = m_spikeTf.localScale;
        Vector3 endScale = enable ? Vector3.one : Vector3.one * 0.2f;

        float currentTime = 0f;
        float t = 0f;
        while (t < 1f)
        {
            currentTime += Time.deltaTime;
            t = currentTime / 0.15f;
            m_spikeTf.localScale = Vector3.Lerp(startScale, endScale, t);
            yield return null;
        }

        if (!enable)
        {
            enabled = false;
        }
    }
}
