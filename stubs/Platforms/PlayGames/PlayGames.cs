// Stand-in for the Google Play Games plugin wrapper (PlayGames component): sign-in gives the machine's user;
// achievements of the signed-in user are kept in memory; no leaderboard service, so score lists come back empty.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns.Platforms;
using UnityEngine;

public class PlayGames : MonoBehaviour
{
    public class AchievementGPGS
    {
        public string name;

        /// <summary>0 = unlocked, 1 = revealed (not yet unlocked).</summary>
        public int state;
        public int currentSteps;
    }

    public class LeaderboardGPGS
    {
    }

    private static readonly Dictionary<string, AchievementGPGS> s_achievements = new Dictionary<string, AchievementGPGS>();
    private static bool s_signedIn;

    static PlayGames()
    {
        PlatformLoop.OnReset(() =>
        {
            s_achievements.Clear();
            s_signedIn = false;
        });
    }

    public void Init()
    {
    }

    /// <summary>Signs the machine's user in; the callback gets true on the next frame.</summary>
    public void SignIn(Action<bool> callback)
    {
        PlatformLoop.NextFrame(() =>
        {
            s_signedIn = true;
            if (callback != null)
            {
                callback(true);
            }
        });
    }

    public string GetPlayerName()
    {
        return s_signedIn ? StandInUser.Name : "";
    }

    public string GetPlayerID()
    {
        return s_signedIn ? "g" + StandInUser.Id : "";
    }

    public void LoadAchievements(Action<List<AchievementGPGS>> callback, bool forceReload)
    {
        List<AchievementGPGS> list = s_achievements.Values.Select(a => new AchievementGPGS { name = a.name, state = a.state, currentSteps = a.currentSteps }).ToList();
        PlatformLoop.NextFrame(() => callback(list));
    }

    public void UnlockAchievement(string achievementId)
    {
        if (!s_signedIn)
        {
            return;
        }

        Achievement(achievementId).state = 0;
    }

    public void IncrementAchievement(string achievementId, int numSteps)
    {
        if (!s_signedIn)
        {
            return;
        }

        Achievement(achievementId).currentSteps += numSteps;
    }

    public void LoadTopScores(Action<List<LeaderboardGPGS>> callback, string leaderboardId, int timeScope, int collection, int maxResults, bool forceReload)
    {
        PlatformLoop.NextFrame(() => callback(new List<LeaderboardGPGS>()));
    }

    public void LoadPlayerScores(Action<List<LeaderboardGPGS>> callback, string leaderboardId, int timeScope, int collection, int maxResults, bool forceReload)
    {
        PlatformLoop.NextFrame(() => callback(new List<LeaderboardGPGS>()));
    }

    private static AchievementGPGS Achievement(string achievementId)
    {
        AchievementGPGS achievement;
        if (!s_achievements.TryGetValue(achievementId, out achievement))
        {
            achievement = new AchievementGPGS { name = achievementId, state = 1 };
            s_achievements[achievementId] = achievement;
        }

        return achievement;
    }
}
