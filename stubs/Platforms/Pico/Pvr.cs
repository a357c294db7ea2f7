// Stand-in for the Pico SDK (Pvr_UnitySDKAPI): the controller's keys, touchpad and rotation from a state table; a test sets the keys.
using StandIns.Platforms;
using UnityEngine;

namespace Pvr_UnitySDKAPI
{
    public enum Pvr_KeyCode
    {
        None = 0,
        APP = 1,
        TOUCHPAD = 2,
    }

    public static class Controller
    {
        private static readonly DeviceTable<Pvr_KeyCode, bool> s_keys = new DeviceTable<Pvr_KeyCode, bool>();
        private static readonly DeviceTable<int, float> s_touch = new DeviceTable<int, float>();
        private static Quaternion s_rotation = Quaternion.identity;

        static Controller()
        {
            PlatformLoop.OnReset(() => s_rotation = Quaternion.identity);
        }

        // ---- test knob ----

        public static void SetStandInKey(Pvr_KeyCode key, bool pressed)
        {
            s_keys.Set(key, pressed);
        }

        // ---- the SDK's members ----

        public static Quaternion ControllerQua { get { return s_rotation; } }

        public static bool UPvr_GetKey(Pvr_KeyCode key) { return s_keys.IsSet(key); }
        public static bool UPvr_GetKeyDown(Pvr_KeyCode key) { return s_keys.Down(key); }
        public static bool UPvr_GetKeyUp(Pvr_KeyCode key) { return s_keys.Up(key); }
        public static bool UPvr_IsTouching() { return s_touch.IsSet(-1); }

        /// <summary>Raw touch position on one axis (0 = x, 1 = y), 0..255.</summary>
        public static float UPvr_GetTouchPadPosition(int axis)
        {
            return s_touch.Now(axis);
        }
    }
}
