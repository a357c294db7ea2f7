/*
 * Drives a wielder's heartbeat loop and hurt feedback. Start creates two child AudioSources: index
 * 0 is a looping heartbeat and index 1 a one-shot hit source, and other code addresses them by
 * these indices. Update moves between the danger and critical heartbeat clips around 25 HP and
 * fades volume with HP. PlayHitSound runs coroutines that wait, wait for any screen flash to end,
 * flash red, play the hurt animation and a random hit clip. Match end stops both sources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HurtSfxHandler : MonoBehaviour {
	public Wielder m_wielder;
	public AudioClip[] m_heartBeatSounds;
	public AudioClip[] m_hitSoundsFemale;
	public AudioClip[] m_hitSoundsMale;
	public bool m_playHeartBeatCritical;
	public bool m_playHeartBeatDanger;
	public List<AudioSource> m_audioSources = new List<AudioSource> ();
	private bool m_continuous;
	private WaitForSeconds m_hitWait;


	public bool IsActive { get { return m_playHeartBeatDanger || m_playHeartBeatCritical; } }


	private void OnEnable ()
	{
		SceneControl.onMatchEnd += StopAll;
	}


	private void OnDisable ()
	{
		SceneControl.onMatchEnd -= StopAll;
	}


	private void StopAll ()
	{
        StopHeartBeat();
		if (m_audioSources[1] != null) {
			m_audioSources[1].Stop ();
		}
	}


	public void StopHeartBeat ()
	{
		if (m_audioSources[0] == null) {
			return;
		}
        m_playHeartBeatDanger = false;
        m_playHeartBeatCritical = false;
		m_audioSources[0].Stop ();
	}


	private void Start ()
	{
		// The order matters here: the heartbeat source must be added first so it lands at index 0.
		for (int i = 0; i < 2; i++) {
			GameObject go 		= new GameObject (string.Format ("_Audio_{0}", i == 0 ? "HeartBeat" : "Hit"));
			go.transform.SetParent (transform);
			go.transform.localPosition 
								= Vector3.zero;
			AudioSource source 	= go.AddComponent<AudioSource> ();
			source.loop 		= i == 0;
			source.playOnAwake 	= false;
			m_audioSources.Add (source);
		}
	}


	private void Update ()
	{
		// At least two heartbeat clips are needed, because index 0 is the danger clip and index 1
		// the critical clip.
		if (m_wielder == null || m_audioSources.Count == 0 || m_heartBeatSounds == null || m_heartBeatSounds.Length < 2) {
			return;
		}

		if (m_playHeartBeatDanger) {
		    // For example, 50 HP gives 0.5, which InverseLerp maps to about 0.57, and that yields
		    // a volume of about 0.15. At or below 30 HP the volume is 0.35, and at or above 65 HP
		    // it is silent.
		    float remove = Mathf.InverseLerp (0.3f, 0.65f, m_wielder.HP / 100f);
		    m_audioSources[0].volume = Mathf.Lerp (0.35f, 0f, remove);
		    // Crossing down to 25 HP swaps to the critical clip, and crossing back above 25 swaps
		    // to danger, so the two modes hand off each frame.
		    if (m_wielder.HP <= 25f) {
		    	StartHeartBeatCritical ();
		    }
		} else if (m_playHeartBeatCritical) {
		    // For example, 20 HP gives 0.2, which InverseLerp maps to about 0.67, so the volume is
		    // about 0.40. The volume ranges from 0.5 at 10 HP down to 0.35 at 25 HP.
		    float remove = Mathf.InverseLerp (0.1f, 0.25f, m_wielder.HP / 100f);
		    m_audioSources[0].volume = Mathf.Lerp (0.5f, 0.35f, remove);
			if (m_wielder.HP > 25f) {
				StartHeartBeatDanger ();
			}
		} else if (m_audioSources[0].isPlaying) {
			m_audioSources[0].Stop ();
		}
	}


	public void StartHeartBeatDanger ()
	{
		m_playHeartBeatCritical = false;
		m_audioSources[0].Stop ();
		m_audioSources[0].volume = 0f;
		m_audioSources[0].clip = m_heartBeatSounds[0];
		m_audioSources[0].Play ();
		m_playHeartBeatDanger = true; 
	}


	public void StartHeartBeatCritical ()
	{
		m_playHeartBeatDanger = false;
		m_audioSources[0].Stop ();
		m_audioSources[0].volume = 0.35f;
		m_audioSources[0].clip = m_heartBeatSounds[1];
		m_audioSources[0].Play ();
		m_playHeartBeatCritical = true;
	}

	
	/// <summary>
	/// Single hits start a new OnHit each call, so hits can overlap. A continuous hit starts only
	/// if one is not already running. Coroutines are started by name so AbortContinousHit can stop
	/// them by name.
	/// </summary>
	public void PlayHitSound (bool male, bool continuous)
	{
		if (!continuous) {
			StartCoroutine ("OnHit");
		} else if (!m_continuous) {
			m_continuous = true;
			StartCoroutine ("OnContinuousHit");
		}
	}


	public void AbortContinousHit ()
	{
		StopCoroutine ("OnContinuousHit");
		// Aborting also clears the wielder's temporary invincibility flag.
		m_wielder.m_tempInvincible = false;
		m_continuous = false;
	}


	IEnumerator OnHit ()
	{
		// One cached 0.3 s wait is shared by both coroutines.
		if (m_hitWait == null) {
			m_hitWait = new WaitForSeconds (0.3f);
		}
		yield return m_hitWait;

		while (FadeHandler.Instance.IsFlashing) {
			yield return null;
		}

		if (!SceneControl.Instance.GameOver) {
			FadeHandler.Instance.ScreenFlash(Color.red);
		}

		m_wielder.SetAnimationState (m_wielder.m_animationCommands[(int)CharTransitions.Hurt], true);
		PlaySound ();
	}


	IEnumerator OnContinuousHit ()
	{
		while (true) {
			if (m_hitWait == null) {
				m_hitWait = new WaitForSeconds (0.3f);
			}
			yield return m_hitWait;

			while (FadeHandler.Instance.IsFlashing) {
				yield return null;
			}

			if (!SceneControl.Instance.GameOver) {
				FadeHandler.Instance.ScreenFlash(Color.red);
			}

			m_wielder.SetAnimationState (m_wielder.m_animationCommands[(int)CharTransitions.Hurt], true);
			PlaySound ();

			// The loop ends once HP drops to 5 or below, or when m_continuous is cleared.
			if (m_wielder.HP > 5f && m_continuous) {
				// The repeat interval shrinks with HP; for example, an HpFill of 0.5 waits 1.1 s.
				WaitForSeconds wait = new WaitForSeconds (2.2f * m_wielder.HpFill);
				yield return wait;
			} else {
				m_continuous = false;
				break;
			}
		}
	}

	private void PlaySound ()
	{
		m_audioSources[1].Stop ();
		// The clip set is chosen by comparing GameControl.CharacterIndex with PlayerGender.Male.
		if (GameControl.CharacterIndex == (int)PlayerGender.Male) {
			m_audioSources[1].clip = m_hitSoundsMale[UnityEngine.Random.Range (0, m_hitSoundsMale.Length)];
		} else {
			m_audioSources[1].clip = m_hitSoundsFemale[UnityEngine.Random.Range (0, m_hitSoundsFemale.Length)];
		}
		m_audioSources[1].Play ();
	}
}
