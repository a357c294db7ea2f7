/*
 * Runs a door between the "Workshop" and "Basement" scenes. Update keeps the door locked while its
 * connected tile is empty. Interact plays a sound, fades out and locks all interaction and
 * looking. After m_fadeTime it loads the other scene through LevelLoader and reparents itself
 * under the loader so the sound can keep playing. The trip to the basement also holds scene
 * activation until WaitUntilConnected has switched server and created an invite-only room.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.InteractObjects
{
    [RequireComponent(typeof (AudioSource), typeof (InteractableGameObject))]
    public class TutorialEntrance : MonoBehaviour
    {
        public Assets.Scripts.Tiles.Tile m_connectedTile;
	    private Interactable m_interactable;
	    private AudioSource m_audioSource;
	    public float m_fadeTime = 1f;

	    private void Awake()
	    {
		    m_audioSource = GetComponent<AudioSource>();
	        m_interactable = GetComponent<Interactable>();
	        m_interactable.OnInteract += Interact;
	    }

	    private void OnDestroy()
	    {
		    StopAllCoroutines();
	        m_interactable.OnInteract -= Interact;
	    }

	    private void Update()
	    {
		    // Writes only when the lock disagrees with occupancy: an empty tile gives locked, an
		    // occupied tile gives unlocked.
		    if (m_connectedTile != null && m_interactable.InteractionLocked == m_connectedTile.IsOccupied)
		    {
				m_interactable.InteractionLocked = !m_connectedTile.IsOccupied;
		    }
	    }

	    private void Interact()
	    {
			if (SnapshotHandler.Instance != null)
		    {
			    SnapshotHandler.Instance.TransitionTo(SnapshotHandler.MusicParam.VOLUME_LOW, 1.0f);
		    }
   
			// Stopping first makes the clip restart from its beginning if it is already playing.
			m_audioSource.Stop();
		    m_audioSource.Play();

		    switch (SceneManagerHelper.ActiveSceneName)
	        {
                case "Workshop":
	                string outString;
	                SpellSelectUI.Instance.SetSpellSelectionActive(out outString, false, false, true);
                    FadeHandler.Instance.FadeOut(m_fadeTime);
	                Interactable.LockAllInteraction = true;
	                Interactable.LockAllLook = true;
	                // Invoke finds the method by its name, so this string has to match the method
	                // name exactly.
	                Invoke("LoadBasement", m_fadeTime);
                    break;
                case "Basement":
				    FadeHandler.Instance.FadeOut(m_fadeTime, Color.black);
	                Interactable.LockAllInteraction = true;
	                Interactable.LockAllLook = true;
	                Invoke("LoadWorkshop", m_fadeTime);
                    break;
	        }
	    }

	    private void LoadWorkshop()
	    {
		    LevelLoader.Instance.LoadLevel("Workshop");
		    LevelLoader.Instance.LoadSound = m_audioSource;
		    // LevelLoader calls DontDestroyOnLoad on its own object, so as a child this object and
		    // its AudioSource survive the load while LoadSound plays.
		    transform.SetParent(LevelLoader.Instance.transform);
	    }

	    private void LoadBasement()
	    {
		    LevelLoader.Instance.LoadLevel("Basement");
		    // LoadLevel sets AllowSceneSwitching to true, so it is cleared after the call. The
		    // loader then waits until WaitUntilConnected sets it back.
		    LevelLoader.Instance.AllowSceneSwitching = false;
		    LevelLoader.Instance.LoadSound = m_audioSource;
		    transform.SetParent(LevelLoader.Instance.transform);
		    StartCoroutine(WaitUntilConnected());
	    }

	    private IEnumerator WaitUntilConnected()
	    {
		    yield return NetworkMain.Instance.ChangeServer(CloudRegionCode.us, true);
            NetworkMain.Instance.CreateRoom(null, Arena.None, MatchType.InviteOnly);
		    // Only now may the loader activate the basement scene.
		    LevelLoader.Instance.AllowSceneSwitching = true;
	    }
    }
}
