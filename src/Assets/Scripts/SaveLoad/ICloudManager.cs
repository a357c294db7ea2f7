/*
 * Declares the cloud account operations: logging in, updating the display name, the migration
 * flag, user data and ratings, and reading user data, statistics and leaderboards, each reporting
 * through an optional callback.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.SaveLoad
{
    public interface ICloudManager
    {
        /// <summary>
        /// T is the result type the caller expects, and both callbacks may be left out.
        /// </summary>
        void LogIn<T>(string userId, bool isUserVerified, Action<T> success = null, Action failure = null);

        void UpdateUserDisplayName(string name, Action completed = null);

        void UpdateMigrationFlag(bool value, Action completed = null);

        void UpdateUserData(Dictionary<string, string> data, Action completed = null);

        void GetUserData<T>(List<string> keys, Action<T> completed = null);

        void GetPlayerStatistics<T>(PlayFabStatisticsField field, Action<T> completed = null);

        void GetLeaderboard<T>(PlayFabStatisticsField field, Action<T> completed = null);

        void GetLeaderboardAroundPlayer<T>(PlayFabStatisticsField field, Action<T> completed = null);

        void UpdatePlayerRating(Dictionary<string, string> fields, Action completed = null);
    }
}
