/*
 * Plays a music box clip when interacted with, stopping the phonograph first so only one of the
 * two plays. After a five-second wait the ballerina spins until the clip ends or playback is
 * stopped. Then playback is turned off and background music fades back in. Particle effects show
 * only while it is idle.
 */
using Assets.Scripts.InteractObjects;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(InteractableGameObject))]
public class MusicBox : MonoBehaviour
{
    public Transform m_ballerina;
    public float m_rotationSpeed = 5;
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

    Phonograph m_phonograph;
    WaitForSeconds m_rotationWait;

    Interactable _interactable;

    private void Awake()
    {
        _interactable = GetComponent<Interactable>();
        _interactable.OnInteract += new Interactable.InteractDelegate(Interact);
        m_rotationWait = new WaitForSeconds(5f);
    }

    private void Interact()
    {
        if (m_phonograph == null)
            m_phonograph = FindObjectOfType<Phonograph>();

        // Passes the current playing flag, so starting calls FadeMusic with false and stopping
        // calls it with true. True is the same value used to bring music back when the clip ends.
        PunSingleton<SoundManager>.Instance.FadeMusic(m_isPlaying, 1f, 0);
        TogglePlaying(!m_isPlaying);
    }

    public void TogglePlaying(bool playing)
    {
        m_isPlaying = playing;

        if (playing)
        {
            // This relies on Interact having already found m_phonograph.
            m_phonograph.TogglePlaying(false);

            AudioSource.Play();
            StartCoroutine(RotateBallerina());

            // Clears the look state on the Interactable as soon as playback starts.
            _interactable.LookExit();
        }
        else
        {
            // Stopping also cancels the ballerina coroutine. The stop sound name is built from the
            // object's lower-cased name.
            StopAllCoroutines();

            if (AudioSource.isPlaying)
            {
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint($"{name.ToLower()}_stop", 1f, transform.position);
                AudioSource.Stop();
            }
        }

        _interactable.ToggleParticleEffects(!playing);
    }

    IEnumerator RotateBallerina()
    {
        yield return m_rotationWait;

        while (m_isPlaying && AudioSource.isPlaying)
        {
            if (m_ballerina != null)
                m_ballerina.Rotate(new Vector3(0f, 0f, Time.deltaTime * m_rotationSpeed), Space.Self);

            yield return null;
        }

        // The loop ends when playback was turned off or the clip finished. Both cases reset the
        // box and fade the background music back in.
        TogglePlaying(false);
        PunSingleton<SoundManager>.Instance.FadeMusic(true, 1f, 0);
    }
}
