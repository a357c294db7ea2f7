using UnityEngine;

// Plays one of a button's sounds on demand (0: click, 1: highlight), as the spectator menu buttons call it.
[RequireComponent(typeof(AudioSource))]
public class PlaySfx : MonoBehaviour
{
    [SerializeField] AudioClip[ ] m_audioClips;

    AudioSource m_audioSource;

    public void PlaySfxNow( int clipIndex = 0 )
    {
        if ( m_audioClips == null || clipIndex < 0 || clipIndex >= m_audioClips.Length )
        {
            return;
        }

        if ( m_audioSource == null )
        {
            m_audioSource = GetComponent<AudioSource>( );
        }
        m_audioSource.PlayOneShot( m_audioClips[ clipIndex ] );
    }
}
