/*
 * Plays one configured clip through the shared SoundManager, either at once or after a delay, as a
 * flat sound or at this object's position, in the chosen group.
 */
using Assets.Scripts.Utils;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Sound
{
    public class SoundPlayer : MonoBehaviour
    {
        [SerializeField]
        private AudioClip m_audioClip;
        [SerializeField]
        private bool m_2dSound;
        [SerializeField]
        private float m_volume = 1.0f;
        [SerializeField]
        private int m_group;

        /// <summary>
        /// Checked before scheduling and again after the delay, since the component may be disabled
        /// while waiting.
        /// </summary>
        private bool IsEnabled
        {
            get { return enabled && gameObject.activeSelf; }
        }

        private void OnDisable()
        {
            // Cancels pending delayed playback so a disabled player never plays later.
            StopAllCoroutines();
        }

        public void PlaySoundWithDelay(float delay)
        {
            if (IsEnabled)
            {
                StartCoroutine(LatentPlaySound(delay));
            }
        }
        private IEnumerator LatentPlaySound(float delay)
        {
            yield return new CustomWaitForSeconds(delay);
            if (IsEnabled)
            {
                PlaySound();
            }
        }

        public void PlaySound()
        {
            if (!IsEnabled)
            {
                return;
            }

            if (m_2dSound)
            {
                // SoundManager finds clips by name in its general clip list, so the assigned clip
                // must also appear there or nothing plays.
                PunSingleton<SoundManager>.Instance.PlayLocalSound(m_audioClip.name, m_volume, m_group);
            }
            else
            {
                PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint(m_audioClip.name, m_volume, transform.position, m_group);
            }
        }
    }
}
