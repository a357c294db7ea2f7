/*
 * Plays clips by name on one AudioSource, optionally detaching it and destroying its object after
 * a delay.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundHandler : MonoBehaviour
{
	public AudioClip[ ] m_audioClips;
	AudioSource m_audioSource;

	AudioSource Source { get { if ( m_audioSource == null ) { m_audioSource = GetComponent<AudioSource>( ); } return m_audioSource; } }

	public void PlaySound( string name )
	{
		PlaySound(name, Source.volume);
	}

	public void PlaySound( string name, float volume)
	{
		PlaySound(name, volume, 0);
	}

	public void PlaySound( string name, float volume, float destroyTime )
	{
		if(Source == null)
		{
			return;
		}
		else
		{
			Source.volume = volume;
		}

		// Asking for the clip already loaded restarts it; an unknown name leaves the current clip
		// untouched, though the volume has already changed.
		if ( Source.clip != null && Source.clip.name == name )
		{
			Source.Stop( );
			Source.Play( );
		}
		else
		{
			AudioClip clip = GetClip( name );

			if ( clip != null )
			{
				Source.Stop( );
				Source.clip = clip;
				Source.Play( );
			}
		}

		if ( destroyTime > 0 )
		{
			// Detaching first lets the sound outlive its parent until destroyTime seconds pass.
			Source.transform.SetParent( null );
			Destroy( Source.gameObject, destroyTime );
		}
	}

	AudioClip GetClip( string name )
	{
		if ( m_audioClips == null || m_audioClips.Length == 0 )
		{
			return null;
		}

		// Returns the first clip whose name matches.
		foreach ( AudioClip clip in m_audioClips )
		{
			if ( clip.name == name )
			{
				return clip;
			}
		}

		return null;
	}
}
