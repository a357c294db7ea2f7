/*
 * The reticle kinds; Default, with value 0, is the only one.
 */
namespace Assets.Scripts.Enums
{
    public enum ReticleType
    {
        Default = 0
    }
}
