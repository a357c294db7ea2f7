/*
 * The wand grips; Wand aliases Barrel, so both have the value 1.
 */
namespace Assets.Scripts.Enums
{
    public enum WandGrip
    {
        Tripod = 0,
        Barrel = 1,
        Wand = Barrel
    }
}
