/*
 * Loads a scene asynchronously behind a fade, using a lazily created singleton. The public
 * LoadLevel rejects the active scene or an empty name and sets AllowSceneSwitching. The private
 * overload rejects overlapping loads, pauses Photon messages, keeps the loader alive across the
 * load and starts StartLevelLoad. That coroutine hands audio to GameControl's listener and resets
 * the HUD. It then loads with activation held, mutes sound, fades out and shows only the Fade
 * layer. It activates the scene only after LoadSound has finished and AllowSceneSwitching is true.
 * Finally it unlocks all interaction and destroys the loader. A caller can clear
 * AllowSceneSwitching right after LoadLevel to delay activation.
 */
using Assets.Scripts;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.UI.HUD;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
    private static LevelLoader sm_instance;
    private string m_levelName;
    private int m_levelIndex;
    private AsyncOperation m_asyncOp;

    public static LevelLoader Instance
    {
        get
        {
            // Unity treats a destroyed object as null, so a new loader is created after each
            // finished load destroys the old one.
            if (sm_instance == null)
            {
                var go = new GameObject("LevelLoader");
                sm_instance = go.AddComponent<LevelLoader>();
            }
            return sm_instance;
        }
    }

    public bool AllowSceneSwitching { get; set; }
    public bool IsLoadingLevel { get; private set; }
    public AudioSource LoadSound { get; set; }

    public bool LoadLevel(string lvlName, float delayTime = 0.0f)
    {
        if (SceneManagerHelper.ActiveSceneName == lvlName)
        {
            return false;
        }

        if (string.IsNullOrEmpty(lvlName))
        {
            return false;
        }

        AllowSceneSwitching = true;
        // The index is -1 here; StartLevelLoad uses the index only when the name is empty, which
        // this method rules out.
        return LoadLevel(lvlName, -1, delayTime);
    }

    private bool LoadLevel(string name, int index, float delayTime = 0.0f)
    {
        if (IsLoadingLevel)
        {
            return false;
        }

        if (PhotonNetwork.connected)
        {
            // Stops Photon from dispatching incoming messages while the scene changes.
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.RemoveRPCs(PhotonNetwork.player);
        }

        IsLoadingLevel = true;
        // Children survive too, such as a TutorialEntrance reparented under the loader with its
        // LoadSound.
        DontDestroyOnLoad(gameObject);
        m_levelName = name;
        m_levelIndex = index;
        StartCoroutine(StartLevelLoad(delayTime));
        return true;
    }

    private System.Collections.IEnumerator StartLevelLoad(float delayTime)
    {
        if (Assets.Scripts.Player.PlayerControl.InstanceInWorkshop != null)
        {
            // Only one AudioListener should be enabled, so the player camera's listener is turned
            // off before GameControl's listener is turned on.
            Assets.Scripts.Player.PlayerControl.InstanceInWorkshop.Aim.GetCameraPivot().GetComponentInChildren<AudioListener>().enabled = false;
        }
        else if (PlayerManager.Instance.LocalPlayer != null)
        {
            PlayerManager.Instance.LocalPlayer.Aim.GetCameraPivot().GetComponentInChildren<AudioListener>().enabled = false;
        }

        if (GameControl.Instance.AudioListener != null)
        {
            GameControl.Instance.AudioListener.enabled = true;
        }

        if (HUD.Instance != null)
        {
            HUD.Instance.ResetHUD();
            HUD.Instance.DisableNotification(true);
        }

        var wait = new WaitForSeconds(0.25f);
        yield return wait;

        if (string.IsNullOrEmpty(m_levelName))
        {
            m_asyncOp = SceneManager.LoadSceneAsync(m_levelIndex);
        }
        else
        {
            m_asyncOp = SceneManager.LoadSceneAsync(m_levelName);
        }

        // With activation held, the load stops short of completion until SwitchScene sets this to
        // true.
        m_asyncOp.allowSceneActivation = false;
        
        wait = new WaitForSeconds(delayTime);
        yield return wait;

        SoundManager soundManager = SoundManager.Instance;
        if (soundManager != null)
        {
            soundManager.MuteAll();
        }

        if (FadeHandler.Instance != null)
        {
            FadeHandler.Instance.SetMaterialRenderQueue(6000);
            FadeHandler.Instance.FadeOut(0.5f, Color.black);
        }

        while (FadeHandler.Instance.IsFading)
        {
            yield return null;
        }

        // From here on every camera draws only the Fade layer, so nothing of the old scene shows
        // behind the fade.
        SetCameraRender();

        yield return m_asyncOp.isDone;

        while (LoadSound != null && LoadSound.isPlaying)
        {
            yield return null;
        }

        GameControl.Instance.ToggleLoadSource(true);
        // LoadLevel set this to true, so the wait only lasts while a caller such as
        // TutorialEntrance has cleared it.
        while (!AllowSceneSwitching)
        {
            yield return null;
        }
        
        SwitchScene();
        TurnOnInteractObjects();

        if(gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    private void SwitchScene()
    {
        if(m_asyncOp == null)
        {
            return;
        }

        m_asyncOp.allowSceneActivation = true;
    }

    private void TurnOnInteractObjects()
    {
        Interactable.LockAllInteraction = false;
        Interactable.LockAllLook = false;
    }

    private void TurnOffTextComponents()
    {
        TMPro.TextMeshPro[] allText = FindObjectsOfType<TMPro.TextMeshPro>();
        for (int i = 0; i < allText.Length; i++)
        {
            allText[i].gameObject.SetActive(false);
        }
    }

    private void SetCameraRender()
    {
        // A single-bit mask; for example, if "Fade" were layer 8 the mask would be 256.
        int newCullingMask = 1 << LayerMask.NameToLayer("Fade");
        Camera[] allCams = FindObjectsOfType<Camera>();
        for (int i = 0; i < allCams.Length; i++)
        {
            allCams[i].cullingMask = newCullingMask;
        }
    }
}
