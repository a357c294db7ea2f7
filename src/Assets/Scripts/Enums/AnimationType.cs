/*
 * Names the character animations: walking, small hits from four directions, the kinds of cast, and
 * death.
 */
namespace Assets.Scripts.Enums
{
    public enum AnimationType
    {
        WalkForward,
        WalkRight,
        HitSmallForward,
        HitSmallBack,
        HitSmallRight,
        HitSmallLeft,
        CastSmall,
        CastMedium,
        CastLarge,
        CastArea,
        CastCharge,
        CastShield,
        Dead
    }
}
