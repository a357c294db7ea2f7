/*
 * Bit flags for how play ended; MatchEnd (7) combines the draw, won and lost bits, so one mask
 * test covers any of them.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum EndState
    {
        Draw = 1,
        Won = 2,
        Lost = 4,
        ConnectionLostClient = 8,
        ConnectionLostServer = 16,
        Close = 32,
        MatchEnd = Draw | Won | Lost
    }
}
