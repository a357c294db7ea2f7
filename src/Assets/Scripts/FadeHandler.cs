/*
 * Drives a screen tint by animating the colour of a large sphere's material: FadeOut raises alpha
 * from zero to a target, FadeIn lowers it to zero, and ScreenFlash pulses a colour three times.
 * The public calls only set a start colour, an end colour and a duration and raise IsFading;
 * Update then lerps the material colour frame by frame and clears the flags when the end colour is
 * reached. Callers reach one instance through the static Instance property. Match end and match
 * reset events from SceneControl trigger a fade to black and a fade back in.
 */
using Assets.Scripts;
using Assets.Scripts.Network;
using UnityEngine;

public class FadeHandler : MonoBehaviour
{
    /// <summary>
    /// Alpha at which each ScreenFlash pulse starts, so a flash fades from 0.8 rather than from
    /// fully opaque.
    /// </summary>
    private const float MAX_ALPHA = 0.8f;
    /// <summary>
    /// Cached instance, set lazily by Instance and replaced in Awake when another handler was
    /// already registered.
    /// </summary>
    private static FadeHandler sm_instance;

    [SerializeField] private Transform m_fadeSphere;

    /// <summary>
    /// Seconds elapsed in the current run; Update clamps it to m_fadeTime and sets it back to zero
    /// when a run ends.
    /// </summary>
    private float m_currentFadeTime;
    private float m_fadeTime = 0.2f;
    /// <summary>
    /// Counts flash restarts. ScreenFlash sets it to 0 and Update restarts the pulse while it is at
    /// most 1, giving three 0.1 s pulses in all.
    /// </summary>
    private int m_flashIndex;
    private Color m_startColor;
    private Color m_endColor;

    private Renderer m_fadeSphereRenderer;
    private Material m_fadeMat;

    public static FadeHandler Instance
    {
        get
        {
            // Resolves lazily: first any FadeHandler already in the scene, otherwise a new
            // GameObject with the component added, so callers get an instance even when none was
            // placed.
            if (sm_instance == null)
            {
                sm_instance = FindObjectOfType<FadeHandler>();
                if (sm_instance == null)
                {
                    GameObject temp = new GameObject("_FadeHandler");
                    sm_instance = temp.AddComponent<FadeHandler>();
                }
            }
            return sm_instance;
        }
    }

    private Transform FadeSphere
    {
        get
        {
            if (m_fadeSphere == null)
                m_fadeSphere = transform.RetrieveChild("FadeSphere", true, true);

            return m_fadeSphere;
        }
    }

    private Material FadeMat
    {
        get
        {
            // Cached so the renderer's material is fetched once. It stays null while the sphere is
            // missing, and every fade method checks for that before doing anything.
            if (m_fadeMat == null && FadeSphere != null)
                m_fadeMat = FadeSphere.GetComponent<Renderer>().material;

            return m_fadeMat;
        }
    }

    public bool IsFading { get; private set; }
    public bool IsFlashing { get; private set; }
    public bool BlockScreenFlash { get; set; }

    private void OnEnable()
    {
        if (FadeSphere == null)
            return;

        FadeSphere.localScale = Vector3.one * 80;

        // SceneControl will not exist in network tests
        if (PunSingleton<SceneControl>.Instance != null)
        {
            PunSingleton<SceneControl>.Instance.OnMatchEnd += OnMatchEnd;
            PunSingleton<SceneControl>.Instance.OnMatchReset += OnMatchReset;
        }
    }

    private void OnDestroy()
    {
        if (PunSingleton<SceneControl>.Instance != null)
        {
            PunSingleton<SceneControl>.Instance.OnMatchEnd -= OnMatchEnd;
            PunSingleton<SceneControl>.Instance.OnMatchReset -= OnMatchReset;
        }
    }

    private void Awake()
    {
        // Acts only when a different instance was already registered: that instance's GameObject
        // is destroyed and this one takes its place. When none is registered, Instance assigns one
        // on first access.
        if (sm_instance != null && sm_instance != this)
        {
            Destroy(sm_instance.gameObject);
            sm_instance = this;
        }
    }

    /// <summary>
    /// Sets the render queue on the sphere's material, which controls where the tint draws relative
    /// to other geometry.
    /// </summary>
    public void SetMaterialRenderQueue(int queue)
    {
        if (FadeSphere == null)
            return;

        if (m_fadeSphereRenderer == null)
            m_fadeSphereRenderer = FadeSphere.GetComponent<Renderer>();

        m_fadeSphereRenderer.material.renderQueue = queue;
    }

    private void OnMatchEnd()
    {
        // Spectators keep their view at match end. Everyone else gets a 2 s fade to opaque black,
        // forced so that it runs even when alpha is already 1.
        if (GameControl.Instance.Platform.Type == Assets.Scripts.Enums.PlatformType.Spectator)
            return;

        IsFading = false;

        FadeOut(2, 1, Color.black, true);
    }

    private void OnMatchReset()
    {
        // Both paths start from full alpha because clean is true. After game over it fades from
        // the current material colour; otherwise it fades from black.
        if (PunSingleton<SceneControl>.Instance.GameOver)
            FadeIn(0.2f);
        else
            FadeIn(0.2f, true, Color.black);
    }

    private Transform GetCamTf()
    {
        var cam = GetCam();
        // ReferenceEquals tests for a plain C# null and bypasses Unity's overloaded null
        // comparison.
        return ReferenceEquals(cam, null) ? null : cam.transform;
    }

