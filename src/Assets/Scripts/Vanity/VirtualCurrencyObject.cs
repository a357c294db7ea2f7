/*
 * Mutable record for a virtual-currency reward that pairs a rarity and amount with a display name
 * and texture name; the constructor only copies its arguments.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Vanity
{
    public class VirtualCurrencyObject
    {
        public ItemRarity Rarity { get; set; }
        public int Amount { get; set; }
        public string TextureName { get; set; }
        public string Name { get; set; }

        public VirtualCurrencyObject(ItemRarity rarity, int amount, string textureName, string name)
        {
            Rarity = rarity;
            Amount = amount;
            TextureName = textureName;
            Name = name;
        }
    }
}
