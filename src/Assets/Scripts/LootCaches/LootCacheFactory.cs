/*
 * Builds loot caches that hold one randomly chosen reward, and lists every possible reward for
 * display. Create calls GenerateRandomItem, which rolls an item category and a rarity separately
 * and then hands the rarity to the matching generator. The vanity generators draw from the
 * platform's mask, outfit and wand catalogues, while currency draws from
 * Constants.VirtualCurrencyObjects. When a vanity catalogue has nothing priced at the rolled
 * rarity, the generator falls back to GenerateRandomVanityItem, which rerolls only the category.
 * Static counters tally rolls and generated items across every call for the lifetime of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Utils;
using Assets.Scripts.Vanity;
using I2.Loc;

namespace Assets.Scripts.LootCaches
{
    public class LootCacheFactory
    {
        /// <summary>
        /// Number of caches built by Create; like the other counters it is static, so it
        /// accumulates across all callers and is never reset here.
        /// </summary>
        private static int sm_total;

        /// <summary>
        /// Rarity roll tallies, one for each outcome of RollRarity.
        /// </summary>
        private static int sm_common;

        private static int sm_rare;

        private static int sm_epic;

        /// <summary>
        /// Per-category counts of generated rewards; after a fallback, only the category finally
        /// produced is counted.
        /// </summary>
        private static int sm_masks;

        private static int sm_outfits;

        private static int sm_wands;

        private static int sm_currency;

        /// <summary>
        /// Running sum of currency amounts from GenerateRandomVirtualCurrencyItem;
        /// GenerateAllVirtualCurrencies does not add to it.
        /// </summary>
        private static int sm_currencyAmount;

        /// <summary>
        /// Each cache holds exactly one item, and sm_total is bumped once the item has been
        /// generated.
        /// </summary>
        public static LootCache Create(LootCacheType type = LootCacheType.Default)
        {
            LootCache result = new LootCache
            {
                Items = new List<ILootCacheItem>
                {
                   GenerateRandomItem()
                }
            };

            sm_total++;

            return result;
        }

        /// <summary>
        /// Category and rarity are rolled independently, so the rarity is fixed before it is known
        /// whether that catalogue has any item of that rarity; the generators deal with that
        /// themselves. A category without a case throws NotImplementedException.
        /// </summary>
        private static ILootCacheItem GenerateRandomItem()
        {
            LootCacheItemType itemType = RollItemType();
            ItemRarity rarity = RollRarity();
            switch (itemType)
            {
                case LootCacheItemType.Mask:
                    return GenerateRandomMaskItem(rarity);
                case LootCacheItemType.Outfit:
                    return GenerateRandomOutfitItem(rarity);
                case LootCacheItemType.Wand:
                    return GenerateRandomWandItem(rarity);
                case LootCacheItemType.VirtualCurrency:
                    return GenerateRandomVirtualCurrencyItem(rarity);
            }

            throw new NotImplementedException("LootCacheItemType not implemented: " + itemType);
        }

        /// <summary>
        /// Fallback used when a category has no priced item at the wanted rarity. It rerolls only
        /// the vanity category and keeps the rarity, so a Rare roll stays Rare. Any rolled value
        /// other than Outfit or Wand becomes a mask.
        /// </summary>
        private static ILootCacheItem GenerateRandomVanityItem(ItemRarity rarity)
        {
            LootCacheItemType itemType = RollVanityItemType();
            switch (itemType)
            {
                case LootCacheItemType.Outfit:
                    return GenerateRandomOutfitItem(rarity);
                case LootCacheItemType.Wand:
                    return GenerateRandomWandItem(rarity);
                default:
                    return GenerateRandomMaskItem(rarity);
            }
        }

        private static LootCacheItemType RollItemType()
        {
            // Range with int arguments excludes the upper bound, so number is 0 or 1: half the
            // rolls give currency and the other half a vanity category.
            int number = UnityEngine.Random.Range(0, 2);
            if (number == 0)
            {
                return LootCacheItemType.VirtualCurrency;
            }
            return RollVanityItemType();
        }

        private static LootCacheItemType RollVanityItemType()
        {
            // Int Range excludes its maximum, so with N enum values this casts an integer from 0
            // to N-2 to the enum; no integer at or above N-1 is produced.
            return (LootCacheItemType) UnityEngine.Random.Range(0, Enum.GetValues(typeof(LootCacheItemType)).Length - 1);
        }

        private static ItemRarity RollRarity()
        {
            // Float Range includes both ends, and the thresholds split [0, 1] into about 75.88%
            // Common, 22.11% Rare and 2.01% Epic. For example, 0.8 exceeds 0.7588 but not 0.9799,
            // so it yields Rare. Since the number never exceeds 1, the last branch catches every
            // remaining roll.
            float number = UnityEngine.Random.Range(0f, 1f);
            ItemRarity rarity = ItemRarity.Common;
            if (number <= 0.7588f)
            {
                rarity = ItemRarity.Common;
                sm_common++;
            }
            else if (number <= 0.9799f)
            {
                rarity = ItemRarity.Rare;
                sm_rare++;
            }

            else if (number <= 1f)
            {

                rarity = ItemRarity.Epic;
                sm_epic++;
            }
            return rarity;
        }

        private static ILootCacheItem GenerateRandomMaskItem(ItemRarity rarity = ItemRarity.Common)
        {
            // Only items with the rolled rarity and a positive cost qualify, so free masks never
            // come from a cache.
            var filteredMasks = GameControl.Instance.Platform.GetMaskObjects().Where((p) => p.Value.Rarity == rarity).Where((p) => p.Value.Cost > 0);
            if (filteredMasks.IsEmpty())
            {
                // With no candidates, this switches to another vanity category at the same rarity
                // rather than failing.
                return GenerateRandomVanityItem(rarity);
            }
            KeyValuePair<MaskType, VanityObject> maskObject = filteredMasks.GetRandomElement();
            
            // Finds the base mask mesh whose skin list contains the chosen skin; if no list
            // contains it, FirstOrDefault gives the enum's default value.
            MaskMeshType maskMeshType = GameControl.Instance.Platform.GetBaseMasks().Where((p) => p.Value.Contains(maskObject.Key)).Select((p) => p.Key).FirstOrDefault();

            ++sm_masks;
            // The display name is two localized lines: the mesh name looked up under
            // "Vanity/Masks/", followed by the skin's own name.
            string name = string.Format("{0}\n{1}", ScriptLocalization.Get("Vanity/Masks/" + maskMeshType.ToString()), ScriptLocalization.Get(maskObject.Value.Name));
            ILootCacheItem result = new MaskLootCacheItem(maskMeshType, maskObject.Key, name, maskObject.Value.Rarity);
            return result;
        }

        private static ILootCacheItem GenerateRandomOutfitItem(ItemRarity rarity = ItemRarity.Common)
        {
            // Same filter as for masks: matching rarity and a positive cost.
            IEnumerable<KeyValuePair<OutfitType, VanityObject>> filteredOutfits = GameControl.Instance.Platform.GetOutfitObjects().Where((p) => p.Value.Rarity == rarity).Where((p) => p.Value.Cost > 0);
            if (filteredOutfits.IsEmpty())
            {
                return GenerateRandomVanityItem(rarity);
            }
            KeyValuePair<OutfitType, VanityObject> outfitObject = filteredOutfits.GetRandomElement();
            // Looks up the character whose outfit list contains this outfit, defaulting to the
            // enum's default value when none does.
            CharacterType characterType = GameControl.Instance.Platform.GetBaseOutfits().Where((p) => p.Value.Contains(outfitObject.Key)).Select((p) => p.Key).FirstOrDefault();

            ++sm_outfits;
            // Two-line name: the localized character under "Vanity/Character/", then the outfit's
            // name.
            string name = string.Format("{0}\n{1}", ScriptLocalization.Get("Vanity/Character/" + characterType.ToString()), ScriptLocalization.Get(outfitObject.Value.Name));
            ILootCacheItem result = new OutfitLootCacheItem(characterType, outfitObject.Key, name, outfitObject.Value.Rarity);
            return result;
        }

        private static ILootCacheItem GenerateRandomWandItem(ItemRarity rarity = ItemRarity.Common)
        {
            var filteredWands = GameControl.Instance.Platform.GetWandObjects().Where((p) => p.Value.Rarity == rarity).Where((p) => p.Value.Cost > 0);
            if (filteredWands.IsEmpty())
            {
                return GenerateRandomVanityItem(rarity);
            }
            KeyValuePair<WandType, VanityObject> wandObject = filteredWands.GetRandomElement();
            
            ++sm_wands;
            // Wands have no separate base mesh, so the wand type and a single localized name are
            // enough.
            ILootCacheItem result = new WandLootCacheItem(wandObject.Key, ScriptLocalization.Get(wandObject.Value.Name), wandObject.Value.Rarity);
            return result;
        }

        /// <summary>
        /// Unlike the vanity generators, this has no fallback: a rarity with no currency entry
        /// throws ArgumentException, which also propagates out of Create.
        /// </summary>
        public static ILootCacheItem GenerateRandomVirtualCurrencyItem(ItemRarity rarity = ItemRarity.Common)
        {
            var filteredSparkyCurrencies = Constants.VirtualCurrencyObjects.Where((p) => p.Rarity == rarity);
            if (filteredSparkyCurrencies.IsEmpty())
            {
                throw new ArgumentException("No virtual currency item matched the rarity: " + rarity);
            }
            VirtualCurrencyObject virtualCurrencyObject = filteredSparkyCurrencies.GetRandomElement();

            ++sm_currency;
            sm_currencyAmount += virtualCurrencyObject.Amount;
            
            ILootCacheItem result = new VirtualCurrencyLootCacheItem(virtualCurrencyObject.Amount, virtualCurrencyObject.TextureName, ScriptLocalization.Get(virtualCurrencyObject.Name), virtualCurrencyObject.Rarity);
            return result;
        }

        /// <summary>
        /// Lists every mask in the catalogue, free ones and all rarities included, with the literal
        /// name "NAME". Each constructor checks ownership, so IsDuplicate reflects the player's
        /// current inventory. The base mask table is searched again for every entry.
        /// </summary>
        public static List<ILootCacheItem> GenerateAllMasks()
        {
            List<ILootCacheItem> result = new List<ILootCacheItem>();
            Dictionary<MaskType, VanityObject> maskObjects = GameControl.Instance.Platform.GetMaskObjects();
            foreach (var maskObject in maskObjects)
            {
                MaskMeshType maskMeshType = GameControl.Instance.Platform.GetBaseMasks().Where((p) => p.Value.Contains(maskObject.Key)).Select((p) => p.Key).FirstOrDefault();
                result.Add(new MaskLootCacheItem(maskMeshType, maskObject.Key, "NAME", maskObject.Value.Rarity));
            }
            return result;
        }

        /// <summary>
        /// Does the same as GenerateAllMasks for outfits, pairing each outfit with the character
        /// that lists it.
        /// </summary>
        public static List<ILootCacheItem> GenerateAllOutfits()
        {
            List<ILootCacheItem> result = new List<ILootCacheItem>();
            Dictionary<OutfitType, VanityObject> outfitObjects = GameControl.Instance.Platform.GetOutfitObjects();
            foreach (var outfitObject in outfitObjects)
            {
                CharacterType characterType = GameControl.Instance.Platform.GetBaseOutfits().Where((p) => p.Value.Contains(outfitObject.Key)).Select((p) => p.Key).FirstOrDefault();
                result.Add(new OutfitLootCacheItem(characterType, outfitObject.Key, "NAME", outfitObject.Value.Rarity));
            }
            return result;
        }

        /// <summary>
        /// Every wand in the catalogue, with no filtering.
        /// </summary>
        public static List<ILootCacheItem> GenerateAllWands()
        {
            List<ILootCacheItem> result = new List<ILootCacheItem>();
            Dictionary<WandType, VanityObject> wandObjects = GameControl.Instance.Platform.GetWandObjects();
            foreach (var wandObject in wandObjects)
            {
                result.Add(new WandLootCacheItem(wandObject.Key, "NAME", wandObject.Value.Rarity));
            }
            return result;
        }

        /// <summary>
        /// One entry per currency definition, each with amount 0, so Open adds 0 and GetWorth
        /// returns 0 for these. Only the texture and rarity carry over from the definition.
        /// </summary>
        public static List<ILootCacheItem> GenerateAllVirtualCurrencies()
        {
            List<ILootCacheItem> result = new List<ILootCacheItem>();
            List<VirtualCurrencyObject> virtualCurrencyObjects = Constants.VirtualCurrencyObjects;
            foreach (var virtualCurrencyObject in virtualCurrencyObjects)
            {
                result.Add(new VirtualCurrencyLootCacheItem(0, virtualCurrencyObject.TextureName, "NAME", virtualCurrencyObject.Rarity));
            }
            return result;
        }
    }
}
