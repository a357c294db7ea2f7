/*
 * Names the dummy's vanity poses and its wand and selection animations.
 */
namespace Assets.Scripts.Enums
{
    public enum DummyAnimationType
    {
        VanityMirusPose,
        VanitySelectWand,
        VanitySelectStart,
        VanitySelectLoop
    }
}
