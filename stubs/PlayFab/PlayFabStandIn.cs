// Stand-in for the PlayFab Unity SDK: the title's backend kept in memory (accounts by custom id, user data, statistics,
// leaderboards) and in <persistentDataPath>/PlayFab.json between runs, the delivery of call results on the next frame,
// and the switches tests use to make calls fail.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Serves the client calls from a backend kept in memory: accounts, their user data, and
    /// statistics tagged with a version and a write order that breaks leaderboard ties. Call
    /// applies the test switches first (Offline, then FailNextCalls, then the login check);
    /// otherwise it runs the handler and, unless that handler throws an ApiException, writes the
    /// whole store to PlayFab.json, which Reset reads back. The result or error is then queued as
    /// one callback. DeliverCallbacks runs the callbacks queued before the frame on
    /// EngineLoop.FrameStarted, so a callback queued during delivery waits one more frame.
    /// </summary>
    public class PlayFabAccount
    {
        internal class Stat
        {
            public int Value;
            public uint Version;
            public long Order;
        }

        public string PlayFabId;
        public string CustomId;
        public string DisplayName;
        public DateTime Created;
        public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        [JsonProperty]
        internal readonly Dictionary<string, Stat> Stats = new Dictionary<string, Stat>();

        // The value of the statistic's current version, or null when the player has none.
        public int? GetStatistic(string name)
        {
            var stat = PlayFabStandIn.CurrentStat(this, name);
            return stat == null ? (int?)null : stat.Value;
        }

        public void SetStatistic(string name, int value)
        {
            PlayFabStandIn.WriteStat(this, name, value);
        }

        public void SetUserData(string key, string value, UserDataPermission permission = UserDataPermission.Private)
        {
            PlayFabStandIn.WriteUserData(this, key, value, permission);
        }
    }

    public static class PlayFabStandIn
    {
        internal class ApiException : Exception
        {
            public readonly PlayFabErrorCode Code;

            public ApiException(PlayFabErrorCode code, string message)
                : base(message)
            {
                Code = code;
            }
        }

        // What the title's backend keeps of its players between runs.
        private class Store
        {
            public List<PlayFabAccount> Accounts;
            public Dictionary<string, uint> StatVersions;
            public long Order;
        }

        private static readonly List<PlayFabAccount> s_accounts = new List<PlayFabAccount>();
        private static readonly Dictionary<string, uint> s_statVersions = new Dictionary<string, uint>();
        private static readonly Queue<Action> s_pending = new Queue<Action>();
        private static int s_failCount;
        private static PlayFabErrorCode s_failCode;
        private static long s_order;

        // When true every call fails with ConnectionError (the service can't be reached).
        public static bool Offline;

        // Title data the CloudScript functions read (GetSeasonInfo: CurrentSeason, SeasonEndDate, NextSeasonStartDate, optional SeasonEnded).
        public static readonly Dictionary<string, string> TitleData = new Dictionary<string, string>();

        public static PlayFabAccount LoggedIn { get; private set; }

        private static string StorePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayFab.json"); }
        }

        public static IList<PlayFabAccount> Accounts
        {
            get { return s_accounts.AsReadOnly(); }
        }

        public static int PendingCallbacks
        {
            get { return s_pending.Count; }
        }

        static PlayFabStandIn()
        {
            EngineLoop.FrameStarted += DeliverCallbacks;
            EngineLoop.Resetting += Reset;
            Reset();
        }

        // The program's start (also done on EngineLoop.Resetting): the store as its file keeps it, no queued callbacks or failure switches.
        public static void Reset()
        {
            s_accounts.Clear();
            s_statVersions.Clear();
            s_pending.Clear();
            s_failCount = 0;
            s_order = 0;
            if (File.Exists(StorePath))
            {
                var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath));
                s_accounts.AddRange(store.Accounts);
                foreach (var pair in store.StatVersions)
                    s_statVersions.Add(pair.Key, pair.Value);
                s_order = store.Order;
            }
            Offline = false;
            LoggedIn = null;
            TitleData.Clear();
            var seasonEnd = DateTime.UtcNow.Date.AddDays(30);
            TitleData["CurrentSeason"] = "1";
            TitleData["SeasonEndDate"] = seasonEnd.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            TitleData["NextSeasonStartDate"] = seasonEnd.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        // The next `count` calls fail with `code` (before the backend sees them).
        public static void FailNextCalls(int count, PlayFabErrorCode code = PlayFabErrorCode.ServiceUnavailable)
        {
            s_failCount = Math.Max(0, count);
            s_failCode = code;
        }

        // Creates an account as a login with CreateAccount would (tests use it to put other players on the leaderboards).
        public static PlayFabAccount AddAccount(string customId, string displayName = null)
        {
            if (string.IsNullOrEmpty(customId) || FindByCustomId(customId) != null)
                throw new ArgumentException("Custom id empty or already used: " + customId);
            if (displayName != null && NameTaken(displayName, null))
                throw new ArgumentException("Display name already used: " + displayName);

            var account = new PlayFabAccount
            {
                PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(),
                CustomId = customId,
                DisplayName = displayName,
                Created = DateTime.UtcNow
            };
            s_accounts.Add(account);
            return account;
        }

        public static PlayFabAccount FindByCustomId(string customId)
        {
            return s_accounts.Find(a => a.CustomId == customId);
        }

        public static PlayFabAccount FindByPlayFabId(string playFabId)
        {
            return s_accounts.Find(a => a.PlayFabId == playFabId);
        }

        // Delivers the results of the calls made before this frame, in call order (hooked to EngineLoop.FrameStarted).
        public static void DeliverCallbacks()
        {
            var count = s_pending.Count;
            for (var i = 0; i < count && s_pending.Count > 0; i++)
            {
                var callback = s_pending.Dequeue();
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Call<T>(Func<T> serve, bool needsLogin, Action<T> resultCallback, Action<PlayFabError> errorCallback)
            where T : class
        {
            T result = null;
            PlayFabError error = null;
            if (Offline)
            {
                error = MakeError(PlayFabErrorCode.ConnectionError, "Cannot connect to the PlayFab service");
            }
            else if (s_failCount > 0)
            {
                s_failCount--;
                error = MakeError(s_failCode, "The call failed (" + s_failCode + ")");
            }
            else if (needsLogin && LoggedIn == null)
            {
                // The missing login comes back through the error callback on a later frame,
                // whereas the SDK throws a PlayFabException from the call itself when no client is
                // logged in.
                error = MakeError(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            }
            else
            {
                try
                {
                    result = serve();
                    // The backend is saved on the device, reads included, and only here, so
                    // accounts changed through AddAccount, SetStatistic or SetUserData reach the
                    // file at the next successful call; the SDK stores nothing of the backend
                    // locally.
                    File.WriteAllText(StorePath, JsonConvert.SerializeObject(new Store { Accounts = s_accounts, StatVersions = s_statVersions, Order = s_order }));
                }
                catch (ApiException e)
                {
                    error = MakeError(e.Code, e.Message);
                }
            }

            s_pending.Enqueue(() =>
            {
                if (error != null)
                {
                    if (errorCallback != null)
                        errorCallback(error);
                }
                else if (resultCallback != null)
                {
                    resultCallback(result);
                }
            });
        }

        private static PlayFabError MakeError(PlayFabErrorCode code, string message)
        {
            int http;
            string status;
            switch (code)
            {
                case PlayFabErrorCode.ConnectionError: http = 0; status = "ConnectionError"; break;
                case PlayFabErrorCode.ServiceUnavailable: http = 503; status = "ServiceUnavailable"; break;
                case PlayFabErrorCode.NotAuthenticated: http = 401; status = "Unauthorized"; break;
                case PlayFabErrorCode.Unknown: http = 500; status = "InternalServerError"; break;
                default: http = 400; status = "BadRequest"; break;
            }
            return new PlayFabError { HttpCode = http, HttpStatus = status, Error = code, ErrorMessage = message };
        }

        internal static ApiException Fail(PlayFabErrorCode code, string message)
        {
            return new ApiException(code, message);
        }

        // ---- accounts and display names ----

        internal static LoginResult LoginWithCustomID(LoginWithCustomIDRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.CustomId))
                throw Fail(PlayFabErrorCode.InvalidParams, "CustomId is required");

            var account = FindByCustomId(request.CustomId);
            var created = false;
            if (account == null)
            {
                if (request.CreateAccount != true)
                    throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                account = AddAccount(request.CustomId);
                created = true;
            }
            LoggedIn = account;
            return new LoginResult { NewlyCreated = created };
        }

        internal static UpdateUserTitleDisplayNameResult UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request)
        {
            // Only an empty name is refused here, whereas the service also refuses display names
            // shorter than 3 or longer than 25 characters.
            if (request == null || string.IsNullOrEmpty(request.DisplayName))
                throw Fail(PlayFabErrorCode.InvalidParams, "DisplayName is required");
            if (NameTaken(request.DisplayName, LoggedIn))
                throw Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");

            LoggedIn.DisplayName = request.DisplayName;
            return new UpdateUserTitleDisplayNameResult();
        }

        private static bool NameTaken(string name, PlayFabAccount except)
        {
            return s_accounts.Any(a => a != except && a.DisplayName == name);
        }

        private static PlayFabAccount Player(string playFabId)
        {
            if (string.IsNullOrEmpty(playFabId))
                return LoggedIn;
            var account = FindByPlayFabId(playFabId);
            if (account == null)
                throw Fail(PlayFabErrorCode.AccountNotFound, "User not found: " + playFabId);
            return account;
        }

        // ---- user data ----

        internal static GetUserDataResult GetUserData(GetUserDataRequest request)
        {
            var account = Player(request == null ? null : request.PlayFabId);
            var own = account == LoggedIn;
            var keys = request == null ? null : request.Keys;
            var data = new Dictionary<string, UserDataRecord>();
            foreach (var pair in account.Data)
            {
                if (keys != null && keys.Count > 0 && !keys.Contains(pair.Key))
                    continue;
                if (!own && pair.Value.Permission != UserDataPermission.Public)
                    continue;
                data[pair.Key] = new UserDataRecord { Value = pair.Value.Value, LastUpdated = pair.Value.LastUpdated, Permission = pair.Value.Permission };
            }
            return new GetUserDataResult { Data = data };
        }

        internal static UpdateUserDataResult UpdateUserData(UpdateUserDataRequest request)
        {
            if (request == null)
                throw Fail(PlayFabErrorCode.InvalidParams, "Request is required");
            if (request.Data != null)
            {
                foreach (var pair in request.Data)
                    WriteUserData(LoggedIn, pair.Key, pair.Value, request.Permission ?? UserDataPermission.Private);
            }
            if (request.KeysToRemove != null)
            {
                foreach (var key in request.KeysToRemove)
                    LoggedIn.Data.Remove(key);
            }
            return new UpdateUserDataResult();
        }

        // A null value removes the key.
        internal static void WriteUserData(PlayFabAccount account, string key, string value, UserDataPermission permission)
        {
            if (string.IsNullOrEmpty(key))
                throw Fail(PlayFabErrorCode.InvalidParams, "User data keys must not be empty");
            if (value == null)
                account.Data.Remove(key);
            else
                account.Data[key] = new UserDataRecord { Value = value, LastUpdated = DateTime.UtcNow, Permission = permission };
        }

        // ---- statistics and leaderboards ----

        private static uint StatVersion(string name)
        {
            uint version;
            return s_statVersions.TryGetValue(name, out version) ? version : 0;
        }

        internal static PlayFabAccount.Stat CurrentStat(PlayFabAccount account, string name)
        {
            PlayFabAccount.Stat stat;
            if (name != null && account.Stats.TryGetValue(name, out stat) && stat.Version == StatVersion(name))
                return stat;
            return null;
        }

        internal static void WriteStat(PlayFabAccount account, string name, int value)
        {
            if (string.IsNullOrEmpty(name))
                throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            account.Stats[name] = new PlayFabAccount.Stat { Value = value, Version = StatVersion(name), Order = ++s_order };
        }

        internal static GetPlayerStatisticsResult GetPlayerStatistics(GetPlayerStatisticsRequest request)
        {
            var names = request == null || request.StatisticNames == null || request.StatisticNames.Count == 0
                ? LoggedIn.Stats.Keys.ToList()
                : request.StatisticNames;
            var statistics = new List<StatisticValue>();
            foreach (var name in names.Distinct())
            {
                var stat = CurrentStat(LoggedIn, name);
                if (stat != null)
                    statistics.Add(new StatisticValue { StatisticName = name, Value = stat.Value, Version = stat.Version });
            }
            return new GetPlayerStatisticsResult { Statistics = statistics };
        }

        // Everyone with a value of the statistic's current version, highest first (ties: who got there first), positions from 0.
        private static List<PlayerLeaderboardEntry> Board(string statisticName, Func<PlayFabAccount, bool> filter = null)
        {
            if (string.IsNullOrEmpty(statisticName))
                throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            var board = s_accounts
                .Where(a => (filter == null || filter(a)) && CurrentStat(a, statisticName) != null)
                .Select(a => new { Account = a, Stat = CurrentStat(a, statisticName) })
                .OrderByDescending(x => x.Stat.Value)
                .ThenBy(x => x.Stat.Order)
                .Select((x, i) => new PlayerLeaderboardEntry { PlayFabId = x.Account.PlayFabId, DisplayName = x.Account.DisplayName, StatValue = x.Stat.Value, Position = i })
                .ToList();
            return board;
        }

        private static int MaxResults(int? requested)
        {
            var max = requested ?? 10;
            if (max < 0 || max > 100)
                throw Fail(PlayFabErrorCode.InvalidParams, "MaxResultsCount must be between 0 and 100");
            return max;
        }

        private static List<PlayerLeaderboardEntry> Around(List<PlayerLeaderboardEntry> board, PlayFabAccount player, int max)
        {
            var index = board.FindIndex(e => e.PlayFabId == player.PlayFabId);
            var start = index < 0 ? board.Count - max : index - max / 2;
            start = Math.Max(0, Math.Min(start, board.Count - max));
            return board.Skip(start).Take(max).ToList();
        }

        internal static GetLeaderboardResult GetLeaderboard(GetLeaderboardRequest request)
        {
            if (request == null || request.StartPosition < 0)
                throw Fail(PlayFabErrorCode.InvalidParams, "StartPosition must not be negative");
            var max = MaxResults(request.MaxResultsCount);
            return new GetLeaderboardResult { Leaderboard = Board(request.StatisticName).Skip(request.StartPosition).Take(max).ToList() };
        }

        internal static GetLeaderboardAroundPlayerResult GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request)
        {
            if (request == null)
                throw Fail(PlayFabErrorCode.InvalidParams, "Request is required");
            var player = Player(request.PlayFabId);
            var max = MaxResults(request.MaxResultsCount);
            return new GetLeaderboardAroundPlayerResult { Leaderboard = Around(Board(request.StatisticName), player, max) };
        }

        // No friend lists are kept, so the player's friend leaderboard holds the player alone.
        internal static GetFriendLeaderboardAroundPlayerResult GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request)
        {
            if (request == null)
                throw Fail(PlayFabErrorCode.InvalidParams, "Request is required");
            var max = MaxResults(request.MaxResultsCount);
            var player = LoggedIn;
            return new GetFriendLeaderboardAroundPlayerResult { Leaderboard = Around(Board(request.StatisticName, a => a == player), player, max) };
        }
    }
}
