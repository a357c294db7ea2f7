/*
 * Bit flags for an input state; Axis (120) combines all four direction bits, so one mask test
 * catches movement in any direction.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum InputState
    {
        None = 0,
        Down = 1,
        Hold = 2,
        Up = 4,
        AxisRight = 8,
        AxisLeft = 16,
        AxisUp = 32,
        AxisDown = 64,
        Axis = AxisRight | AxisLeft | AxisUp | AxisDown
    }
}
