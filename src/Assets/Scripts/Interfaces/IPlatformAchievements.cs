/*
 * Platform achievements: loading them, unlocking one outright, or adding to one's progress by an
 * increment.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Interfaces
{
    public interface IPlatformAchievements
    {
        void LoadAchievements();

        void UnlockAchievement(WandsAchievement achievementType);

        void IncrementAchievement(WandsAchievement achievementType, int increment);
    }
}
