/*
 * Fades this object's AudioSource in or out over half a second to mark a teleport target.
 * FadeSound sets the start and end volumes and the start time, and Update then lerps the volume
 * each frame until the fade finishes.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TeleportShimmer : MonoBehaviour
{
    private bool m_fadeSound;
    private AudioSource m_audioSrc;
    private float m_volumeStart;
    private float m_startTime;
    private float m_startVolume;
    private float m_endVolume;

    private void Start()
    {
        if (m_audioSrc == null)
        {
            m_audioSrc = GetComponent<AudioSource>();
        }

        // Keeps the volume the source had before any fade, used as full volume by both fade
        // directions.
        m_volumeStart = m_audioSrc.volume;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!m_fadeSound)
        {
            return;
        }

        if (m_audioSrc == null)
        {
            return;
        }

        float duration = Time.time - m_startTime;
        // For example, 0.25 s after FadeSound this is 0.5, so the volume is midway; Lerp clamps
        // values past 1.
        float perc = duration/.5f;

        m_audioSrc.volume = Mathf.Lerp(m_startVolume, m_endVolume, perc);
        if (perc >= 1)
        {
            m_fadeSound = false;
            // Only a completed fade-out stops playback.
            if (Mathf.Approximately(m_audioSrc.volume, 0))
            {
                m_audioSrc.Stop();
            }
        }
    }

    /// <summary>
    /// A non-null tile moves the shimmer there and fades it in; null fades it out from the stored
    /// volume.
    /// </summary>
    public void FadeSound(Transform tileTf)
    {
        if (m_audioSrc == null)
        {
            m_audioSrc = GetComponent<AudioSource>();
        }

        if (tileTf != null)
        {
            transform.position = tileTf.position;
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlayLocalSoundAtPoint("teleport_choose", .8f, transform.position);
            }

            m_startVolume = 0f;
            m_endVolume = m_volumeStart;
            m_startTime = Time.time;
            m_fadeSound = true;

            m_audioSrc.Play();
        }
        else
        {
            m_startVolume = m_volumeStart;
            m_endVolume = 0f;
            m_startTime = Time.time;
            m_fadeSound = true;
        }
    }
}
