/*
 * Applies per-scene performance settings each time a scene loads. It sets the CPU and GPU throttle
 * on Gear VR builds and the MSAA level outside the editor. Render scale is set only on devices
 * whose model contains "Pixel XL". MainMenu leaves all of these as they are.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;

public class ProfilingController : MonoBehaviour
{
    [Range(0, 3)]
    [SerializeField]
    private int m_startCpuLevel = 2;
    [Range(0, 3)]
    [SerializeField]
    private int m_startGpuLevel = 2;
    [Range(0, 4)]
    [SerializeField]
    private int m_startAntiAliasingLevel = 4;
    [Range(0.7f, 1.0f)]
    [SerializeField]
    private float m_startRenderScale = 1.0f;

    private void OnEnable()
    {
        SceneManager.sceneLoaded += SceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Prison scenes use throttle 2/2 with 2x MSAA. Workshop and Basement use 0/0 with 4x MSAA.
        // Other scenes use 2/2 with 4x MSAA. Every scene except MainMenu gets render scale 0.8.
        switch (scene.name)
        {
            case "MainMenu":
                // do nothing
                break;
            case "AspisPrison":
            case "SinglePlayerAspis":
                SetThrottle(2, 2);
                SetAAlevel(2);
                SetRenderScale(0.8f);
                break;
            case "Workshop":
            case "Basement":
                SetThrottle(0, 0);
                SetAAlevel(4);
                SetRenderScale(0.8f);
                break;
            default:
                SetThrottle(2, 2);
                SetAAlevel(4);
                SetRenderScale(0.8f);
                break;
        }
    }

    private void SetThrottle(int cpuLvl, int gpuLvl)
    {
        // Skipped in the editor; outside it, only Gear VR builds pass the levels to OVRManager.
        if (Application.isEditor)
            return;

        if (GameControl.Instance.Platform.Type == PlatformType.GearVr)
        {
            OVRManager.cpuLevel = cpuLvl;
            OVRManager.gpuLevel = gpuLvl;
        }
    }

    private void SetRenderScale(float newScale)
    {
        // Unlike the other setters, this has no editor check and depends only on the device model
        // string.
        if (SystemInfo.deviceModel.Contains("Pixel XL"))
            VRSettings.renderScale = newScale;
    }

    private void SetAAlevel(int aa)
    {
        if (Application.isEditor)
            return;

        // Only 0, 2 and 4 are applied; any other value leaves the current anti-aliasing setting
        // unchanged.
        switch (aa)
        {
            case 0:
            case 2:
            case 4:
                QualitySettings.antiAliasing = aa;
                break;
            default:
                break;
        }
    }
}
