/*
 * Fades a loading sound in or out over a set time, and can pause or resume it.
 */
using System.Collections;
using UnityEngine;

public class LoadSfx : MonoBehaviour
{
    [SerializeField] AudioSource m_loadAudioSource;
    [SerializeField, Range( 0.1f, 1f )] float m_maxVolume;
    [SerializeField] float m_transitionTime = 0.5f;

    void OnDisable( )
    {
        StopAllCoroutines( );
    }
        
    public void SetLoadSourcePaused( bool pause )
    {
        if ( m_loadAudioSource == null )
        {
            return;
        }

        if ( pause )
        {
            m_loadAudioSource.Pause( );
        }
        else
        {
            m_loadAudioSource.UnPause( );
        }
    }

    /// <summary>
    /// A transitionTime of 0 or less keeps the previous duration; stopping all coroutines first
    /// ensures only one fade runs at a time.
    /// </summary>
    public void ToggleLoadSource( bool active, float transitionTime = 0 )
    {
        if ( m_loadAudioSource == null )
        {
            return;
        }

        if ( transitionTime > 0 )
        {
            m_transitionTime = transitionTime;
        }

        StopAllCoroutines( );
        StartCoroutine( "FadeSound", active );
    }


    IEnumerator FadeSound( bool fadeIn )
    {
        float t = 0;
        // Each fade starts from 0 or m_maxVolume rather than the current volume.
        float startVolume = fadeIn ? 0 : m_maxVolume;
        float endVolume = fadeIn ? m_maxVolume : 0;

        m_loadAudioSource.volume = startVolume;

        if ( m_loadAudioSource.isPlaying == false )
        {
            m_loadAudioSource.Play( );
        }

        while ( t < 1 )
        {
            // With 0.5 seconds and 60 frames a second, t grows about 0.033 per frame, so the fade
            // takes about 30 frames.
            t += Time.deltaTime / m_transitionTime;
            m_loadAudioSource.volume = Mathf.Lerp( startVolume, endVolume, t );
            yield return null;
        }

        // Only a fade that ends silent stops the source.
        if ( Mathf.Approximately( m_loadAudioSource.volume, 0 ) )
        {
            m_loadAudioSource.Stop( );
        }
    }
}
