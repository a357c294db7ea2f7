/*
 * Concrete InteractObject whose interactions do nothing, leaving only registration and
 * highlighting.
 */
using UnityEngine;
using Assets.Scripts.WandsInput;
using Assets.Scripts.InteractObjects;

public class CleanInteractObject : InteractObject
{
	protected override void Interact() { }	

	protected override void Interact(InputButtons inputBtn) { }
}
