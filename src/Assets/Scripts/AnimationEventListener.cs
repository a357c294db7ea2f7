/*
 * Lets animation events reset this object's local position and re-enable spectator menu
 * interactables.
 */
using UnityEngine;

public class AnimationEventListener : MonoBehaviour 
{
	public void ResetTransformLocal()
	{
		transform.localPosition = Vector3.zero;
	}

	public void SpectatorUIRotationFinish()
	{
		if (SpectatorMenuUI.Instance == null)
			return;
		
		SpectatorMenuUI.Instance.SetInteractablesActive(true);
	}
}
