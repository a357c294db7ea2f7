/*
 * Adds ambient wooden creaks at random points and a local sound that survives scene loads.
 */
using System.Collections;
using UnityEngine;

public class SoundManager_Crib : SoundManager
{
    public Transform[] m_sfxPoints;
    public AudioSource m_projAudioSource;

    private void Start()
    {
        // The integer Random.Range excludes its upper bound, so the first creak comes after 8 to
        // 11 seconds.
        StartCoroutine(PlayWoodCreakFX(Random.Range(8, 12)));
    }

    public void PlayPersistantLocalSound(string clipName, float volume, int groupIndex)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }

        Sound sound = Drop(true);
        if (sound == null)
        {
            return;
        }

        sound.transform.SetParent(null);
        sound.Persistant = true;
        Destroy(sound.GetComponent<PhotonView>());
        DontDestroyOnLoad(sound.gameObject);

        PlaySoundClip(clipName, volume, 0, Vector3.zero, true, groupIndex);
    }

    private IEnumerator PlayWoodCreakFX(int waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        // Chooses a creak clip numbered 01 to 06, played quietly at a random listed point.
        PlayLocalSoundAtPoint(string.Format("wooden_creak_0{0}", Random.Range(1, 7)), Random.Range(0.05f, 0.2f), m_sfxPoints[Random.Range(0, m_sfxPoints.Length)].position, 0);

        // Repeats every 15 to 34 seconds until OnDisable stops all coroutines.
        StartCoroutine(PlayWoodCreakFX(Random.Range(15, 35)));
    }
}
