/*
 * Loads PlayFab rating leaderboards through an ICloudManager into a dictionary keyed by
 * LeaderboardType. Load creates a fresh dictionary and requests a global board and a board around
 * the player. Each asynchronous callback converts the raw entries into ranked LeaderboardEntry
 * values and fires OnLeaderboardLoaded with that board's type. While parsing, the entry whose
 * display name matches the logged-in user's name updates the player's Rank and Rating.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.PlayFab;
using Assets.Scripts.SaveLoad;
using Assets.Scripts.UI.Workshop;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace Assets.Scripts.Platform
{
    public class WandsLeaderboards : MonoBehaviour
    {
        public delegate void LeaderboardLoaded(LeaderboardType leaderboardIndex);
        /// <summary>
        /// Raised once for each leaderboard type as its request completes, so listeners can read
        /// Entries for that key.
        /// </summary>
        public static event LeaderboardLoaded OnLeaderboardLoaded;

        private LeaderboardEntry m_playerLeaderboardEntry;
        private Dictionary<LeaderboardType, List<LeaderboardEntry>> m_entries;

        public Dictionary<LeaderboardType, List<LeaderboardEntry>> Entries { get { return m_entries; } }
        /// <summary>
        /// Set to true only when a load finishes while OnLeaderboardLoaded has a subscriber.
        /// Nothing in this class resets it.
        /// </summary>
        public bool HasUpdated { get; private set; }

        private void OnDisable()
        {
            // Cancels any Invoke calls pending on this behaviour when it is disabled.
            CancelInvoke();
        }

        public void Load(ICloudManager cloudManager)
        {
            // Each Load replaces the dictionary, so Entries stays empty for a type until that
            // type's callback arrives.
            m_entries = new Dictionary<LeaderboardType, List<LeaderboardEntry>>();

            LoadRatingGlobal(cloudManager);
            LoadRatingUser(cloudManager);
        }

        private void LoadGlobalLeaderboard(ICloudManager cloudManager, PlayFabStatisticsField field, LeaderboardType leaderboardType)
        {
            cloudManager.GetLeaderboard<GetLeaderboardResult>(field, (result) =>
            {
                // Plain indexer assignment, so a repeated load of the same type overwrites its
                // list instead of throwing.
                m_entries[leaderboardType] = ParseLeaderboardEntries(result.Leaderboard);

                if (OnLeaderboardLoaded != null)
                {
                    OnLeaderboardLoaded(leaderboardType);
                    HasUpdated = true;
                }
            });
        }

        private void LoadUserLeaderboard(ICloudManager cloudManager, PlayFabStatisticsField field, LeaderboardType leaderboardType)
        {
            cloudManager.GetLeaderboardAroundPlayer<GetLeaderboardAroundPlayerResult>(field, (result) =>
            {
                m_entries[leaderboardType] = ParseLeaderboardEntries(result.Leaderboard);

                if (OnLeaderboardLoaded != null)
                {
                    OnLeaderboardLoaded(leaderboardType);
                    HasUpdated = true;
                }
            });
        }

        private void LoadRatingGlobal(ICloudManager cloudManager)
        {
            LoadGlobalLeaderboard(cloudManager, PlayFabStatisticsField.Rating, LeaderboardType.RatingGlobal);
        }

        private void LoadRatingUser(ICloudManager cloudManager)
        {
            LoadUserLeaderboard(cloudManager, PlayFabStatisticsField.Rating, LeaderboardType.RatingUser);
        }

        //////////////////
        // Parse Global //
        //////////////////

        private static List<LeaderboardEntry> ParseLeaderboardEntries(List<PlayerLeaderboardEntry> resultLeaderboard)
        {
            List<LeaderboardEntry> leaderboardEntries = new List<LeaderboardEntry>();

            // Tied scores share a rank, and the next different score takes its own position plus
            // 1. For example, scores 100, 100, 90 at positions 0, 1, 2 give ranks 1, 1, 3.
            int rank = 1;
            int previousScore = 0;

            foreach (PlayerLeaderboardEntry entry in resultLeaderboard)
            {
                if (previousScore != entry.StatValue)
                {
                    rank = entry.Position + 1;
                }

                LeaderboardEntry leaderboardEntry = new LeaderboardEntry
                {
                    Rank = rank,
                    Name = RemovedUserNamePrefix(entry.DisplayName),
                    Score = entry.StatValue
                };

                leaderboardEntries.Add(leaderboardEntry);

                previousScore = entry.StatValue;

                // Compares the raw display name, with its prefix still on, against the logged-in
                // user name.
                if (entry.DisplayName == GameControl.Instance.Player.LogInObject.UserName)
                {
                    GameControl.Instance.Player.Rank = leaderboardEntry.Rank;
                    GameControl.Instance.Player.Rating = leaderboardEntry.Score;
                }
            }

            return leaderboardEntries;
        }

        ///////////
        // Utils //
        ///////////

        private static string RemovedUserNamePrefix(string userName)
        {
            // Checks the prefixes in order and strips the first one found at index 0. For example,
            // "V_alice" becomes "alice". Names with none of the prefixes come back unchanged.
            // userName must be non-null.
            string prefix = "OVR_";

            int index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            prefix = "OC_";

            index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            prefix = "G_";

            index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            prefix = "V_";

            index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            prefix = "S_";

            index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            prefix = "S_";

            index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            prefix = "P_";

            index = userName.IndexOf(prefix, StringComparison.Ordinal);
            if (index == 0)
            {
                return userName.Substring(prefix.Length);
            }

            return userName;
        }
    }
}
