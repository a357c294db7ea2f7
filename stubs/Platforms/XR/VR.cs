// Stand-in for UnityEngine.VR (Unity 5.x VR API): VRDevice, VRSettings, InputTracking. No headset unless a test or the host sets one.
using StandIns.Platforms;

namespace UnityEngine.VR
{
    public static class VRDevice
    {
        static VRDevice()
        {
            PlatformLoop.OnReset(() => SetStandInDevice(false, ""));
        }

        public static bool isPresent { get; private set; }

        /// <summary>The headset model name ("" when none), e.g. "Oculus Rift CV1" or "Vive MV".</summary>
        public static string model { get; private set; } = "";

        public static void SetStandInDevice(bool present, string modelName)
        {
            isPresent = present;
            model = modelName ?? "";
        }
    }

    public static class VRSettings
    {
        public static float renderScale { get; set; } = 1f;
    }

    public static class InputTracking
    {
        static InputTracking()
        {
            PlatformLoop.OnReset(() => StandInRecenterCount = 0);
        }

        /// <summary>Record: how many times the game recentred the headset.</summary>
        public static int StandInRecenterCount { get; private set; }

        public static void Recenter()
        {
            StandInRecenterCount++;
        }
    }
}
