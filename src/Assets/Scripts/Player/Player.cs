using System;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.LootCaches;
using Assets.Scripts.Network;
using Assets.Scripts.Objects.Platform;
using Assets.Scripts.SaveLoad;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Wraps PlayerSaveData plus cosmetic choices kept in local prefs and mirrored to network
    /// player properties. Methods taking shouldSaveData persist only when it is true; otherwise the
    /// caller must save.
    /// </summary>
    public class Player
    {
        private readonly ISaveManager m_saveManager;

        public Player(ISaveManager saveManager, PlayerLogInObject logInObject)
        {
            m_saveManager = saveManager;
            // Data starts as an empty PlayerSaveData until replaced through the public setter.
            Data = new PlayerSaveData();
            LogInObject = logInObject;
        }

        /// <summary>
        /// Data object that wraps all data necessary to use for gameplay.
        /// </summary>
        public PlayerSaveData Data { get; set; }

        /// <summary>
        /// Data object that wraps all data to interact with platform login.
        /// </summary>
        public PlayerLogInObject LogInObject { get; private set; }

        /// <summary>
        /// Game character type.
        /// </summary>
        public CharacterType Character
        {
            get
            {
                // The stored index is checked against the platform's outfits. An unknown or stale
                // value falls back to Weyman.
                var characterIndex = (CharacterType) WandsSave.GetIntPref("CI", 0);
                return GameControl.Instance.Platform.GetAllOutfits().ContainsKey(characterIndex)
                    ? characterIndex
                    : CharacterType.Weyman;
            }
            set
            {
                // Writes both the local pref and the network property so other players see the
                // change. The getter reads only the pref.
                WandsSave.SetPlayerPref("CI", (int) value);
                PlayerProperty.SetPlayerProperty("C0", (int) value);
            }
        }

        /// <summary>
        /// Game character outfit.
        /// </summary>
        public OutfitType Outfit
        {
            // Unlike Character, not checked against the platform list.
            get { return (OutfitType) WandsSave.GetIntPref("OI", 0); }
            set
            {
                WandsSave.SetPlayerPref("OI", (int) value);
                PlayerProperty.SetPlayerProperty("C1", (int) value);
            }
        }

        /// <summary>
        /// Game player mask.
        /// </summary>
        public MaskMeshType MaskMesh
        {
            get
            {
                // The default of 4 still goes through the same platform check, with Frenzied as
                // the fallback.
                var meshIndex = (MaskMeshType) WandsSave.GetIntPref("MEI", 4);
                return GameControl.Instance.Platform.GetAllMasks().ContainsKey(meshIndex)
                    ? meshIndex
                    : MaskMeshType.Frenzied;
            }
            set
            {
                WandsSave.SetPlayerPref("MEI", (int) value);
                PlayerProperty.SetPlayerProperty("C2", (int) value);
            }
        }

        /// <summary>
        /// Game mask type.
        /// </summary>
        public MaskType Mask
        {
            // Returned unchecked, with a default of 21.
            get { return (MaskType) WandsSave.GetIntPref("MI", 21); }
            set
            {
                WandsSave.SetPlayerPref("MI", (int) value);
                PlayerProperty.SetPlayerProperty("C3", (int) value);
            }
        }

        /// <summary>
        /// Game player's wand.
        /// </summary>
        public WandType Wand
        {
            get
            {
                // Checked against base wands only. A stored wand outside that list falls back to
                // Classic.
                var wandIndex = (WandType) WandsSave.GetIntPref("WI", 0);
                return GameControl.Instance.Platform.GetBaseWands().Contains(wandIndex)
                    ? wandIndex
                    : WandType.Classic;
            }
            set
            {
                WandsSave.SetPlayerPref("WI", (int) value);
                PlayerProperty.SetPlayerProperty("C4", (int) value);
            }
        }

        /// <summary>
        /// Game player's ELO rating.
        /// </summary>
        public int Rating
        {
            // Read from the network player property, not from local prefs like the cosmetic
            // values.
            get { return (int) PlayerProperty.GetPlayerProperty("EL"); }
            set { PlayerProperty.SetPlayerProperty("EL", value); }
        }

        /// <summary>
        /// Game player's all-time high ELO rating.
        /// </summary>
        public int HighestRating { get; set; }

        /// <summary>
        /// Dynamically set by max find and returned to the player on line to determine local games rating gains/losses.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Helper function to determine if credentials are good with platform.
        /// </summary>
        public bool IsLoggedInToPlatform
        {
            get { return LogInObject.IsOnline; }
        }

        /// <summary>
        /// Helper function to determine if player has reached comp tier.
        /// </summary>
        public bool HasUnlockedRating
        {
            // Level 10 is the same threshold HandleLevelUpRewards uses to seed the rating.
            get { return Data.LevelData.Level >= 10; }
        }

        /// <summary>
        /// Helper function to handle player leveling up including any rewards.
        /// </summary>
        private void LevelUp()
        {
            // The level goes up before rewards, so HandleLevelUpRewards and UpdateRating see the
            // new level. CurrentExperience resets to 0, and any overflow is re-added by
            // AddExperience.
            Data.LevelData.Level++;
            Data.LevelData.CurrentExperience = 0;
            PlayerProperty.SetPlayerProperty("PL", Data.LevelData.Level);

            HandleLevelUpRewards();
        }

        /// <summary>
        /// Helper function specifically to handle level up rewards.
        /// </summary>
        private void HandleLevelUpRewards()
        {
            // Every level grants one default loot cache, not saved here.
            AddLootCacheType(LootCacheType.Default);

            // comp tier reached
            if (Data.LevelData.Level.Equals(10))
            {
                // Runs after the increment, so HasUnlockedRating is already true and the 1500 is
                // kept rather than zeroed. This saves the rating statistic.
                UpdateRating(1500, true);
                
                //update the player list now that they can be ranked
                GameControl.Instance.LoadLeaderboards();
            }

            // inquisitor outfit unlocked
            if (Data.LevelData.Level >= 100)
            {
                // Checked on every level from 100 up; UnlockOutfit ignores repeats.
                UnlockOutfit(OutfitType.Inquisitor_1);
            }
        }

        /// <summary>
        /// Helper function to determine if player has any loot caches.
        /// </summary>
        /// <returns>True if player has at least one loot cache, false otherwise.</returns>
        public bool HasLootCaches()
        {
            return !Data.LootCaches.IsEmpty();
        }

        /// <summary>
        /// Helper function to check is player has unlocked all spells. 
        /// </summary>
        /// <returns>True if player has recovered all spells, false otherwise.</returns>
        public bool HaveUnlockedAllSpells()
        {
            // Compares counts only. A null list counts as not all.
            return Data.UnlockedData.UnlockedSpells != null &&
                   !(Data.UnlockedData.UnlockedSpells.Count < GameControl.Instance.Platform.GetBaseSpells().Count);
        }

        /// <summary>
        /// Helper function to check if player has unlocked all wands.
        /// </summary>
        public bool HaveUnlockedAllWands()
        {
            return Data.UnlockedData.UnlockedWands != null &&
                !(Data.UnlockedData.UnlockedWands.Count < GameControl.Instance.Platform.GetBaseWands().Count);
        }

        /// <summary>
        /// Helper function to get player's loadout spells.
        /// </summary>
        /// <returns>Array of spells in the loadout at the given index.</returns>
        public Spell[] GetLoadoutSpells(int wandIndex)
        {
            // Null only when Loadouts is null. An index outside the array throws.
            return Data.Loadouts != null ? Data.Loadouts[wandIndex].Spells : null;
        }

        /// <summary>
        /// Counts loadouts with Locked false. Loadout 0 is counted only if something else unlocked
        /// it, since UnlockLoadoutsByLevel starts at 1.
        /// </summary>
        public int GetUnlockedLoadouts()
        {
            return Data.Loadouts.Where(p => !p.Locked).ToArray().Length;
        }

        /// <summary>
        /// Helper function to return the number of unspent spell slots.
        /// </summary>
        public int GetSpellTokens()
        {
            // If the level allows 6 unlocks and 4 spells are owned, this gives 2 tokens. Owning
            // more than the allowance gives 0, and the result never exceeds the number of base
            // spells.
            return UnityEngine.Mathf.Clamp(Data.LevelData.Level.LevelToNumberOfSpellUnlocks() - Data.UnlockedData.UnlockedSpells.Count, 0,
                GameControl.Instance.Platform.GetBaseSpells().Count);
        }

        /// <summary>
        /// Helper function to handle player leveling up if experience required is reached.
        /// </summary>
        /// <param name="experience">Amount of experience to add.</param>
        /// <param name="shouldSaveData">True if we should save immediately, false otherwise.</param>
        public void AddExperience(int experience, bool shouldSaveData = false)
        {
            // LevelToXp is compared with the total experience held at this level, not with what is
            // left.
            var remainingXpNeededForNextLevel = Data.LevelData.Level.LevelToXp();
            var currentExperience = Data.LevelData.CurrentExperience + experience;
            // With 100 needed, 80 held and 50 added, this gives 30: the player levels up and 30 is
            // re-added against the next level's requirement. Reaching exactly 100 levels up with
            // nothing carried.
            var changeInCurrentExperience = currentExperience - remainingXpNeededForNextLevel;

            if (changeInCurrentExperience < 0)
            {
                Data.LevelData.CurrentExperience += experience;
            }
            else
            {
                LevelUp();
                if (changeInCurrentExperience > 0)
                {
                    // A large gain can level several times through this recursion. The recursive
                    // call never saves, so at most one save happens, at the end of the outermost
                    // call.
                    AddExperience(changeInCurrentExperience);   
                }
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to increment/decrement virtual currency.
        /// </summary>
        /// <param name="changeAmount">Change amount to increment/decrement.</param>
        /// <param name="shouldSaveData">True if we should save immediately, false otherwise.</param>
        public void AddVirtualCurrency(int changeAmount, bool shouldSaveData = false)
        {
            // 15900 + 500 gives 16000, and 100 - 300 gives 0. A cost above the balance leaves it
            // at 0, and no purchase checks funds first.
            Data.VirtualCurrency = UnityEngine.Mathf.Clamp(Data.VirtualCurrency + changeAmount, 0, 16000);

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to buy single spell.
        /// </summary>
        public void BuySpell(Spell spell, bool shouldSaveData = false)
        {
            // Repeats return early and skip the save even when it was requested.
            if (OwnsSpell(spell))
            {
                return;
            }
            
            Data.UnlockedData.UnlockedSpells.Add(spell);

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }    
        }

        /// <summary>
        ///  Helper function to unlock a single spell.
        /// </summary>
        public void UnlockSpell(Spell spell, bool shouldSaveData = false)
        {
            if (OwnsSpell(spell))
            {
                return;
            }

            Data.UnlockedData.UnlockedSpells.Add(spell);

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to buy multiple spells.
        /// </summary>
        public void BuySpells(System.Collections.Generic.List<Spell> spells, bool shouldSaveData = false)
        {
            // Per-item calls pass no save flag, so the list is saved at most once. Duplicates in
            // the list are added once, and an empty list still saves if asked.
            foreach (var spellType in spells)
            {
                BuySpell(spellType);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function that can unlock one or more spells.
        /// </summary>
        public void UnlockSpells(System.Collections.Generic.List<Spell> spells, bool shouldSaveData = false)
        {
            foreach (var spellType in spells)
            {
                UnlockSpell(spellType);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to check if player owns a spell.
        /// </summary>
        public bool OwnsSpell(Spell spell)
        {
            return Data.UnlockedData.UnlockedSpells.Contains(spell);
        }
        
        /// <summary>
        /// Helper function to buy single mask.
        /// </summary>
        public void BuyMask(MaskType mask, bool shouldSaveData = false)
        {
            if (OwnsMask(mask))
            {
                return;
            }

            Data.UnlockedData.UnlockedMasks.Add(mask);
            // The cost comes from the platform mask table and goes through the clamp in
            // AddVirtualCurrency.
            AddVirtualCurrency(-GameControl.Instance.Platform.GetMaskObjects()[mask].Cost);
            
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to unlock a single mask.
        /// </summary>
        public void UnlockMask(MaskType mask, bool shouldSaveData = false)
        {
            if (OwnsMask(mask))
            {
                return;
            }

            Data.UnlockedData.UnlockedMasks.Add(mask);

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }
        
        /// <summary>
        /// Helper function to buy multiple masks.
        /// </summary>
        public void BuyMasks(System.Collections.Generic.List<MaskType> masks, bool shouldSaveData = false)
        {
            // Saved at most once for the whole list, as with BuySpells.
            foreach (var maskType in masks)
            {
                BuyMask(maskType);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }
        
        /// <summary>
        /// Helper function that can unlock one or more masks.
        /// </summary>
        public void UnlockMasks(System.Collections.Generic.List<MaskType> masks, bool shouldSaveData = false)
        {
            foreach (var maskType in masks)
            {
                UnlockMask(maskType);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to check if player owns a mask.
        /// </summary>
        public bool OwnsMask(MaskType mask)
        {
            return Data.UnlockedData.UnlockedMasks.Contains(mask);
        }

        /// <summary>
        /// Helper function to buy a single outfit.
        /// </summary>
        public void BuyOutfit(OutfitType outfit, bool shouldSaveData = false)
        {
            if (OwnsOutfit(outfit))
            {
                return;
            }

            Data.UnlockedData.UnlockedOutfits.Add(outfit);
            // The cost comes from the platform outfit table and is clamped like the other
            // purchases.
            AddVirtualCurrency(-GameControl.Instance.Platform.GetOutfitObjects()[outfit].Cost);
            
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to unlock a single outfit.
        /// </summary>
        public void UnlockOutfit(OutfitType outfit, bool shouldSaveData = false)
        {
            if (OwnsOutfit(outfit))
            {
                return;
            }

            Data.UnlockedData.UnlockedOutfits.Add(outfit);

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }
        
        /// <summary>
        /// Helper function to buy multiple outfits.
        /// </summary>
        public void BuyOutfits(System.Collections.Generic.List<OutfitType> outfits, bool shouldSaveData = false)
        {
            foreach (var outfitType in outfits)
            {
                BuyOutfit(outfitType);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }
        
        /// <summary>
        /// Helper function that can unlock one or more outfits.
        /// </summary>
        public void UnlockOutfits(System.Collections.Generic.List<OutfitType> outfits, bool shouldSaveData = false)
        {
            foreach (var outfitType in outfits)
            {
                UnlockOutfit(outfitType);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to check if player owns an outfit.
        /// </summary>
        public bool OwnsOutfit(OutfitType outfit)
        {
            return Data.UnlockedData.UnlockedOutfits.Contains(outfit);
        }
        
        /// <summary>
        /// Helper function to buy a wand.
        /// </summary>
        public void BuyWand(WandType wand, bool shouldSaveData = false)
        {
            if (OwnsWand(wand))
            {
                return;
            }

            Data.UnlockedData.UnlockedWands.Add(wand);
            // The cost comes from the platform wand table and is clamped like the other purchases.
            AddVirtualCurrency(-GameControl.Instance.Platform.GetWandObjects()[wand].Cost);

            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }    
        }

        /// <summary>
        /// Helper function to unlock a wand.
        /// </summary>
        public void UnlockWand(WandType wand, bool shouldSaveData = false)
        {
            if (OwnsWand(wand))
            {
                return;
            }
            
            Data.UnlockedData.UnlockedWands.Add(wand);

            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to check if player owns a wand.
        /// </summary>
        public bool OwnsWand(WandType wand)
        {
            return Data.UnlockedData.UnlockedWands.Contains(wand);
        }

        /// <summary>
        /// Helper function to unlock wand loadouts based on level.
        /// </summary>
        public void UnlockLoadoutsByLevel(int level)
        {
            // The level is 1-based; after the decrement it is the index of the last entry to sum.
            level--;
            var numLoadoutsToSubtract = 0;
            var loadoutUnlocks = Constants.LoadoutUnlocksPerLevel;
            // Sums LoadoutUnlocksPerLevel up to and including that index. With {0,1,0,1}, level 4
            // sums to 2. A level past the array sums every entry.
            for (var levelIndex = 0; levelIndex < loadoutUnlocks.Length; levelIndex++)
            {
                numLoadoutsToSubtract += loadoutUnlocks[levelIndex];
                if (levelIndex == level)
                {
                    break;
                }
            }

            // Unlocks loadouts 1 through sum and never touches loadout 0, so Loadouts needs at
            // least sum + 1 entries. Nothing is relocked or saved here.
            for (var i = 1; i < numLoadoutsToSubtract + 1; ++i)
            {
                Data.Loadouts[i].Locked = false;
            }
        }

        /// <summary>
        /// Helper function to update player loadouts.
        /// </summary>
        public void UpdateLoadout(Spell[] spells, int loadoutIndex, bool shouldSaveData = false)
        {
            // Stores the array as given, with no length check.
            Data.Loadouts[loadoutIndex].Spells = spells;

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to update player's rating.
        /// </summary>
        public void UpdateRating(int rating, bool shouldSaveData = false)
        {
            // 0 is treated as unset and becomes the 1500 starting rating.
            rating = rating == 0 ? 1500 : rating;

            // reset to 0 if they decide to reset their account so that this resets the player rank
            if (!HasUnlockedRating)
            {
                // This also overrides the 1500 default.
                rating = 0;
            }

            Rating = rating;
            // HighestRating only grows, so a reset to 0 keeps the previous peak.
            HighestRating = UnityEngine.Mathf.Max(HighestRating, rating);

            // unlock Inquisitor 2 if player reaches the inquisitor rating tier
            if (HighestRating >= PlayerUtils.TitleToRating(RatingTitle.Inquisitor))
            {
                // UnlockOutfit ignores repeats, so this can run on every update.
                UnlockOutfit(OutfitType.Inquisitor_2);
            }

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                // Saves only the rating statistic, with the adjusted value. Data, including
                // HighestRating and any outfit just unlocked, is not saved here.
                m_saveManager.SaveStatistics(PlayFabStatisticsField.Rating, rating);
            }
        }

        public void UpdateUserDisplayName(string userName)
        {
            m_saveManager.SaveUserName(userName);
        }

        /// <summary>
        /// Helper function to return and remove the first available loot cache.
        /// </summary>
        /// <returns>Loot cache to open.</returns>
        public LootCacheType? GetFirstAvailableLootCache()
        {
            // Returns null rather than throwing when there are no caches.
            if (Data.LootCaches.IsEmpty())
            {
                return null;
            }

            // Caches are appended at the end and taken from index 0, so the oldest comes first.
            // The removal is not saved here.
            var lootCacheType = Data.LootCaches[0];
            Data.LootCaches.RemoveAt(0);
            return lootCacheType;
        }

        /// <summary>
        /// Helper function to unpack a loot cache.
        /// </summary>
        public void UnpackLootCache(LootCache lootCache)
        {
            // Each item applies its reward to this player. The save after the loop always runs.
            foreach (var item in lootCache.Items)
            {
                item.Open(this);
            }
            m_saveManager.SaveData(Data);
        }

        /// <summary>
        /// Helper function to add a new loot cache.
        /// </summary>
        public void AddLootCacheType(LootCacheType lootCacheType, bool shouldSaveData = false)
        {
            Data.LootCaches.Add(lootCacheType);

            //region here rather than making it a different method that always needed to be called conditionally
            if (shouldSaveData)
            {
                m_saveManager.SaveData(Data);
            }
        }

        /// <summary>
        /// Helper function to update the last match date.
        /// </summary>
        /// <returns>True if last match date was updated, false otherwise.</returns>
        public bool TryUpdateLastMatchDate()
        {
            // Needs a full 24 hours since the stored local time, not a new calendar day. 20:00
            // followed by 19:00 the next day is 23 hours and returns false. Nothing is saved here.
            if ((DateTime.Now - Data.MatchData.LastMatchDate).TotalDays >= 1)
            {
                Data.MatchData.LastMatchDate = DateTime.Now;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper function to update the last match won date.
        /// </summary>
        /// <returns>True if last match won date was updated, false otherwise.</returns>
        public bool TryUpdateLastWinDate()
        {
            // Same 24-hour rule as TryUpdateLastMatchDate.
            if ((DateTime.Now - Data.MatchData.LastWinDate).TotalDays >= 1)
            {
                Data.MatchData.LastWinDate = DateTime.Now;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper function to increment the number of matches players.
        /// </summary>
        public void IncrementMatchesPlayed()
        {
            // These counters are not saved here.
            Data.MatchData.MatchesPlayed++;
        }

        /// <summary>
        /// Helper function to increment the number of matches won.
        /// </summary>
        public void IncrementMatchesWon()
        {
            Data.MatchData.MatchesWon++;
        }
        
        /// <summary>
        /// Build a string for this player.
        /// </summary>
        public override string ToString()
        {
            // Throws if Data, any of its nested objects or lists, or Loadouts is null.
            return "[PlayerData] Level: " + Data.LevelData.Level + 
                   " | CurrentExperience: " + Data.LevelData.CurrentExperience +
                   " | VirtualCurrency: " + Data.VirtualCurrency +
                   " | UnlockedSpells: " + Data.UnlockedData.UnlockedSpells.Count +
                   " | UnlockedMasks: " + Data.UnlockedData.UnlockedMasks.Count +
                   " | UnlockedOutfits: " + Data.UnlockedData.UnlockedOutfits.Count +
                   " | UnlockedWands: " + Data.UnlockedData.UnlockedWands.Count +
                   " | Loadouts: " + Data.Loadouts.Length +
                   " | LootCaches: " + Data.LootCaches.Count +
                   " | LastMatchPlayedDate: " + Data.MatchData.LastMatchDate +
                   " | LastMatchWonDate: " + Data.MatchData.LastWinDate +
                   " | MatchedPlayed: " + Data.MatchData.MatchesPlayed +
                   " | MatchesWon: " + Data.MatchData.MatchesWon;
        }
    }
}
