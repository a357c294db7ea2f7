/*
 * Holds the lists of spells, masks, outfits and wands a player has unlocked; each list is null
 * until assigned.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Player
{
    public class PlayerUnlockedData
    {
        public List<Spell> UnlockedSpells { get; set; }
        public List<MaskType> UnlockedMasks { get; set; }
        public List<OutfitType> UnlockedOutfits { get; set; }
        public List<WandType> UnlockedWands { get; set; }
    }
}
