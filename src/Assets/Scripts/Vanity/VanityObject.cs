/*
 * Holds a read-only cosmetic item: its name, price, rarity and a base material name from which the
 * rim and highlight material names are built by suffix.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Vanity
{
    public class VanityObject
    {
        public string Name { get; private set; }
        public string DefaultMaterialName { get; private set; }
        /// <summary>
        /// For a default name "wood" this gives "wood_rim", and HighlightMaterialName gives
        /// "wood_highlight".
        /// </summary>
        public string RimMaterialName { get { return DefaultMaterialName + "_rim"; } }
        public string HighlightMaterialName { get { return DefaultMaterialName + "_highlight"; } }
        public int Cost { get; private set; }
        public ItemRarity Rarity { get; private set; }

        public VanityObject(string name, string defaultMaterialName, int cost, ItemRarity rarity)
        {
            Name = name;
            DefaultMaterialName = defaultMaterialName;
            Cost = cost;
            Rarity = rarity;
        }
    }
}
