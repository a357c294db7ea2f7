/*
 * Bit flags for match kinds; Hidden (28) joins the invite-only, exhibition and exploration flags.
 */
using System;

namespace Assets.Scripts.Enums
{
    [Flags]
    public enum MatchType
    {
        Competitive = 1,
        Public = 2,
        InviteOnly = 4,
        Exhibition = 8,
        Exploration = 16,
        Hidden = InviteOnly | Exhibition | Exploration
    }
}
