/*
 * Bit flags for the aiming source; LHand and RHand alias the hand bits, and Hand holds both.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum AimInput
    {
        Head = 1,
        Remote = 2,
        LeftHand = 4,
        LHand = LeftHand,
        RightHand = 8,
        RHand = RightHand,
        Hand = LHand | RHand
    }
}
