/*
 * Moves the player between the Workshop and Basement scenes. It becomes interactable only while
 * its linked tile is occupied; on main action it plays its sound, fades the screen and loads the
 * other scene after the fade.
 */
using UnityEngine;
[RequireComponent(typeof(AudioSource))]
public class TutorialEntrance : InteractObject {
	public Tile m_connectedTile;
	public float m_fadeTime = 1f;
	private AudioSource m_audioSource;
	public override void Start () {
		base.Start ();
		m_audioSource = GetComponent<AudioSource> ();
	}
	private void Update () {
		// SetInteractable is only called when the value differs, so it isn't reapplied every
		// frame.
		if (m_connectedTile != null && IsInteractable != m_connectedTile.IsOccupied) {
			SetInteractable(m_connectedTile.IsOccupied);
		}
	}
	protected override void Interact (InputButtons inputBtn)
	{
		if (!IsInteractable) {
			return;
		}
		if (MonoSingleton<SnapshotHandler>.Instance != null) {
			MonoSingleton<SnapshotHandler>.Instance.TransitionTo (2, 1f);
		}
		switch (inputBtn) {
		case InputButtons.ActionMain :
			// Turned off right away so repeated presses during the fade return early at the
			// IsInteractable check instead of queuing another load.
			SetInteractable(false);
			m_audioSource.Stop();
			m_audioSource.Play();
			switch (SceneManagerHelper.ActiveSceneName) {
			case "Workshop" :
				MonoSingleton<CribController>.Instance.IsInputActive = false;
				string str = string.Empty;
				MonoSingleton<SpellSelectUI>.Instance.SetSpellSelectionActive( out str, false, false, true );
				FadeHandler.Instance.FadeOut( m_fadeTime );
				// Invoke delays the load by m_fadeTime so it starts once the fade-out has run its
				// length.
				Invoke( "LoadBasement", m_fadeTime );
				break;
			case "Basement" :
				FadeHandler.Instance.FadeOut( m_fadeTime, Color.black );
				Invoke("LoadWorkshop", m_fadeTime );
				break;
			}
			break;
		case InputButtons.ActionSecond :
			break;
		}
	}
	private void LoadWorkshop() {
		LevelLoader.Instance.LoadLevel ("Workshop", 0f);
		LevelLoader.Instance.LoadSound = m_audioSource;
		transform.SetParent (LevelLoader.Instance.transform);
	}
	private void LoadBasement() {
		LevelLoader.Instance.LoadLevel ("Basement", 0f);
		LevelLoader.Instance.LoadSound = m_audioSource;
		transform.SetParent (LevelLoader.Instance.transform);
	}
}
