/*
 * Plays a looping heartbeat and hit moans for the player as health falls. Outside code calls
 * StartHeartBeatDanger, StartHeartBeatCritical or StopHeartBeat. Update then rescales heartbeat
 * volume and the music equalizer from the wielder's HP, switching modes at 25 HP. PlayHitSound
 * runs coroutines that flash the screen red, animate a hit and moan. Audio source 0 carries the
 * heartbeat and source 1 the moans.
 */
using System;
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Utils;

using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Sound
{
    public class HurtSfxHandler : MonoBehaviour
    {
		public Wielder m_wielder;

		[SerializeField] bool m_disableMoanSfx;
        
		[SerializeField] AudioSource[ ] m_audioSources;
		public AudioClip[ ] m_heartBeatSounds;
		public AudioClip[ ] m_hitSoundsFemale;
		public AudioClip[ ] m_hitSoundsMale;
		bool m_playHeartBeatCritical;
		bool m_playHeartBeatDanger;
		readonly WaitForSeconds m_hitWait = new WaitForSeconds( 0.3f );
		bool m_continuous;
		int m_characterIndex;

		public bool IsActive { get { return m_playHeartBeatDanger || m_playHeartBeatCritical; } }

		void OnEnable( )
		{
			if ( SceneControl.Instance != null )
			{
				SceneControl.Instance.OnMatchReset += StopAll;
			}
		}

		void OnDisable( )
		{
			if ( SceneControl.Instance != null )
			{
				SceneControl.Instance.OnMatchReset -= StopAll;
			}
		}

		/// <summary>
		/// Subscribed to the match reset event in OnEnable, so a new match starts with both sources
		/// silent.
		/// </summary>
		void StopAll( )
		{
			StopHeartBeat( );
			if ( m_audioSources[ 1 ] != null )
			{
				m_audioSources[ 1 ].Stop( );
			}
		}

		public void StopHeartBeat( )
		{
			if ( m_audioSources[ 0 ] == null )
			{
				return;
			}

			// Restores the equalizer frequency to 1, undoing the HP-based value Update sets.
			SoundManager.Instance.SetMusicEquilizerFrequency( 1 );
			m_playHeartBeatDanger = false;
			m_playHeartBeatCritical = false;
			m_audioSources[ 0 ].Stop( );
		}

		void Start( )
		{
			if ( GameControl.Instance.Player == null )
			{
				return;
			}

			// Characters in this list get index 1, which makes PlaySound pick female clips; all
			// others keep 0 and use male clips.
			switch ( GameControl.Instance.Player.Character )
			{
				case CharacterType.Blau:
				case CharacterType.Inquisitor:
				case CharacterType.Knot:
					m_characterIndex = 1;
					break;
			}
		}

		void Update( )
		{
			// Both heartbeat clips must exist, since the two modes use clips 0 and 1.
			if ( m_wielder == null || m_audioSources.IsEmpty( ) || m_heartBeatSounds == null || m_heartBeatSounds.Length < 2 )
			{
				return;
			}

			if ( m_playHeartBeatDanger )
			{
				// Lower HP gives a louder heartbeat: at 45 HP remap is 0.45, InverseLerp over 0.25
				// to 0.65 gives 0.5, so volume is 0.425.
				float remap = m_wielder.HP / 100f;
				float equilizer = Mathf.InverseLerp( 0.25f, 0.65f, remap );
				SoundManager.Instance.SetMusicEquilizerFrequency( remap );
				m_audioSources[ 0 ].volume = Mathf.Lerp( 0.55f, 0.3f, equilizer );

				if ( m_wielder.HP <= 25 )
				{
					StartHeartBeatCritical( );
				}
			}
			else if ( m_playHeartBeatCritical )
			{
				// At 15 HP the blend is about 0.33, so volume is about 0.65; HP above 25 drops
				// back to danger mode.
				float remap = m_wielder.HP / 100f;
				float equilizer = Mathf.InverseLerp( 0.1f, 0.25f, remap );
				SoundManager.Instance.SetMusicEquilizerFrequency( remap );

				m_audioSources[ 0 ].volume = Mathf.Lerp( 0.7f, 0.55f, equilizer );

				if ( m_wielder.HP > 25 )
				{
					StartHeartBeatDanger( );
				}
			}
			else if ( m_audioSources[ 0 ].isPlaying )
			{
				// Neither mode is on but the source still plays, so it is stopped, which also
				// resets the equalizer.
				StopHeartBeat( );
			}
		}

	    public void StartHeartBeatDanger( )
		{
			m_playHeartBeatCritical = false;
			m_audioSources[ 0 ].Stop( );
			// Volume starts at 0 here; Update sets the HP-based level from the next frame.
			m_audioSources[ 0 ].volume = 0;
			m_audioSources[ 0 ].clip = m_heartBeatSounds[ 0 ];
			m_audioSources[ 0 ].Play( );
			m_playHeartBeatDanger = true;
		}

		public void StartHeartBeatCritical( )
		{
			m_playHeartBeatDanger = false;
			m_audioSources[ 0 ].Stop( );
			m_audioSources[ 0 ].volume = 0.35f;
			m_audioSources[ 0 ].clip = m_heartBeatSounds[ 1 ];
			m_audioSources[ 0 ].Play( );
			m_playHeartBeatCritical = true;
		}


		public void PlayHitSound( bool male, bool continuous )
		{
			// Coroutines are started by name so AbortContinuousHit can stop them by that name; a
			// continuous request is ignored while a loop already runs.
			if ( continuous == false )
			{
				StartCoroutine( "OnHit" );
			}
			else if ( m_continuous == false )
			{
				m_continuous = true;
				StartCoroutine( "OnContinuousHit" );
			}
		}

		public void AbortContinuousHit( )
		{
			StopCoroutine( "OnContinuousHit" );
			m_continuous = false;
		}

		IEnumerator OnHit( )
		{
			// Waits 0.3 seconds, then until any screen flash ends, before flashing red unless the
			// game is over.
			yield return m_hitWait;
			while ( FadeHandler.Instance.IsFlashing )
			{
				yield return null;
			}

			if ( PunSingleton<SceneControl>.Instance.GameOver == false )
			{
				FadeHandler.Instance.ScreenFlash( Color.red );
			}
			m_wielder.SetAnimationState( AnimationType.HitSmallForward );
			PlaySound( );
		}

		IEnumerator OnContinuousHit( )
		{
			while ( true )
			{
				yield return m_hitWait;
				while ( FadeHandler.Instance.IsFlashing )
				{
					yield return null;
				}

				if ( PunSingleton<SceneControl>.Instance.GameOver == false )
				{
					FadeHandler.Instance.ScreenFlash( Color.red );
				}
				m_wielder.SetAnimationState( AnimationType.HitSmallForward );
				PlaySound( );
				// Repeats with a gap of 2.2 times HpFill, for example 1.1 seconds at 0.5, and ends
				// once HP is 5 or lower or the loop was aborted.
				if ( m_wielder.HP > 5 && m_continuous )
				{
					WaitForSeconds wait = new WaitForSeconds( (2.2f * m_wielder.HpFill) );
					yield return wait;
				}
				else
				{
					m_continuous = false;
					yield break;
				}
			}
		}

		void PlaySound( )
		{
			if ( m_disableMoanSfx )
			{
				return;
			}

			m_audioSources[ 1 ].Stop( );
			if ( m_characterIndex == 0 )
			{
				m_audioSources[ 1 ].clip = m_hitSoundsMale[ UnityEngine.Random.Range( 0, m_hitSoundsMale.Length ) ];
			}
			else
			{
				m_audioSources[ 1 ].clip = m_hitSoundsFemale[ UnityEngine.Random.Range( 0, m_hitSoundsFemale.Length ) ];
			}

			m_audioSources[ 1 ].Play( );
		}
	}
}
