// Stand-in for the OpenVR C# bindings (Valve.VR): the system (controller roles, haptic pulses) and the compositor (skybox override, inert).
// No runtime: roles are what a test or the host sets; pulses are recorded.
using System;
using System.Collections.Generic;
using StandIns.Platforms;

namespace Valve.VR
{
    public enum ETrackedControllerRole
    {
        Invalid = 0,
        LeftHand = 1,
        RightHand = 2,
    }

    public enum ETextureType
    {
        DirectX = 0,
        OpenGL = 1,
        Vulkan = 2,
    }

    public enum EColorSpace
    {
        Auto = 0,
        Gamma = 1,
        Linear = 2,
    }

    public struct Texture_t
    {
        public IntPtr handle;
        public ETextureType eType;
        public EColorSpace eColorSpace;
    }

    public static class OpenVR
    {
        public static readonly CVRSystem System = new CVRSystem();
        public static readonly CVRCompositor Compositor = new CVRCompositor();
    }

    public class CVRSystem
    {
        private readonly Dictionary<uint, ETrackedControllerRole> m_roles = new Dictionary<uint, ETrackedControllerRole>();

        internal CVRSystem()
        {
            PlatformLoop.OnReset(() =>
            {
                m_roles.Clear();
                StandInPulseCount = 0;
                StandInLastPulse = null;
            });
        }

        /// <summary>Record: the last TriggerHapticPulse (device index, axis, duration in microseconds) and how many came.</summary>
        public Tuple<uint, uint, ushort> StandInLastPulse { get; private set; }
        public int StandInPulseCount { get; private set; }

        /// <summary>Test/host knob: which hand the tracked device at this index is.</summary>
        public void SetStandInControllerRole(uint deviceIndex, ETrackedControllerRole role)
        {
            m_roles[deviceIndex] = role;
        }

        public ETrackedControllerRole GetControllerRoleForTrackedDeviceIndex(uint unDeviceIndex)
        {
            ETrackedControllerRole role;
            return m_roles.TryGetValue(unDeviceIndex, out role) ? role : ETrackedControllerRole.Invalid;
        }

        public void TriggerHapticPulse(uint unControllerDeviceIndex, uint unAxisId, char usDurationMicroSec)
        {
            StandInLastPulse = Tuple.Create(unControllerDeviceIndex, unAxisId, (ushort)usDurationMicroSec);
            StandInPulseCount++;
        }
    }

    public class CVRCompositor
    {
        internal CVRCompositor()
        {
        }

        public void SetSkyboxOverride(Texture_t[] pTextures)
        {
        }

        public void ClearSkyboxOverride()
        {
        }
    }
}
