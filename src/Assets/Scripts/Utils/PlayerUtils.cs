/*
 * Converts between levels, XP, spell unlocks, loadouts and rating titles using tables in
 * Constants, and merges two player saves. The merge keeps the whole save with the higher level,
 * then replaces its loot caches, currency and unlocked items with values combined from both saves.
 * The returned object is therefore one of the inputs, modified.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class PlayerUtils
    {
        /// <summary>
        /// Sums the per-level unlock counts and returns the first level whose running total reaches
        /// numberOfSpells. With counts {2,3}, 4 spells gives level 2. A count of 0 or less gives 1,
        /// and so does a count beyond the table's total.
        /// </summary>
        public static int NumberOfSpellsToLevel(int numberOfSpells)
        {
            int amountOfSpells = 0;
            var spellUnlocksPerLevel = Constants.SpellUnlocksPerLevel;
            for (var level = 0; level < spellUnlocksPerLevel.Length; level++)
            {
                amountOfSpells += spellUnlocksPerLevel[level];
                if (amountOfSpells >= numberOfSpells)
                {
                    return level + 1;
                }
            }
            return 1;
        }

        /// <summary>
        /// Adds the unlocks of levels 1 through level to the default spell count. A level of 1 or
        /// less still adds the first entry, and a level past the table adds every entry. With 3
        /// defaults and counts {2,3}, level 2 gives 8.
        /// </summary>
        public static int LevelToNumberOfSpellUnlocks(this int level)
        {
            var spells = Constants.DefaultSpells.Count;
            var spellUnlocksPerLevel = Constants.SpellUnlocksPerLevel;
            for (var i = 0; i < spellUnlocksPerLevel.Length; i++)
            {
                spells += spellUnlocksPerLevel[i];
                if (i >= level - 1)
                {
                    break;
                }
            }

            return spells;
        }

        public static int LevelToXp(this int level)
        {
            // The multiplier comes from the unclamped level, so each full hundred levels
            // multiplies the table value. Levels past the table reuse its last entry.
            var multiplier = level / 100 + 1;
            level = Mathf.Clamp(level, 0, Constants.ExperiencePerLevel.Length - 1);
            return Constants.ExperiencePerLevel[level] * multiplier;
        }

        public static int LevelToSpellUnlocks(int level)
        {
            // The level indexes the table directly, and a level past its end unlocks nothing.
            return level >= Constants.SpellUnlocksPerLevel.Length
                ? 0 : Constants.SpellUnlocksPerLevel[level];
        }

        public static int LevelToLoadouts(int level)
        {
            return level >= Constants.LoadoutUnlocksPerLevel.Length
                ? 0 : Constants.LoadoutUnlocksPerLevel[level];
        }

        public static RewardType LevelToReward(int level)
        {
            // A level that grants both spells and loadouts reports Spell.
            return LevelToSpellUnlocks(level) > 0 ? RewardType.Spell :
                (LevelToLoadouts(level) > 0 ? RewardType.Loadout : RewardType.None);
        }

        public static RatingTitle RatingToTitle(this int rating)
        {
            var title = RatingTitle.Unranked;
            // Keeps the last title whose threshold the rating reaches, so the result depends on
            // the enumeration order of RatingTitles. A rating below every threshold stays
            // Unranked.
            foreach (var pair in Constants.RatingTitles)
            {
                if (rating >= pair.Value)
                {
                    title = pair.Key;
                }
            }

            return title;
        }

        public static int TitleToRating(RatingTitle title)
        {
            return Constants.RatingTitles[title];
        }

        public static PlayerSaveData MergeSaveData(PlayerSaveData ovrData, PlayerSaveData gvrData)
        {
            // Two null saves throw. If only one save is null, the other is returned unchanged and
            // nothing is merged.
            if (ovrData == null && gvrData == null)
            {
                throw new System.NullReferenceException(
                    "Both data object can or should not be null. Sort it out.");
            }

            // if one of both is null return the other
            if (ovrData == null) { return gvrData; }
            if (gvrData == null) { return ovrData; }

            // return the one with the highest level & current exp
            var mergedSaveData = GetSaveDataWithHighestLevel(ovrData, gvrData);

            // combine unlocked data
            mergedSaveData.LootCaches = CombineLootCaches(ovrData.LootCaches, gvrData.LootCaches);
            // Currency from both saves is summed and clamped to 0..16000 (400 * 40).
            mergedSaveData.VirtualCurrency = CombineVirtualCurrencies(ovrData.VirtualCurrency, gvrData.VirtualCurrency);
            mergedSaveData.UnlockedData = CombineUnlockedData(ovrData.UnlockedData, gvrData.UnlockedData);

            return mergedSaveData;
        }

        private static List<LootCacheType> CombineLootCaches(IEnumerable<LootCacheType> ovrLootCaches, IEnumerable<LootCacheType> gvrLootCaches)
        {
            var combinedList = new List<LootCacheType>();
            // Loot caches from both saves are concatenated, with duplicates kept. AddRange throws
            // if either list is null.
            combinedList.AddRange(ovrLootCaches);
            combinedList.AddRange(gvrLootCaches);

            return combinedList;
        }

        private static int CombineVirtualCurrencies(int ovrVirtualCurrency, int gvrVirtualCurrency)
        {
            return Mathf.Clamp(ovrVirtualCurrency + gvrVirtualCurrency, 0, 400 * 40);
        }

        private static PlayerUnlockedData CombineUnlockedData(
            PlayerUnlockedData ovrUnlockedData, PlayerUnlockedData gvrUnlockedData)
        {
            // Each category keeps one copy of every item found in either save. CombineUnique
            // builds its list from a HashSet, so item order is not guaranteed.
            var unlockedMasks = ovrUnlockedData.UnlockedMasks.CombineUnique(gvrUnlockedData.UnlockedMasks);
            var unlockedOutfits = ovrUnlockedData.UnlockedOutfits.CombineUnique(gvrUnlockedData.UnlockedOutfits);
            var unlockedWands = ovrUnlockedData.UnlockedWands.CombineUnique(gvrUnlockedData.UnlockedWands);
            var unlockedSpells = ovrUnlockedData.UnlockedSpells.CombineUnique(gvrUnlockedData.UnlockedSpells);

            var combinedUnlockedData = new PlayerUnlockedData()
            {
                UnlockedMasks = unlockedMasks,
                UnlockedOutfits = unlockedOutfits,
                UnlockedWands = unlockedWands,
                UnlockedSpells = unlockedSpells
            };

            return combinedUnlockedData;
        }

        /// <summary>
        /// This compares two playerSaveDats and returns the latest save (highest level -> highest current exp)
        /// </summary>
        private static PlayerSaveData GetSaveDataWithHighestLevel(PlayerSaveData ovrData, PlayerSaveData gvrData)
        {
            // this user has leveled up last
            if (ovrData.LevelData.Level > gvrData.LevelData.Level)
            {
                return ovrData;
            }

            // this user has leveled up last
            if (ovrData.LevelData.Level < gvrData.LevelData.Level)
            {
                return gvrData;
            }

            // they have the same level, save with the most exp on a level
            return ovrData.LevelData.CurrentExperience >= gvrData.LevelData.CurrentExperience ?
                   ovrData : gvrData;
        }

        /// <summary>
        /// How deep the copy goes is decided by the PlayerSaveData copy constructor.
        /// </summary>
        public static PlayerSaveData CopySaveData(PlayerSaveData copyData)
        {
            // copy the data to make sure the reference is lost
            return new PlayerSaveData(copyData);
        }
    }
}
