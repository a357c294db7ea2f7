/*
 * Names the asset bundle groups, from default and vanity to spells and platform.
 */
namespace Assets.Scripts.Enums
{
    public enum AssetBundleType
    {
        Default,
        Vanity,
        CombinedVanity,
        Spells,
        Platform
    }
}
