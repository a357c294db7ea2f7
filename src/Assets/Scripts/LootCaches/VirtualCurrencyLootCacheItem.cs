/*
 * Currency reward whose value is simply its Amount: it is always flagged as a duplicate, and
 * opening it credits that amount to the player.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;

namespace Assets.Scripts.LootCaches
{
    public class VirtualCurrencyLootCacheItem : ILootCacheItem
    {
        public VirtualCurrencyLootCacheItem(int amount, string textureName, string name, ItemRarity rarity)
        {
            Amount = amount;
            TextureName = textureName;
            Name = name;
            Rarity = rarity;
            // Always true, regardless of the player's inventory, so currency always takes the
            // payout role rather than an unlock.
            IsDuplicate = true;
        }

        public int Amount { get; set; }

        public string TextureName { get; set; }

        public string Name { get; set; }

        public ItemRarity Rarity { get; set; }

        public bool IsDuplicate { get; private set; }

        public void Open(Player.Player player)
        {
            // Credits the stored amount directly, with no catalogue lookup.
            player.AddVirtualCurrency(Amount, false);
        }

        public int GetWorth()
        {
            // Returns the same figure that Open pays, so worth and payout always agree.
            return Amount;
        }

        public override string ToString()
        {
            return "VirtualCurrency[Amount: " + Amount + "]";
        }
    }
}
