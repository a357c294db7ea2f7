using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Vanity;

namespace Assets.Scripts
{
    /// <summary>
    /// The game's catalogues: spells, wands, masks, outfits, arenas, languages and the level tables.
    /// </summary>
    public static class Constants
    {
        private const int CommonCost = 100;
        private const int RareCost = 250;
        private const int EpicCost = 500;

        // Spells a platform offers; the teleport relic sits in the first slot of every wand.
        public static readonly List<Spell> BaseSpells = new List<Spell>
        {
            Spell.Spell_Teleport,
            Spell.Spell_ChaosLeap,
            Spell.Spell_MagicMissile,
            Spell.Spell_AcidCloud,
            Spell.Spell_ArmorOfTheSun,
            Spell.Spell_CurseOfTheUndead,
            Spell.Spell_Demi,
            Spell.Spell_DevilsTwins,
            Spell.Spell_Oxymora,
            Spell.Spell_PetrifyingPrison,
            Spell.Spell_SoilSpikes,
            Spell.Spell_StoneDemon
        };

        // Spells a new player owns: enough to fill one loadout of five.
        public static readonly List<Spell> DefaultSpells = new List<Spell>
        {
            Spell.Spell_Teleport,
            Spell.Spell_MagicMissile,
            Spell.Spell_AcidCloud,
            Spell.Spell_SoilSpikes,
            Spell.Spell_ArmorOfTheSun
        };

        // Index = level; spells a player may unlock on reaching it (sum = BaseSpells - DefaultSpells).
        public static readonly int[] SpellUnlocksPerLevel = { 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1 };

        // Index = level; extra loadouts unlocked on reaching it (three loadouts, the first is open).
        public static readonly int[] LoadoutUnlocksPerLevel = { 0, 0, 0, 1, 0, 0, 0, 1 };

        // Index = level; experience needed to reach the next level.
        public static readonly int[] ExperiencePerLevel = Enumerable.Range(0, 100).Select(level => 1000 + 50 * level).ToArray();

        // Lowest rating of each title, in ascending order.
        public static readonly Dictionary<RatingTitle, int> RatingTitles = new Dictionary<RatingTitle, int>
        {
            { RatingTitle.Unranked, 0 },
            { RatingTitle.Inquisitor, 2100 }
        };

        public static readonly List<Arena> BaseLevels = new List<Arena>
        {
            Arena.AspisPrison,
            Arena.TempleOfOphidian,
            Arena.TheCelestialHalls,
            Arena.OrtusStation,
            Arena.DeadMastersVale,
            Arena.TitanForest,
            Arena.EasternRealms
        };

        // Arenas to play in order instead of the platform's list (not in release builds); empty: none.
        public static readonly List<Arena> CustomLevelQueue = new List<Arena>();

        // In enum order: the language menu steps through them by value.
        public static readonly List<Language> BaseLanguages = new List<Language>
        {
            Language.English,
            Language.Chinese,
            Language.Japanese,
            Language.Korean
        };

        public static readonly List<Language> GoogleExclusiveLanguages = new List<Language>
        {
            Language.Hindi
        };

        public static readonly List<WandType> BaseWands = new List<WandType>
        {
            WandType.Classic
        };

        public static readonly Dictionary<WandType, VanityObject> WandObjects = new Dictionary<WandType, VanityObject>
        {
            { WandType.Classic, new VanityObject("Vanity/Wands/Classic", "wand_classic", 0, ItemRarity.Common) }
        };

        public static readonly Dictionary<CharacterType, List<OutfitType>> BaseOutfits = new Dictionary<CharacterType, List<OutfitType>>
        {
            { CharacterType.Weyman, new List<OutfitType> { OutfitType.Weyman_1 } },
            { CharacterType.Blau, new List<OutfitType> { OutfitType.Blau_1 } },
            { CharacterType.Fennec, new List<OutfitType> { OutfitType.Fennec_1 } },
            { CharacterType.Knot, new List<OutfitType> { OutfitType.Knot_1 } },
            { CharacterType.Takeo, new List<OutfitType> { OutfitType.Takeo_1 } }
        };

        // Earned, not bought: Inquisitor_1 at level 100, Inquisitor_2 at the Inquisitor rating.
        public static readonly Dictionary<CharacterType, List<OutfitType>> SpecialOutfits = new Dictionary<CharacterType, List<OutfitType>>
        {
            { CharacterType.Inquisitor, new List<OutfitType> { OutfitType.Inquisitor_1, OutfitType.Inquisitor_2 } }
        };

        public static readonly List<OutfitType> DefaultOutfits = new List<OutfitType>
        {
            OutfitType.Weyman_1,
            OutfitType.Blau_1
        };

