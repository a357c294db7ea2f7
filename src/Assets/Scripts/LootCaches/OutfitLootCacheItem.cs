/*
 * Outfit reward whose ownership is captured at construction. Open unlocks the outfit when it is
 * new, or converts a duplicate into currency worth a tenth of its cost.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;

namespace Assets.Scripts.LootCaches
{
    public class OutfitLootCacheItem : ILootCacheItem
    {
        public OutfitLootCacheItem(CharacterType mesh, OutfitType skin, string name, ItemRarity rarity)
        {
            Mesh = mesh;
            Skin = skin;
            Name = name;
            Rarity = rarity;
            // The flag does not change after construction, even once Open has unlocked the outfit.
            IsDuplicate = GameControl.Instance.Player.OwnsOutfit(Skin);
        }

        public CharacterType Mesh { get; private set; }

        public OutfitType Skin { get; private set; }

        public string Name { get; set; }

        public ItemRarity Rarity { get; set; }

        public bool IsDuplicate { get; private set; }

        public void Open(Player.Player player)
        {
            if (IsDuplicate)
            {
                player.AddVirtualCurrency(GetWorth(), false);
            }
            else
            {
                player.UnlockOutfit(Skin, false);
            }
        }

        public int GetWorth()
        {
            // Floor of cost × 0.1, e.g. 125 becomes 12. The outfit must exist as a key in the
            // catalogue dictionary.
            return UnityEngine.Mathf.FloorToInt(GameControl.Instance.Platform.GetOutfitObjects()[Skin].Cost * 0.1f);
        }

        public override string ToString()
        {
            return "Outfit[" + Name + "]";
        }
    }
}
