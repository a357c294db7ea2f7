/*
 * The wand kinds; None is 0, and Classic is the only one in Constants.BaseWands.
 */
namespace Assets.Scripts.Enums
{
    public enum WandType
    {
        None = 0,
        Classic = 1
    }
}
