/*
 * Plays the AudioSource's clip once after a random delay, then again every m_strikeInterval
 * minutes, through a coroutine that restarts itself.
 */
using System.Collections;
using Assets.Scripts;
using UnityEngine;

[RequireComponent (typeof(AudioSource))]
public class BigBen : MonoBehaviour 
{
	//=================================================================================
	// Private

    private AudioSource m_audioSource;
    
    //=================================================================================
    // Inspector

    public int m_strikeInterval = 15;	// Every 15 minutes

    //=================================================================================
    // Unity Methods

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void Start()
    {
        // Turns the Inspector's minutes into seconds once, for example 15 into 900.
        m_strikeInterval *= 60;
        m_audioSource = GetComponent<AudioSource>();
        
		// The 1st strike occurs at a random time (in secs) after the 30 secs
		int waitTime = Random.Range(30, 360);
		// The maximum is exclusive, so the first strike comes 30 to 359 seconds after Start.
		StartCoroutine("Strike", waitTime);
	}

	private IEnumerator Strike(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        m_audioSource.Play();

        // Each strike schedules the next one. Start runs only once, so after OnDisable stops the
        // chain, enabling the object again does not restart it.
        StartCoroutine("Strike", m_strikeInterval);
    }
}
