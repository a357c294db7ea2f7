/*
 * The directions to turn: left, right or back.
 */
namespace Assets.Scripts.Enums
{
    public enum RotationDirection
    {
        Left,
        Right,
        Back
    }
}
