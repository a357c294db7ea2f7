/*
 * Plays a random clip on a random child AudioSource at fixed or random intervals, looping until
 * the component is disabled. Start sets up the first wait, StartWait picks the next source, and
 * PlaySfx waits, plays if that source is idle, then schedules the next round.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Sound
{
    public class SfxPlayer : MonoBehaviour
    {
        [SerializeField] int m_minInterval;
        [SerializeField] int m_maxInterval;
        [SerializeField] AudioClip[ ] m_audioClips;
        [SerializeField, Range( 0.0f, 1.0f )]float m_customVolume = 1;
        [SerializeField] int m_startDelay = -1;

        System.Collections.Generic.List<AudioSource> m_audioSources;
        AudioSource m_audioSource;
		bool m_useRandomInterval;

        void OnDisable( )
        {
            StopAllCoroutines( );
        }

        void Start( )
        {
			// Random waits are used only when the two interval bounds differ.
			m_useRandomInterval = !(m_minInterval == m_maxInterval);
            m_audioSources = GetComponentsInChildren<AudioSource>( ).ToList( );
            if ( m_audioSources.IsNullOrEmpty( ) )
            {
                return;
            }

			// Preloads each clip's audio data before the first play.
			for ( int i = 0; i < m_audioClips.Length;  ++i )
			{
				m_audioClips[ i ].LoadAudioData( );
			}

            StartWait( m_startDelay >= 0 ? m_startDelay : GetRandomWaitTime( ) );
        }

        void StartWait( float waitTime )
        {
            m_audioSource = m_audioSources.GetRandomElement( m_audioSource );
            StartCoroutine( PlaySfx( waitTime ) );
        }

        IEnumerator PlaySfx( float waitTime )
        {
            WaitForSeconds wait = new WaitForSeconds( waitTime );
            yield return wait;

            if ( CanSetAudioClip( m_audioSource ) )
            {
                m_audioSource.Play( );
            }

            // The next round is scheduled even when nothing played, so a busy or clipless source
            // only skips one turn.
            StartWait( GetRandomWaitTime( ) );
        }

        bool CanSetAudioClip( AudioSource source )
        {
            if ( source == null || source.isPlaying )
            {
                return false;
            }

            if ( m_audioClips.IsNullOrEmpty( ) == false )
            {
                source.clip = m_audioClips.ToList( ).GetRandomElement( source.clip );
            }

            // A custom volume of 0 leaves the source's own volume in place.
            if ( m_customVolume > 0 )
            {
                source.volume = m_customVolume;
            }

            return source.clip != null;
        }

        float GetRandomWaitTime( )
        {
            // Both bounds are ints, so Random.Range excludes the maximum: 2 and 5 give 2, 3 or 4
            // seconds.
            return m_useRandomInterval 
				? Random.Range( m_minInterval, m_maxInterval )
				: m_minInterval;
        }
    }
}
