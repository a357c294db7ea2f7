// Stand-in for the PlayFab Unity SDK: the title's CloudScript functions the game calls, run against the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    /// <summary>
    /// Runs the title's CloudScript handlers inside the game process, where the service would run
    /// them on its servers. FunctionParameter is serialized to JSON and parsed back, with dates
    /// kept as strings; the handler is then looked up by FunctionName and given the logged-in
    /// account and those arguments, and its return value becomes FunctionResult. An unknown name,
    /// bad arguments or an ApiException come back in the result's Error rather than failing the
    /// call; only an empty FunctionName fails it, with InvalidParams. Handlers write through
    /// PlayFabStandIn, so Call saves their changes like those of any other call.
    /// </summary>
    internal static class PlayFabCloudScript
    {
        private class ScriptException : Exception
        {
            public ScriptException(string message)
                : base(message)
            {
            }
        }

        private static readonly Dictionary<string, Func<PlayFabAccount, JToken, object>> Functions =
            new Dictionary<string, Func<PlayFabAccount, JToken, object>>
            {
                { "UpdateUserData", UpdateUserData },
                { "UpdateRating", UpdateRating },
                { "GetSeasonInfo", GetSeasonInfo },
                { "GetPlayerProfile", GetPlayerProfile }
            };

        private static readonly JsonSerializerSettings WireSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        internal static ExecuteCloudScriptResult Execute(ExecuteCloudScriptRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.FunctionName))
                throw PlayFabStandIn.Fail(PlayFabErrorCode.InvalidParams, "FunctionName is required");

            var result = new ExecuteCloudScriptResult();
            Func<PlayFabAccount, JToken, object> function;
            if (!Functions.TryGetValue(request.FunctionName, out function))
            {
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + request.FunctionName + " was found to execute" };
                return result;
            }

            try
            {
                // The argument travels as JSON, as it would over the wire.
                var args = request.FunctionParameter == null
                    ? null
                    : JsonConvert.DeserializeObject<JToken>(JsonConvert.SerializeObject(request.FunctionParameter), WireSettings);
                result.FunctionResult = function(PlayFabStandIn.LoggedIn, args);
            }
            catch (Exception e) when (e is ScriptException || e is JsonException || e is PlayFabStandIn.ApiException)
            {
                result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = "at handlers." + request.FunctionName };
            }
            return result;
        }

        private static JObject ObjectArgs(JToken args)
        {
            var obj = args as JObject;
            if (obj == null)
                throw new ScriptException("args must be an object of key/value pairs");
            return obj;
        }

        private static string AsString(JToken value)
        {
            if (value.Type == JTokenType.Null)
                return null;
            if (value is JValue)
                return Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
            return value.ToString(Formatting.None);
        }

        // args: { key: value, ... } -> each written as the player's (private) user data; a null value removes the key.
        private static object UpdateUserData(PlayFabAccount player, JToken args)
        {
            foreach (var property in ObjectArgs(args).Properties())
                PlayFabStandIn.WriteUserData(player, property.Name, AsString(property.Value), UserDataPermission.Private);
            return null;
        }

        // args: { statisticName: value, ... } (e.g. Rating, HighestRating) -> each statistic set; a "Highest..." one keeps the larger value.
        private static object UpdateRating(PlayFabAccount player, JToken args)
        {
            var values = new Dictionary<string, int>();
            foreach (var property in ObjectArgs(args).Properties())
            {
                int value;
                if (!int.TryParse(AsString(property.Value), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    throw new ScriptException(property.Name + " is not a whole number: " + property.Value);
                values[property.Name] = value;
            }

            foreach (var pair in values)
            {
                var old = player.GetStatistic(pair.Key);
                var keepMax = pair.Key.StartsWith("Highest", StringComparison.Ordinal);
                PlayFabStandIn.WriteStat(player, pair.Key, keepMax && old.HasValue ? Math.Max(old.Value, pair.Value) : pair.Value);
            }
            return null;
        }

        // From title data: { SeasonEnded, SeasonEndDate, NextSeasonStartDate, CurrentSeason }; the season has ended once its end date is past.
        private static object GetSeasonInfo(PlayFabAccount player, JToken args)
        {
            var season = TitleValue("CurrentSeason");
            var endText = TitleValue("SeasonEndDate");
            var nextText = TitleValue("NextSeasonStartDate");
            long number;
            DateTime end;
            if (!long.TryParse(season, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw new ScriptException("CurrentSeason is not a number: " + season);
            if (!DateTime.TryParse(endText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out end))
                throw new ScriptException("SeasonEndDate is not a date: " + endText);

            string endedText;
            var ended = PlayFabStandIn.TitleData.TryGetValue("SeasonEnded", out endedText)
                ? string.Equals(endedText, "true", StringComparison.OrdinalIgnoreCase)
                : DateTime.UtcNow >= end;

            return new JsonObject
            {
                { "SeasonEnded", ended },
                { "SeasonEndDate", endText },
                { "NextSeasonStartDate", nextText },
                { "CurrentSeason", number }
            };
        }

        private static string TitleValue(string key)
        {
            string value;
            if (!PlayFabStandIn.TitleData.TryGetValue(key, out value))
                throw new ScriptException("Title data " + key + " is not set");
            return value;
        }

        // The player's own profile: { PlayFabId, DisplayName, Created, Statistics: { name: value } }.
        private static object GetPlayerProfile(PlayFabAccount player, JToken args)
        {
            var statistics = new JsonObject();
            foreach (var name in player.Stats.Keys)
            {
                var value = player.GetStatistic(name);
                if (value.HasValue)
                    statistics[name] = (long)value.Value;
            }

            return new JsonObject
            {
                { "PlayFabId", player.PlayFabId },
                { "DisplayName", player.DisplayName },
                { "Created", player.Created.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) },
                { "Statistics", statistics }
            };
        }
    }
}
