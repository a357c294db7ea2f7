/*
 * The achievements that IPlatformAchievements unlocks or increments, numbered 0 to 5.
 */
namespace Assets.Scripts.Enums
{
    public enum WandsAchievement
    {
        Craftsman = 0,
        Duelist = 1,
        Wands = 2,
        Winner = 3,
        Addict = 4,
        TrainingForDummies = 5
    }
}
