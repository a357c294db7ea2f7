/*
 * Reveals and hides a scroll by animating its material's _Cutoff value, where 1 is fully hidden
 * and 0.015 counts as visible. SetScrollVisible stops any running fade and starts a coroutine that
 * lerps from one end to the other over 0.5 seconds after an optional delay, with IsAnimating set
 * while it runs.
 */
using System.Collections;
using UnityEngine;

public class Scroll : MonoBehaviour
{
    private const string CUT_OFF = "_Cutoff";
    private UnityEngine.Renderer m_renderer;

    /// <summary>
    /// Accessing material gives this renderer its own material instance, so fades stay per scroll.
    /// </summary>
    private UnityEngine.Renderer Renderer
    {
        get
        {
            if (m_renderer == null)
            {
                m_renderer = GetComponent<UnityEngine.Renderer>();
            }
            return m_renderer;
        }
    }
    public bool IsAnimating { get; private set; }
    public bool IsVisible { get { return Renderer.material.GetFloat(CUT_OFF) <= 0.015f; } }

    private void Start()
    {
        SetScrollVisible(false);
        Renderer.material.renderQueue = 2500;
    }

    public void SetScrollVisible(bool enable)
    {
        SetScrollVisible(enable, 0, Vector3.zero, Quaternion.identity);
    }

    public void SetScrollVisible(bool enable, float delay, Vector3 pos, Quaternion rotation)
    {
        if(enable)
        {
            // A zero position or identity rotation means leave the parent where it is, so the
            // parent cannot be moved to exactly the origin this way.
            if(pos != Vector3.zero)
                transform.parent.position = pos;

            if (rotation != Quaternion.identity)
            {
                transform.parent.rotation = rotation;
            }

            StopAllCoroutines();
            StartCoroutine("ShowScroll", delay);
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine("HideScroll", delay);
        }
    }

    private IEnumerator ShowScroll(float delay)
    {
        IsAnimating = true;
        const float speed = 0.5f;
        yield return new WaitForSeconds(delay);
        var currentValue = 0f;

        // Each fade restarts from its start value rather than the current one; Mathf.Lerp clamps t
        // at 1, so after 0.5 seconds the cutoff lands exactly on the end value and the loop ends.
        while (Renderer.material.GetFloat(CUT_OFF) > 0.015f)
        {
            currentValue += Time.deltaTime;
            var t = currentValue / speed;

            Renderer.material.SetFloat(CUT_OFF, Mathf.Lerp(1f, 0.015f, t));
            yield return null;
        }

        IsAnimating = false;
    }

    private IEnumerator HideScroll(float delay)
    {
        IsAnimating = true;
        const float speed = 0.5f;
        yield return new WaitForSeconds(delay);
        var currentValue = 0f;

        while (Renderer.material.GetFloat(CUT_OFF) < 1f)
        {
            currentValue += Time.deltaTime;
            var t = currentValue / speed;

            Renderer.material.SetFloat(CUT_OFF, Mathf.Lerp(0.015f, 1f, t));
            yield return null;
        }

        IsAnimating = false;
    }
}
