/*
 * Plays a general clip at a position through a pooled object that is active while playing and
 * hidden once done. SetActive sends the request to every client unless the sound is local or
 * offline; PunPlaySound sets up the source and enables the object, whose OnEnable starts playback
 * and whose Update hides it when the clip stops.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent( typeof( AudioSource ) ) ]
public class Sound : Photon.MonoBehaviour
{
	public bool m_local;
	AudioSource m_source;
	bool m_paused;

	public AudioSource Source { get { if (m_source == null) { m_source = GetComponent<AudioSource> (); } return m_source; } }
	public int ID { get { return photonView.viewID; } }
	public bool Persistant { get; set; }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    /// <summary>
    /// Hides the object right away so it waits idle until a play request enables it.
    /// </summary>
    void Start()
    {
        SceneManager.sceneLoaded += SceneLoaded;
        gameObject.SetActive( false );
    }

    void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Persistant sounds are destroyed on the next scene load.
        if (Persistant)
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        Source.Play( );
    }

	void Update( )
	{
		// While paused the object stays active even though the source is not playing.
		if ( Source == null || m_paused )
		{
			return;
		}

		while ( Source.isPlaying )
		{
			return;
		}

		gameObject.SetActive( false );
	}

	public void SetActive( int clipIndex, Vector3 pos, float volume, float spatialBlend, int groupIndex )
	{
		if ( clipIndex >= PunSingleton<SoundManager>.Instance.generalAudioClips.Length )
		{
			return;
		}

		if ( m_local == false && NetworkUtils.ConnectedToGame )
		{
			photonView.RPC( "PunPlaySound", PhotonTargets.All, clipIndex, pos, volume, spatialBlend, groupIndex );
		}
		else
		{
			PunPlaySound( clipIndex, pos, volume, spatialBlend, groupIndex );
		}
	}

	[PunRPC]
	void PunPlaySound( int clipIndex, Vector3 pos, float volume, float spatialBlend, int groupIndex )
	{
		Source.clip = PunSingleton<SoundManager>.Instance.generalAudioClips[ clipIndex ];
		Source.volume = volume;
		Source.spatialBlend = spatialBlend;
		// A group index out of range leaves the source without a mixer group.
		Source.outputAudioMixerGroup = groupIndex < PunSingleton<SoundManager>.Instance.m_groups.Length ? PunSingleton<SoundManager>.Instance.m_groups[ groupIndex ] : null;
		transform.position = pos;
		gameObject.SetActive( true );
	}

	public void SetPaused( bool pause )
	{
		m_paused = pause;

		if ( pause )
		{
			Source.Pause( );
		}
		else
		{
			Source.UnPause( );
		}
	}
}
