/*
 * The display states a relic can take, including invisible.
 */
namespace Assets.Scripts.Enums
{
    public enum RelicStates
    {
        Active = 0,
        InActive = 1,
        Highlighted = 2,
        Invisible = 3
    }
}
