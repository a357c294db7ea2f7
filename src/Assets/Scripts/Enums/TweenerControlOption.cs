/*
 * What a tweener does on Awake: reset or play.
 */
namespace Assets.Scripts.Enums
{
    public enum TweenerControlOption
    {
        ResetOnAwake,
        PlayOnAwake
    }
}
