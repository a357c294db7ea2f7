/*
 * Plays one randomly chosen hit clip on the assigned AudioSource each time PlaySound is called.
 */
using UnityEngine;

namespace Assets.Scripts.Sound 
{
    /// <summary>
    /// Play sound for dummy hit animation
    /// </summary>
    public class DummyHitSfxHandler : MonoBehaviour
    {
        [SerializeField] private AudioSource m_audioSource;
        [SerializeField] private AudioClip[] m_hitSounds;

        //==============================================================================================

        public void PlaySound()
        {
            if (m_audioSource == null)
            {
                return;
            }

            // Stopping first lets a new hit replace a sound that is still playing instead of
            // waiting for it to finish.
            m_audioSource.Stop();

            // Random.Range with int arguments excludes the maximum, so with four clips this picks
            // index 0 to 3.
            m_audioSource.clip = m_hitSounds[Random.Range(0, m_hitSounds.Length)];

            m_audioSource.Play();
        }
    }
}
