/*
 * Plays the attached AudioSource repeatedly. Before each play it waits a random whole number of
 * seconds from m_minInterval up to but excluding m_maxInterval, and each play schedules the next
 * wait.
 */
using UnityEngine;
using System.Collections;


[RequireComponent (typeof (AudioSource))]
public class SfxPlayer : MonoBehaviour {
	public int m_minInterval, m_maxInterval;


	private AudioSource m_source;


	void Start () {
		m_source = GetComponent<AudioSource> ();
		StartCoroutine (PlaySfx (Random.Range (m_minInterval, m_maxInterval)));
	}
	
    IEnumerator PlaySfx (int waitTime) {
    	yield return new WaitForSeconds (waitTime);
    	m_source.Play ();
    	StartCoroutine (PlaySfx (Random.Range (m_minInterval, m_maxInterval)));
    }
}
