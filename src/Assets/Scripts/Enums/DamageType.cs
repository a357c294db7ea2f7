/*
 * Says whether damage lands once, continuously, or once and then continuously.
 */
namespace Assets.Scripts.Enums
{
    public enum DamageType
    {
        Once,
        Continuous,
        OnceContinuous
    }
}
