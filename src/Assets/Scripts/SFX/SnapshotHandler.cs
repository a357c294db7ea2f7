/*
 * Switches the audio mixer between per-scene snapshots by index, skipping repeats of the current
 * one, or blends the first two snapshots by weight.
 */
using UnityEngine.Audio;
using UnityEngine;

public class SnapshotHandler : MonoSingleton<SnapshotHandler>
{
    [SerializeField] AudioMixer m_audioMixer;
    [SerializeField] AudioMixerSnapshot[ ] m_sceneSnapChats;
    AudioMixerSnapshot[ ] m_transitionSnaps;
    /// <summary>
    /// Starts at 99 so a first request for any other index is not skipped as a repeat.
    /// </summary>
    int m_currentIndex = 99;

    public static class MusicParam
    {
        public const int VOLUME_LOW = 1;
    }

    public void TransitionTo( int snapShotIndex )
    {
        TransitionTo( snapShotIndex, 0.01f );
    }

    public void TransitionTo( int snapShotIndex, float timeToReach )
    {
        if ( m_currentIndex == snapShotIndex )
        {
            return;
        }

        if (m_sceneSnapChats == null || m_sceneSnapChats.Length == 0)
        {
            return;
        }

		// An index past the end falls back to snapshot 0; a negative one goes through
		// TransitionToSnapshots(0.5, 0.5), whose equal weights turn into TransitionTo(0).
		if (snapShotIndex > m_sceneSnapChats.Length -1)
        {
            snapShotIndex = 0;
        }

        if ( snapShotIndex < 0 )
        {
            TransitionToSnapshots(0.5f, 0.5f );
            return;
        }

        snapShotIndex = Mathf.Clamp( snapShotIndex, 0, m_sceneSnapChats.Length );
        m_currentIndex = snapShotIndex;
        m_sceneSnapChats[ snapShotIndex ].TransitionTo( timeToReach );
    }

    public void TransitionToSnapshots( float value1, float value2 )
    {
        if (value1 == value2)
        {
            TransitionTo((int)value1);
            return;
        }

        // The blend pair is built from the first two scene snapshots, so at least two must be
        // assigned.
        if ( m_transitionSnaps == null || m_transitionSnaps.Length < 2 || value1 < 0 || value2 < 0 )
        {
            m_transitionSnaps = new[ ] { m_sceneSnapChats[ 0 ], m_sceneSnapChats[ 1 ] };
        }

        m_audioMixer.TransitionToSnapshots( m_transitionSnaps, new[ ] { value1, value2 }, 0.01f );
    }
}
