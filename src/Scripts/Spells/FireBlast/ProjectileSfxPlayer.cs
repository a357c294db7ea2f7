/*
 * Picks a random hit clip for a projectile impact: Player draws from the player array and every
 * other type from the object array. A sound object with no parent destroys itself one second after
 * its clip is set.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ProjectileSfxPlayer : MonoBehaviour
{
	public enum SfxTypes
	{
		Object,
		Player,
		Lava,
		Shield
	}

	public AudioSource m_source;

	public AudioClip[] m_objectHits;

	public AudioClip[] m_playerHits;

	private void OnDisable()
	{
		CancelInvoke();
		StopAllCoroutines();
	}

	public void SetAudioClip(SfxTypes type)
	{
		if (m_source == null)
		{
			return;
		}
		switch (type)
		{
		case SfxTypes.Object:
		case SfxTypes.Lava:
		case SfxTypes.Shield:
			// Integer Random.Range excludes its upper bound, so any index 0..Length-1 can be
			// picked; the array must not be empty.
			m_source.clip = m_objectHits[Random.Range(0, m_objectHits.Length)];
			break;
		case SfxTypes.Player:
			m_source.clip = m_playerHits[Random.Range(0, m_playerHits.Length)];
			break;
		}
		if (transform.parent == null)
		{
			Object.Destroy(base.gameObject, 1f);
		}
	}
}
