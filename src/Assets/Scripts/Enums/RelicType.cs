/*
 * The relic kinds, numbered 0 to 4, with teleport last.
 */
namespace Assets.Scripts.Enums
{
    public enum RelicType
    {
        Life = 0,
        Death = 1,
        Chaos = 2,
        Order = 3,
        Teleport = 4
    }
}
