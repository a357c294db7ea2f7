using UnityEngine;

// Adjust partical size when in the wand selection UI menu
public class AimEffect : MonoBehaviour {

	public void AdjustSize() {
		// Each call shrinks the particles by another 0.35, so repeated calls compound.
		ParticleSystem[] parts = GetComponentsInChildren<ParticleSystem>();
		if( parts != null ) {
			foreach( ParticleSystem part in parts ) {
				part.startSize *= 0.35f;
			}
		}
		// Without a child renderer, the scale resets to one instead of shrinking.
		transform.localScale = GetComponentInChildren<Renderer>() != null ? transform.localScale * 0.55f : Vector3.one;
	}
}
