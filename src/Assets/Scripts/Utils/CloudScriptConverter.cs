/*
 * Maps a statistics field to the name of the cloud script method that updates it. Only Rating has
 * a name; any other field yields an empty string.
 */
using System.Collections.Generic;

using Assets.Scripts.SaveLoad;

namespace Assets.Scripts.Utils
{
    public class CloudScriptConverter
    {
        private static readonly Dictionary<PlayFabStatisticsField, string> MethodNames = new Dictionary
            <PlayFabStatisticsField, string>
            {
                {PlayFabStatisticsField.Rating, "UpdateRating"}
            };

        public static string GetMethodName(PlayFabStatisticsField field)
        {
            return MethodNames.ContainsKey(field) ? MethodNames[field] : string.Empty;
        }
    }
}
