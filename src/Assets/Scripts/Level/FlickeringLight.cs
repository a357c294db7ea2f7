/*
 * Flickers a Light by lerping its intensity from the current value toward a random target between
 * the minimum and maximum. A new target is picked each time a step completes. m_speedFactor is the
 * length of one step in seconds; with 0.2, the light reaches a new target every 0.2 s.
 */
using UnityEngine;

namespace Assets.Scripts.Level
{
    [RequireComponent(typeof (Light))]
    public class FlickeringLight : MonoBehaviour
    {
        [SerializeField]
        private float m_minLightIntensity = 0.5f;
        [SerializeField]
        private float m_maxLightIntensity = 1.0f;
        [SerializeField, Range(0, 1)]
        private float m_speedFactor = 0.2f;

        private float m_startIntensity;
        private float m_endIntensity;
        private float m_timeValue;
        private Light m_light;

        private void Start()
        {
            m_light = GetComponent<Light>();
            SetEndValue();
        }

        private void Update()
        {
            m_timeValue += Time.deltaTime;
            // On the last frame t passes 1. Lerp clamps it, so the intensity lands on the target
            // and the next step starts from there.
            float t = m_timeValue / m_speedFactor;
            m_light.intensity = Mathf.Lerp(m_startIntensity, m_endIntensity, t);
            if (t >= 1.0f)
            {
                SetEndValue();
            }
        }

        private void SetEndValue()
        {
            m_timeValue = 0;
            m_startIntensity = m_light.intensity;
            // Random.Range with floats can return either bound.
            m_endIntensity = Random.Range(m_minLightIntensity, m_maxLightIntensity);
        }
    }
}
