/*
 * Dissolves a prison's bar material in or out by tweening its _DissolvePower float. The tween runs
 * from the current value to 1 when enabled, or to 0 when disabled, over m_dissolveTime seconds.
 * The bars renderer falls back to the first child's Renderer.
 */
using System.Collections;
using UnityEngine;

public class Prison : MonoBehaviour
{
    public Renderer m_barsRenderer;
    public float m_dissolveTime = 1f;

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void SetPrisonActive(bool enable)
    {
        if (m_barsRenderer == null) { m_barsRenderer = transform.GetChild(0).GetComponent<Renderer>(); }
        // Stopping the running tween first means a reversal starts from the current dissolve value
        // rather than leaving two tweens writing the same property.
        StopAllCoroutines();
        StartCoroutine(DissolveBars(enable));
    }

    private IEnumerator DissolveBars(bool enable)
    {
        float startValue = m_barsRenderer.material.GetFloat("_DissolvePower");
        float endValue = enable ? 1f : 0f;

        float currentTime = 0f;
        float t = 0f;
        while (t < 1f)
        {
            currentTime += Time.deltaTime;
            t = currentTime / m_dissolveTime;
            // t can pass 1 on the last frame, but Lerp clamps it, so the final value is exactly
            // endValue.
            m_barsRenderer.material.SetFloat("_DissolvePower", Mathf.Lerp(startValue, endValue, t));
            yield return null;
        }
    }
}
