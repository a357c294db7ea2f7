/*
 * Credits board that grows or shrinks a paper on interaction and enables its toggle collider only
 * while the paper is fully shown.
 */
using System.Collections;
using UnityEngine;

public class Credits : Assets.Scripts.InteractObjects.InteractObject 
{
    [Header("Credits")]
    public Transform m_creditsPaper;
    public Collider m_toggleCollider;
    
    /// <summary>
    /// True while ScalePaper runs; both Interact overloads return early meanwhile, so toggles
    /// cannot overlap.
    /// </summary>
    private bool m_isScaling;

    private const float SCALE_MP = 1F;

    protected override void Interact()
    {
        if (m_creditsPaper == null || m_isScaling)
        {
            return;
        }

        m_isScaling = true;
        
        PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("menu_click03", 1f, transform.position);
        // The coroutine is started by name, so renaming ScalePaper breaks this call without a
        // compile error.
        StartCoroutine("ScalePaper");
    }

    protected override void Interact(Assets.Scripts.WandsInput.InputButtons inputBtn)
    {
        if (inputBtn != Assets.Scripts.WandsInput.InputButtons.HAND_TRIGGER || m_creditsPaper == null || m_isScaling)
        {
            return;
        }

        m_isScaling = true; 

        PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("menu_click03", 1f, transform.position);
        StartCoroutine("ScalePaper");
    }

    private IEnumerator ScalePaper()
    {
        Vector3 startScale = m_creditsPaper.localScale;
        // Only an exactly zero scale counts as closed and grows to one; any other scale shrinks to
        // zero.
        Vector3 endScale = (startScale == Vector3.zero) ? Vector3.one * SCALE_MP : Vector3.zero;

        float currentTime = 0;
        float t = 0;

        while (t < 1)
        {
            currentTime += Time.deltaTime;
            // Half-second duration, about 30 frames at 60 fps. t can pass 1 on the last frame, but
            // Vector3.Lerp clamps it, so the final scale is exactly endScale.
            t = currentTime / 0.50f;

            m_creditsPaper.localScale = Vector3.Lerp(startScale, endScale, t);

            yield return null;
        }

        // After growing, the scale equals one and the collider is enabled; after shrinking, it is
        // disabled.
        m_toggleCollider.enabled = (m_creditsPaper.localScale == Vector3.one * SCALE_MP);
        m_isScaling = false;
    }
}
