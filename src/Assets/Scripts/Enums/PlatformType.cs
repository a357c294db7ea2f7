/*
 * One power-of-two bit per platform, so PlatformTarget can combine them.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum PlatformType
    {
        GearVr = 1,
        Rift = 2,
        Daydream = 4,
        Pico = 8,
        Steam = 16,
        Viveport = 32,
        Spectator = 64
    }
}
