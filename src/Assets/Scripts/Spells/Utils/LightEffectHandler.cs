/*
 * Fades a Light's intensity in or out with an iTween value tween that calls back into this
 * component. Fading in goes to m_maxLightIntensity; fading out goes to 0, after which the light is
 * disabled. In automatic mode, enabling the object fades the light in, and when that tween ends
 * the light fades back out after m_toggleOffDelay.
 */
using UnityEngine;

namespace Assets.Scripts.Spells.Utils
{
    [RequireComponent(typeof(Light))]
    public class LightEffectHandler : MonoBehaviour
    {
        [SerializeField] private bool m_automatic;
        [SerializeField] private float m_fadeTime = 0.5f;
        [SerializeField] private float m_maxLightIntensity = 5f;

        [SerializeField] private Light m_light;
        [SerializeField] private float m_toggleOffDelay;

        private void OnEnable()
        {
            if (m_automatic)
            {
                ToggleLight(true);
            }
        }

        public void ToggleLight(bool enable, float delay = 0f)
        {
            if (m_light == null)
            {
                m_light = GetComponent<Light>();
            }
            // The light is enabled even for a fade-out so that the falling intensity is visible;
            // FadeLightComplete switches it off once it reaches 0.
            m_light.enabled = true;

            // The tween starts from the current intensity, so a toggle made during a fade
            // continues from where the fade is. FadeLight and FadeLightComplete are found by name
            // on this GameObject.
            iTween.ValueTo(
                gameObject,
                iTween.Hash(
                        "from", m_light.intensity,
                        "to", enable ? m_maxLightIntensity : 0f,
                        "onupdate", "FadeLight",
                        "onupdatetarget", gameObject,
                        "oncomplete", "FadeLightComplete",
                        "oncompletetarget", gameObject,
                        "delay", delay,
                        "time", m_fadeTime
                    )
                );
        }

        private void FadeLight(float value)
        {
            m_light.intensity = value;
        }

        private void FadeLightComplete()
        {
            if (Mathf.Approximately(m_light.intensity, 0f))
            {
                m_light.enabled = false;
            }
            else if (m_automatic)
            {
                ToggleLight(false, m_toggleOffDelay);
            }
        }
    }
}
