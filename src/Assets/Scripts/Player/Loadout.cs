using Assets.Scripts.Enums;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Wrapper class that contains details for PlayerSaveData.
    /// </summary>
    public class Loadout
    {
        /// <summary>
        /// Constructor for object initialization.
        /// </summary>
        public Loadout()
        {
            // New loadouts start locked with five slots, each holding Spell's default value until
            // assigned.
            Locked = true;
            Spells = new Spell[5];
        }

        /// <summary>
        /// Determines if player can use the loadout.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Array of player's unlocked spells.
        /// </summary>
        public Spell[] Spells { get; set; }

        /// <summary>
        /// Provides a string representation of the spell array.
        /// </summary>
        /// <returns>String with spell enums delimited by comma.</returns>
        public override string ToString()
        {
            // Five spells give "A,B,C,D,E", and TrimEnd drops only the trailing comma. An empty
            // array gives an empty string, and a null Spells throws.
            var spellEnumString = string.Empty;
            foreach (var spell in Spells)
            {
                spellEnumString += spell;
                spellEnumString += ',';
            }

            return spellEnumString.TrimEnd(',');
        }
    }
}
