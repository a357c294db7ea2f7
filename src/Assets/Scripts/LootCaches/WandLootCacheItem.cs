/*
 * Wand reward keyed solely by its wand type, which serves as the ownership key, the unlock target
 * and the catalogue key for the duplicate payout.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;

namespace Assets.Scripts.LootCaches
{
    public class WandLootCacheItem : ILootCacheItem
    {
        public WandLootCacheItem(WandType mesh, string name, ItemRarity rarity)
        {
            Mesh = mesh;
            Name = name;
            Rarity = rarity;
            // Ownership is captured once at construction; later gaining this wand does not flip
            // the flag.
            IsDuplicate = GameControl.Instance.Player.OwnsWand(Mesh);
        }

        public WandType Mesh { get; set; }

        public string Name { get; set; }

        public ItemRarity Rarity { get; set; }

        public bool IsDuplicate { get; private set; }

        public void Open(Player.Player player)
        {
            // New wands are unlocked; duplicates credit GetWorth instead.
            if (IsDuplicate)
            {
                player.AddVirtualCurrency(GetWorth(), false);
            }
            else
            {
                player.UnlockWand(Mesh, false);
            }
        }

        public int GetWorth()
        {
            // Floor of a tenth of the catalogue cost, e.g. 99 gives 9. Mesh must be a key in the
            // wand catalogue, or the indexer throws.
            return UnityEngine.Mathf.FloorToInt(GameControl.Instance.Platform.GetWandObjects()[Mesh].Cost * 0.1f);
        }

        public override string ToString()
        {
            return "Wand[Mesh: " + Mesh + "]";
        }
    }
}
