// Stand-in for Oculus Utilities' OVRManager: headset presence, tracking origin and performance levels as plain values.
using StandIns.Platforms;
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public enum TrackingOrigin
    {
        EyeLevel = 0,
        FloorLevel = 1,
    }

    private static OVRManager s_instance;

    static OVRManager()
    {
        PlatformLoop.OnReset(() =>
        {
            isHmdPresent = false;
            cpuLevel = 0;
            gpuLevel = 0;
            s_instance = null;
        });
    }

    public TrackingOrigin trackingOriginType = TrackingOrigin.EyeLevel;

    /// <summary>No headset is present.</summary>
    public static bool isHmdPresent { get; private set; }

    public static int cpuLevel { get; set; }
    public static int gpuLevel { get; set; }

    /// <summary>The scene's OVRManager; one is made on a new object if the scene has none.</summary>
    public static OVRManager instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<OVRManager>();
            }

            if (s_instance == null)
            {
                s_instance = new GameObject("OVRManager").AddComponent<OVRManager>();
            }

            return s_instance;
        }
    }

    private void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
    }
}
