/*
 * Which controller vibrates: the primary, the secondary or both.
 */
namespace Assets.Scripts.Enums
{
    public enum VibrateController
    {
        Primary,
        Secondary,
        Both
    }
}
