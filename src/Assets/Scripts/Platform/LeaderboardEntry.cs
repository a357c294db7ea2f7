/*
 * One leaderboard row: a name with its rank and score.
 */
namespace Assets.Scripts.Platform
{
    public struct LeaderboardEntry
    {
        public string Name;
        public int Rank;
        public int Score;
    }
}
