// Stand-in for Google VR (Daydream): the controller's buttons and touchpad (new GvrControllerInput and old GvrController API,
// one device) from a state table a test or the host sets; GvrArmModel; InstantPreviewHelper as a marker component.
using StandIns.Platforms;
using UnityEngine;

public static class GvrControllerInput
{
    internal enum Input { Click, App, Touch }

    internal static readonly DeviceTable<Input, bool> s_buttons = new DeviceTable<Input, bool>();
    internal static readonly DeviceTable<int, Vector2> s_touchPos = new DeviceTable<int, Vector2>();

    // ---- test/host knobs ----

    public static void SetStandInClickButton(bool pressed) { s_buttons.Set(Input.Click, pressed); }
    public static void SetStandInAppButton(bool pressed) { s_buttons.Set(Input.App, pressed); }

    // ---- the SDK's members ----

    public static bool ClickButton { get { return s_buttons.IsSet(Input.Click); } }
    public static bool ClickButtonDown { get { return s_buttons.Down(Input.Click); } }
    public static bool ClickButtonUp { get { return s_buttons.Up(Input.Click); } }
    public static bool AppButton { get { return s_buttons.IsSet(Input.App); } }
    public static bool AppButtonDown { get { return s_buttons.Down(Input.App); } }
    public static bool AppButtonUp { get { return s_buttons.Up(Input.App); } }
    public static bool IsTouching { get { return s_buttons.IsSet(Input.Touch); } }
    public static bool TouchDown { get { return s_buttons.Down(Input.Touch); } }
    public static bool TouchUp { get { return s_buttons.Up(Input.Touch); } }
    public static Vector2 TouchPosCentered { get { return s_touchPos.Now(0); } }
}

/// <summary>The older GVR controller API: reads the same device as GvrControllerInput.</summary>
public static class GvrController
{
    public static bool AppButton { get { return GvrControllerInput.AppButton; } }
    public static bool AppButtonDown { get { return GvrControllerInput.AppButtonDown; } }
    public static bool AppButtonUp { get { return GvrControllerInput.AppButtonUp; } }
    public static bool IsTouching { get { return GvrControllerInput.IsTouching; } }
    public static bool TouchDown { get { return GvrControllerInput.TouchDown; } }
    public static bool TouchUp { get { return GvrControllerInput.TouchUp; } }
}

public class GvrArmModel : MonoBehaviour
{
    private static GvrArmModel s_instance;

    /// <summary>How visible the controller model is (1 = fully).</summary>
    public float alphaValue = 1f;

    /// <summary>The scene's arm model; one is made on a new object if the scene has none.</summary>
    public static GvrArmModel Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<GvrArmModel>();
            }

            if (s_instance == null)
            {
                s_instance = new GameObject("GvrArmModel").AddComponent<GvrArmModel>();
            }

            return s_instance;
        }
    }
}

public class InstantPreviewHelper : MonoBehaviour
{
}
