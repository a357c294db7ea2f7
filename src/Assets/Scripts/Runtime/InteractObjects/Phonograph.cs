/*
 * Plays its AudioSource when interacted with, unless interaction is locked. It stops the music box
 * first so only one plays, and fades background music back in when its clip ends. The stop sound
 * plays only if audio was still running when stopped.
 */
using Assets.Scripts.InteractObjects;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Phonograph : InteractableGameObject
{
    bool m_isPlaying;

    AudioSource m_audioSource;
    AudioSource AudioSource
    {
        get
        {
            if (m_audioSource == null)
                m_audioSource = GetComponent<AudioSource>();

            return m_audioSource;
        }
    }

    MusicBox m_musicBox;

    public override void Interact()
    {
        if (InteractionLocked)
            return;

        // The music box is found lazily and may be absent, which is why TogglePlaying checks it
        // for null.
        if (m_musicBox == null)
            m_musicBox = FindObjectOfType<MusicBox>();

        // The current flag is passed, so starting fades music with false and stopping with true.
        PunSingleton<SoundManager>.Instance.FadeMusic(m_isPlaying, 1f, 0);
        TogglePlaying(!m_isPlaying);
    }

    public void TogglePlaying(bool playing)
    {
        m_isPlaying = playing;

        if (playing)
        {
            if (m_musicBox != null)
                m_musicBox.TogglePlaying(false);

            AudioSource.Play();
            StartCoroutine(WaitForMusicEnd());
        }
        else
        {
            StopAllCoroutines();

            if (AudioSource.isPlaying)
            {
                AudioSource.Stop();
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint($"{name.ToLower()}_stop", 1f, transform.position);
            }
        }

        ToggleParticleEffects(!playing);
    }

    IEnumerator WaitForMusicEnd()
    {
        // Polls at the end of each frame until the clip stops, then resets and restores background
        // music.
        while (AudioSource.isPlaying)
            yield return new WaitForEndOfFrame();

        TogglePlaying(false);
        PunSingleton<SoundManager>.Instance.FadeMusic(true, 1f, 0);
    }
}
