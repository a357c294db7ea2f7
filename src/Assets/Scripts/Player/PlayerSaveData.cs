/*
 * Groups everything saved for a player: level, currency, unlocked items, three loadouts, loot
 * caches and match statistics. The parameterless constructor builds a fresh profile at level 1.
 * The copy constructor assigns the source's nested objects, lists and array by reference, so
 * changes made through either instance show in both.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Player
{
    public class PlayerSaveData
    {
        public PlayerSaveData()
        {
            LevelData = new PlayerLevelData
            {
                Level = 1
            };

            // Starting unlocks are new lists copied from the default sets in Constants, so adding
            // to them leaves those defaults untouched; wands start with only Classic.
            UnlockedData = new PlayerUnlockedData()
            {
                UnlockedSpells = new List<Spell>(Constants.DefaultSpells),
                UnlockedMasks = new List<MaskType>(Constants.DefaultMasks),
                UnlockedOutfits = new List<OutfitType>(Constants.DefaultOutfits),
                UnlockedWands = new List<WandType> { WandType.Classic}
            };

            Loadouts = new Loadout[3];
            for (int i = 0; i < Loadouts.Length; i++)
            {
                Loadouts[i] = new Loadout();
            }

            // Only the first of the three loadouts is unlocked here; the other two keep the Locked
            // value that Loadout's constructor gives them.
            Loadouts[0].Locked = false;

            LootCaches = new List<LootCacheType>();
            MatchData = new PlayerMatchData();
        }

        public PlayerSaveData(PlayerSaveData copy)
        {

            LevelData = copy.LevelData;
            VirtualCurrency = copy.VirtualCurrency;
            UnlockedData = copy.UnlockedData;
            Loadouts = copy.Loadouts;
            LootCaches = copy.LootCaches;

            MatchData = copy.MatchData;
        }

        public PlayerLevelData LevelData { get; set; }
        public int VirtualCurrency { get; set; }
        public PlayerUnlockedData UnlockedData { get; set; }
        public Loadout[] Loadouts { get; set; }

        // Loot data
        public List<LootCacheType> LootCaches { get; set; }

        // To keep track of wins and losses so far
        public PlayerMatchData MatchData { get; set; }
    }
}
