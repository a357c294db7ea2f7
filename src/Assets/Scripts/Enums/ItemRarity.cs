/*
 * Rarity tiers; the values index Colors.RarityColors, so their order must match that array.
 */
namespace Assets.Scripts.Enums
{
    public enum ItemRarity
    {
        Common = 0,
        Rare = 1,
        Epic = 2
    }
}