        public static readonly Dictionary<OutfitType, VanityObject> OutfitObjects = new Dictionary<OutfitType, VanityObject>
        {
            { OutfitType.Weyman_1, Outfit(OutfitType.Weyman_1, 0, ItemRarity.Common) },
            { OutfitType.Blau_1, Outfit(OutfitType.Blau_1, 0, ItemRarity.Common) },
            { OutfitType.Inquisitor_1, Outfit(OutfitType.Inquisitor_1, 0, ItemRarity.Epic) },
            { OutfitType.Inquisitor_2, Outfit(OutfitType.Inquisitor_2, 0, ItemRarity.Epic) },
            { OutfitType.Fennec_1, Outfit(OutfitType.Fennec_1, RareCost, ItemRarity.Rare) },
            { OutfitType.Knot_1, Outfit(OutfitType.Knot_1, RareCost, ItemRarity.Rare) },
            { OutfitType.Takeo_1, Outfit(OutfitType.Takeo_1, EpicCost, ItemRarity.Epic) }
        };

        public static readonly Dictionary<MaskMeshType, List<MaskType>> BaseMasks = new Dictionary<MaskMeshType, List<MaskType>>
        {
            { MaskMeshType.Termite, MasksOf(MaskMeshType.Termite) },
            { MaskMeshType.Descendant, MasksOf(MaskMeshType.Descendant) },
            { MaskMeshType.Tranquil, MasksOf(MaskMeshType.Tranquil) },
            { MaskMeshType.Guard, MasksOf(MaskMeshType.Guard) },
            { MaskMeshType.Frenzied, MasksOf(MaskMeshType.Frenzied) },
            { MaskMeshType.Plague, MasksOf(MaskMeshType.Plague) },
            { MaskMeshType.Chameleon, MasksOf(MaskMeshType.Chameleon) }
        };

        // Not sold nor found in loot caches.
        public static readonly Dictionary<MaskMeshType, List<MaskType>> SpecialMasks = new Dictionary<MaskMeshType, List<MaskType>>
        {
            { MaskMeshType.Skull, MasksOf(MaskMeshType.Skull) }
        };

        public static readonly List<MaskType> DefaultMasks = new List<MaskType>
        {
            MaskType.Frenzied_1,
            MaskType.Tranquil_1
        };

        public static readonly Dictionary<MaskType, VanityObject> MaskObjects = CreateMaskObjects();

        public static readonly List<VirtualCurrencyObject> VirtualCurrencyObjects = new List<VirtualCurrencyObject>
        {
            new VirtualCurrencyObject(ItemRarity.Common, 50, "dust_small", "Vanity/Currency/Small"),
            new VirtualCurrencyObject(ItemRarity.Rare, 150, "dust_medium", "Vanity/Currency/Medium"),
            new VirtualCurrencyObject(ItemRarity.Epic, 400, "dust_large", "Vanity/Currency/Large")
        };

        private static VanityObject Outfit(OutfitType outfit, int cost, ItemRarity rarity)
        {
            return new VanityObject("Vanity/Outfits/" + outfit, "outfit_" + outfit.ToString().ToLower(), cost, rarity);
        }

        // The skins of a mask mesh are the MaskType members named <Mesh>_<n>.
        private static List<MaskType> MasksOf(MaskMeshType mesh)
        {
            string prefix = mesh + "_";
            return System.Enum.GetValues(typeof(MaskType)).Cast<MaskType>().Where(mask => mask.ToString().StartsWith(prefix)).ToList();
        }

        // Skins 1-2 are common, 3-4 rare, 5 and above epic; the skins owned from the start and the special ones cost nothing.
        private static Dictionary<MaskType, VanityObject> CreateMaskObjects()
        {
            var result = new Dictionary<MaskType, VanityObject>();
            foreach (MaskType mask in System.Enum.GetValues(typeof(MaskType)))
            {
                string name = mask.ToString();
                int number = int.Parse(name.Substring(name.LastIndexOf('_') + 1));
                ItemRarity rarity = number <= 2 ? ItemRarity.Common : (number <= 4 ? ItemRarity.Rare : ItemRarity.Epic);
                int cost = rarity == ItemRarity.Common ? CommonCost : (rarity == ItemRarity.Rare ? RareCost : EpicCost);
                if (DefaultMasks.Contains(mask) || SpecialMasks.Values.Any(masks => masks.Contains(mask)))
                {
                    cost = 0;
                }
                result.Add(mask, new VanityObject("Vanity/Masks/" + name, "mask_" + name.ToLower(), cost, rarity));
            }
            return result;
        }
    }
}
