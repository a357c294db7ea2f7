/*
 * Names the three behaviours an area of effect may take.
 */
namespace Assets.Scripts.Enums
{
    public enum AreaOfEffectBehaviour
    {
        OneShot,
        Mine,
        Timed
    }
}
