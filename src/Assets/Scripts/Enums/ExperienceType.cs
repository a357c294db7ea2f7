/*
 * Names the sources of experience, from match results and daily firsts to match feats.
 */
namespace Assets.Scripts.Enums
{
    public enum ExperienceType
    {
        Win,
        Lost,
        Draw,
        DayFirstMatch,
        DayFirstWin,
        WinFlawless,
        WinWithoutPickup,
        FirstBlood,
        HighestDamage,
        Stop
    }
}
