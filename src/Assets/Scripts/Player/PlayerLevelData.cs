/*
 * Holds a player's level and current experience points, and ToString joins both into one readable
 * line.
 */
namespace Assets.Scripts.Player
{
    public class PlayerLevelData
    {
        public int Level { get; set; }
        public int CurrentExperience { get; set; }
        
        public override string ToString()
        {
            return "Level: " + Level + " | CurrentExperience: " + CurrentExperience;
        }
    }
}
