/*
 * The vibration strengths, from light to hard.
 */
namespace Assets.Scripts.Enums
{
    public enum VibrationForce
    {
        Light,
        Medium,
        Hard
    }
}
