/*
 * Bit masks that group PlatformType values, for example PC is 114 and Android is 13. The groups
 * overlap: GearVr (1) sits in Android, Oculus and Invite, so test membership with a bitwise and.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum PlatformTarget
    {
        PC = (int)(PlatformType.Rift | PlatformType.Steam | PlatformType.Viveport | PlatformType.Spectator),
        Android = (int)(PlatformType.GearVr | PlatformType.Daydream | PlatformType.Pico),
        Oculus = (int)(PlatformType.GearVr | PlatformType.Rift),
        Invite = (int)(PlatformType.GearVr | PlatformType.Rift | PlatformType.Steam)
    }
}
