/*
 * Selects a rating leaderboard: either the global one or the user one.
 */
namespace Assets.Scripts.Enums
{
    public enum LeaderboardType
    {
        RatingGlobal = 0,
        RatingUser = 1
    }
}
