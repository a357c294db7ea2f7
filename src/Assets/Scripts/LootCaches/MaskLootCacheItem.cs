/*
 * Describes a mask skin reward whose duplicate status is fixed when the item is built. Opening it
 * either unlocks the skin or, for a duplicate, pays out a tenth of the skin's catalogue cost.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;

namespace Assets.Scripts.LootCaches
{
    public class MaskLootCacheItem : ILootCacheItem
    {
        public MaskLootCacheItem(MaskMeshType mesh, MaskType skin, string name, ItemRarity rarity)
        {
            Mesh = mesh;
            Skin = skin;
            Name = name;
            Rarity = rarity;
            // Ownership is checked once here, so a skin acquired after construction still counts
            // as new when Open runs.
            IsDuplicate = GameControl.Instance.Player.OwnsMask(Skin);
        }

        public MaskMeshType Mesh { get; private set; }

        public MaskType Skin { get; private set; }

        public string Name { get; set; }

        public ItemRarity Rarity { get; set; }

        public bool IsDuplicate { get; private set; }

        public void Open(Player.Player player)
        {
            if (IsDuplicate)
            {
                player.AddVirtualCurrency(GetWorth(), false);
            } else
            {
                player.UnlockMask(Skin, false);
            }
        }

        public int GetWorth()
        {
            // A tenth of the skin's catalogue cost rounded down, e.g. cost 250 gives 25 and cost 9
            // gives 0. Skin must be a key of the mask catalogue, or the indexer throws.
            return UnityEngine.Mathf.FloorToInt(GameControl.Instance.Platform.GetMaskObjects()[Skin].Cost * 0.1f);
        }

        public override string ToString()
        {
            return "Mask[Mesh: " + Name + "]";
        }
    }
}
