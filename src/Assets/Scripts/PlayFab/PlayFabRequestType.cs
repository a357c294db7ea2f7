/*
 * Names the PlayFab request kinds, from custom login and user data reads to leaderboard queries
 * and updates of data, display name and statistics.
 */
namespace Assets.Scripts.PlayFab
{
    public enum PlayFabRequestType
    {
        CustomLogIn,
        GetUserData,
        GetPlayerStatistics,
        GetLeaderboard,
        GetLeaderboardAroundPlayer,
        GetFriendLeaderboardAroundPlayer,
        UpdateUserData,
        UpdateUserDisplayName,
        UpdateMigrationFlag,
        UpdatePlayerStatistics,
        GetPlayerProfile
    }
}