    private Camera GetCam()
    {
        // Prefers the main camera when a local player exists, and the spectator's Cam01 when only
        // a spectator exists. Otherwise it uses the main camera, or any camera found in the scene.
        if (PlayerManager.Instance.LocalPlayer != null)
            return Camera.main;
        else if (PlayerManager.Instance.LocalSpectator != null)
            return PlayerManager.Instance.LocalSpectator.Cam01;
        else
            return Camera.main ?? FindObjectOfType<Camera>();
    }

    private void Update()
    {
        // Nothing happens unless a fade has been started and both the sphere and its material
        // exist.
        if (FadeSphere == null || FadeMat == null || !IsFading)
            return;

        // A fade that ends fully transparent hides the sphere, so the sphere is reactivated here
        // before the next fade draws.
        if (!FadeSphere.gameObject.activeSelf)
            FadeSphere.gameObject.SetActive(true);

        // Increment the lerp time
        m_currentFadeTime += Time.deltaTime;
        // Check the lerp time doesn't fly over the top
        if (m_currentFadeTime > m_fadeTime)
            m_currentFadeTime = m_fadeTime; // Make sure that it caps at the fadetime
        // Because the elapsed time is clamped above, this ratio is exactly 1 on the final frame,
        // which the equality test below relies on. Example: with m_fadeTime 0.2 and 0.25 s
        // elapsed, the time is clamped to 0.2, and 0.2 / 0.2 = 1.
        float lerpTime = m_currentFadeTime / m_fadeTime;

        // Declare the new color to be the lerped color for this point in time
        Color newColor = Color.Lerp(m_startColor, m_endColor, lerpTime);

        // Assign the new color to the material
        FadeMat.color = newColor;

        // If the material has faded to the end state
        if (lerpTime == 1)
        {
            FadeMat.color = m_endColor;

            // A flash replays the same pulse from the start colour. With m_flashIndex starting at
            // 0, this happens at indices 0 and 1, so the pulse plays three times before falling
            // through to stop.
            if (IsFlashing && m_flashIndex <= 1)
            {
                m_currentFadeTime = 0f;
                m_flashIndex++;
            }
            else
            {
                // Reset the current fade time
                m_currentFadeTime = 0f;
                // Stop the fade process
                IsFading = false;
                IsFlashing = false;

                // Hides the sphere only when the fade ended fully transparent; partial or opaque
                // tints stay visible.
                if (FadeMat.color.a == 0)
                    FadeSphere.gameObject.SetActive(false);
            }
        }
    }

    public void SetSphereParent(Transform parent)
    {
        if (FadeSphere != null)
            FadeSphere.SetParent(parent);
    }

    public void ScreenFlash(Color col)
    {
        // Flashes are suppressed for the Trailer connection type, when BlockScreenFlash is set, or
        // when there is no material.
        if (NetworkMain.IsExpectedConnectionType(Assets.Scripts.Enums.ConnectionType.Trailer))
            return;

        if (BlockScreenFlash || FadeMat == null)
            return;

        m_flashIndex = 0;
        m_fadeTime = 0.1f;
        // Each pulse runs from the given colour at alpha 0.8 to the same colour at alpha 0 over
        // 0.1 s.
        col.a = MAX_ALPHA;
        m_startColor = col;
        m_endColor = new Color(col.r, col.g, col.b, 0);
        IsFading = true;
        IsFlashing = true;
    }

    public void FadeIn(float fadeTime)
    {
        // Starts from the material's current colour at full alpha. It falls back to black when
        // there is no material, and in that case the called overload returns anyway.
        FadeIn(fadeTime, true, FadeMat != null ? FadeMat.color : Color.black);
    }

    public void FadeIn(float fadeTime, bool clean)
    {
        FadeIn(fadeTime, clean, FadeMat != null ? FadeMat.color : Color.black);
    }

    public void FadeIn(float fadeTime, bool clean, Color fadeColor)
    {
        // Skips when the tint is already fully transparent, since there is nothing to fade away.
        if (FadeMat == null || FadeMat.color.a == 0)
            return;

        m_fadeTime = fadeTime;
        // With clean set, the fade restarts from alpha 1; otherwise it continues from the current
        // alpha. Example: current alpha 0.6 with clean false fades 0.6 to 0 over fadeTime.
        m_startColor = new Color(fadeColor.r, fadeColor.g, fadeColor.b, clean ? 1f : FadeMat.color.a);
        m_endColor = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0);
        IsFading = true;
    }

    public void FadeOut(float fadeTime)
    {
        // Fades to full opacity in the material's current colour.
        FadeOut(fadeTime, 1f);
    }

    public void FadeOut(float fadeTime, float endAlpha)
    {
        if (FadeMat == null)
            return;

        FadeOut(fadeTime, endAlpha, FadeMat.color, false);
    }

    public void FadeOut(float fadeTime, Color fadeColor)
    {
        FadeOut(fadeTime, 1f, fadeColor, false);
    }

    public void FadeOut(float fadeTime, float endAlpha, Color fadeColor, bool forceFade = false)
    {
        if (FadeMat == null)
        {
            GameControl.PrintDebug("No fade material!", false);
            return;
        }

        // Unless forced, a request for the alpha the material already has is ignored, so repeated
        // calls with the same target do not restart the fade.
        if (!forceFade)
            if (endAlpha == FadeMat.color.a || FadeMat == null)
                return;

        m_fadeTime = fadeTime;
        // The fade always begins at alpha 0, whatever the current alpha. For example,
        // FadeOut(0.5f, 0.6f) while at alpha 0.3 drops to 0 and then climbs to 0.6 over 0.5 s.
        m_startColor = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0);
        m_endColor = new Color(fadeColor.r, fadeColor.g, fadeColor.b, endAlpha);
        IsFading = true;
    }
}
