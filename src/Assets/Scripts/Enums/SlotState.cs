/*
 * Bit flags for a slot; Undraggable (10) means locked or disabled.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum SlotState
    {
        Enabled = 1,
        Locked = 2,
        Occupied = 4,
        Disabled = 8,
        Undraggable = Locked | Disabled
    }
}
