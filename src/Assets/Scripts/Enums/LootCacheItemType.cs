/*
 * The kinds of item a loot cache can hold, including virtual currency.
 */
namespace Assets.Scripts.Enums
{
    public enum LootCacheItemType
    {
        Mask = 0,
        Outfit = 1,
        Wand = 2,
        VirtualCurrency = 3
    }
}
