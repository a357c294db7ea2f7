/*
 * Starts this object's AudioSource 3.5 seconds after Start; disabling cancels a pending start.
 */
using UnityEngine;

namespace Assets.Scripts.Sound
{
	[RequireComponent(typeof(AudioSource))]
	public class Lava : MonoBehaviour {

		void OnDisable()
		{
			CancelInvoke();
		}
		void Start()
		{
			Invoke("StartSound", 3.5f);
		}

		void StartSound()
		{
			GetComponent<AudioSource>().Play();
		}
	}
}
