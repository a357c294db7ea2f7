/*
 * The kinds of loot cache; Default is the only one.
 */
namespace Assets.Scripts.Enums
{
    public enum LootCacheType
    {
        Default = 0
    }
}
