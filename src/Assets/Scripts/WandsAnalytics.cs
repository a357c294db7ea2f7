using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts
{
    /// <summary>
    /// The game's analytics sink: events and the user's data are written to the log; nothing is sent anywhere.
    /// </summary>
    public static class WandsAnalytics
    {
        public static void RaiseAnalyticsEvent(string eventName, Dictionary<string, object> data)
        {
            string fields = data == null ? string.Empty : string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value));
            Debug.Log("Analytics event " + eventName + " {" + fields + "}");
        }

        public static void SetUserData(string userId, int birthYear, Gender gender)
        {
            Debug.Log("Analytics user " + userId + " (birth year " + birthYear + ", " + gender + ")");
        }
    }
}
