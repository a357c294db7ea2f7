/*
 * Forwards interaction and gaze events to the linked workshop wand, and dissolves its mesh in or
 * out over roughly one second through the _SliceAmount shader value.
 */
using UnityEngine;
using System.Collections;
public class WandHandle : InteractObject {
	public WorkshopWand m_workshopWand;
	private Renderer m_renderer = null;
	
	/// <summary>
	/// Empty override, so the base class Start is not run for handles.
	/// </summary>
	public override void Start () {}

	protected override void Interact (InputButtons inputBtn)
	{
		if (m_workshopWand != null) {
			m_workshopWand.OnInteract (inputBtn);
		}
	}

	protected override void LookEnter ()
	{
		if (m_workshopWand != null) {
			m_workshopWand.OnLookEnter ();
		}
	}

	protected override void LookExit ()
	{
		if (m_workshopWand != null) {
			m_workshopWand.OnLookExit ();
		}
	}

	public void SetActive( bool active ) {
		if (active && m_workshopWand != null && m_affectedMesh != null) {
			m_workshopWand.m_affectedMesh = gameObject.GetComponent<Renderer>();
			m_workshopWand.m_wandHandle = m_affectedMesh;
		}
		if( !active ) {
			SetInteractable( active );
		}
		// Activated first because Unity cannot start coroutines on an inactive GameObject; a
		// fade-out deactivates it again when done.
		gameObject.SetActive( true );
		StartCoroutine (Dissolve (active));
	}

	private IEnumerator Dissolve (bool enable) {
		if (m_renderer == null) {
			m_renderer = GetComponent<Renderer>();
		}
		// Starting from the current slice value lets a reversed fade continue from where the
		// previous one left off.
		float startValue = m_affectedMesh.material.GetFloat("_SliceAmount");
		float endValue = enable ? 0f : 1f;
		float t = 0f;
		while (t < 1f) {
			t += Time.deltaTime;
			SetDissolveValue(Mathf.Lerp(startValue, endValue, t));
			yield return null;
		}
		if( !enable ) {
			gameObject.SetActive( false );
		} else {
			SetInteractable( true );
		}
	}

	public void SetDissolveValue( float value ) {
		m_affectedMesh.material.SetFloat ("_SliceAmount", value);
		m_renderer.material.SetFloat ("_SliceAmount", value);
	}
}
