/*
 * How a vibration runs: none, continuous, timed or timed increasing.
 */
namespace Assets.Scripts.Enums
{
    public enum VibrationType
    {
        None,
        Continuous,
        Timed,
        TimedIncreasing
    }
}
