/*
 * Pulses a point light's intensity back and forth around its starting value while pulsing is on.
 * Start turns the light's base intensity into a range of plus and minus m_lightDifference and
 * switches pulsing off. SetPulsate turns both the flag and the light on or off. Each cycle lerps
 * from one end of the range to the other, and then ResetValues swaps the ends and picks a new
 * random cycle length.
 */
using UnityEngine;

namespace Assets.Scripts.Spells.Utils
{
    [RequireComponent(typeof(Light))]
    public class FlickeringSpellHandler : MonoBehaviour
    {
        [SerializeField] private float m_minValue = 1f;
        [SerializeField] private float m_maxValue = 1.5f;
        [SerializeField] private Light m_pointLight;
        [SerializeField] private int m_lightDifference;
        [SerializeField] private float m_lightFrequency;

        private float m_startIntensity;
        private float m_endIntensity;
        private float m_timeValue;
        private float m_timeMaxvalue;
        private bool m_pulsate;

        private void Start()
        {
            if (m_pointLight != null)
            {
                SetStartValues();
                SetPulsate(false);
            }
        }

        private void Update()
        {
            if (m_pointLight != null && m_pulsate)
            {
                PulsateLight();
            }
        }

        public void SetPulsate(bool enable)
        {
            m_pulsate = enable;
            // m_pointLight must be assigned before this is called, since it is used without a
            // check.
            m_pointLight.enabled = enable;
        }

        private void PulsateLight()
        {
            m_timeValue += Time.deltaTime;
            float timePercentage = m_timeValue * m_lightFrequency;
            // Lerp clamps at 1, so the light holds the end value from timePercentage 1 until the
            // random limit. For example, an intensity of 2, a difference of 1, a frequency of 2
            // and a limit of 1.2 ramp from 1 to 3 in 0.5 seconds, hold for 0.1 seconds, then ramp
            // from 3 back to 1.
            m_pointLight.intensity = Mathf.Lerp(m_startIntensity, m_endIntensity, timePercentage);
            if (timePercentage >= m_timeMaxvalue)
            {
                ResetValues(m_startIntensity, m_endIntensity);
            }
        }

        private void SetStartValues()
        {
            m_startIntensity = -m_lightDifference + m_pointLight.intensity;
            m_endIntensity = m_lightDifference + m_pointLight.intensity;
            m_timeMaxvalue = Random.Range(m_minValue, m_maxValue);
        }

        private void ResetValues(float start, float end)
        {
            m_timeValue = 0f;
            m_timeMaxvalue = Random.Range(m_minValue, m_maxValue);
            m_startIntensity = end;
            m_endIntensity = start;
        }
    }
}
