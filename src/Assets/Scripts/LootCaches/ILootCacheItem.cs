/*
 * A loot cache item with a rarity, a duplicate flag and a worth, which is opened onto a Player.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.LootCaches
{
    public interface ILootCacheItem
    {
        string Name { get; }

        ItemRarity Rarity { get; }

        bool IsDuplicate { get; }

        int GetWorth();

        void Open(Player.Player player);
    }
}
