/*
 * Spins a handle on main-action input, then toggles the mirror singleton once the spin finishes.
 */
using UnityEngine;
using System.Collections;

public class MirrorHandle : InteractObject {
	public float m_waitTime = 0.5f;
	public float m_rotationSpeed = 15f;

	protected override void Interact( InputButtons inputBtn ) {
		if (inputBtn != InputButtons.ActionMain) {
			return;
		}
		StartCoroutine ("SpinHandle");
	}
	private IEnumerator SpinHandle () {
		// Mirror handles are switched off for the spin's duration and back on just before the
		// mirror toggles.
		InteractObject.SetIObjsActive (typeof(MirrorHandle), false);
		if( SoundManager.Instance.IsMusicPlaying() ) {
			SoundManager.Instance.FadeMusic( false, 1f );
		}
		MonoSingleton<Mirror>.Instance.PlaySfx (MonoSingleton<Mirror>.Instance.IsActive ? 1 : 0);
		float currentTime = 0f;
		while( currentTime < m_waitTime ) {
			currentTime += Time.deltaTime;
			// Rotation per frame grows with elapsed time, so the spin speeds up over m_waitTime.
			transform.Rotate (Vector3.up * currentTime * 25f, Space.Self);
			yield return null;
		}
		InteractObject.SetIObjsActive (typeof(MirrorHandle), true);
		MonoSingleton<Mirror>.Instance.ToggleActive (this);
	}
}
