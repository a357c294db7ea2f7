/*
 * Sends PlayFab client calls through one request queue. Each public method wraps its request
 * object and callbacks in a PlayFabRequestItem tagged with a request type and adds it to the
 * shared queue. Only LogIn and GetPlayerProfile also call CheckRequestQueue after enqueuing; the
 * other methods only add their item. Generic methods hand the raw result back through
 * Convert.ChangeType, so the caller's T must match what the queue passes in. Several writes go
 * through named cloud script functions rather than direct data calls.
 */
namespace Assets.Scripts.PlayFab
{
    using System;
    using System.Collections.Generic;
    using global::PlayFab;
    using global::PlayFab.ClientModels;
    using global::PlayFab.SharedModels;
    using SaveLoad;
    using Utils;

    public class PlayFabManager : ICloudManager
    {
        /// <summary>
        /// All requests from this manager share this one queue, so items are enqueued in call
        /// order.
        /// </summary>
        protected readonly PlayFabRequestQueue m_requestQueue = new PlayFabRequestQueue();

        /// <summary>
        /// The custom id sent is the salted MD5 of userId, not userId itself, so the same user id
        /// always maps to the same account. Convert.ChangeType returns the result unchanged only
        /// when T is its exact runtime type; otherwise the result must be convertible, or the cast
        /// throws inside the success callback.
        /// </summary>
        public void LogIn<T>(string userId, bool createAccount, Action<T> success = null, Action failure = null)
        {
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.CustomLogIn,
                RequestData = new LoginWithCustomIDRequest { CustomId = Md5Wrapper.ConvertUserIdToMd5(userId), CreateAccount = createAccount },
                Success = result =>
                {
                    if (success != null)
                        success((T)Convert.ChangeType(result, typeof(T)));
                },
                Failure = () =>
                {
                    if (failure != null)
                        failure();
                }
            };

            // The item is enqueued first and the queue is checked after, so the login request is
            // already in the queue when the check runs.
            this.m_requestQueue.EnqueueItem(queueItem);
            this.m_requestQueue.CheckRequestQueue();
        }

        /// <summary>
        /// completed runs only from the success callback. No failure callback is set, so a failed
        /// update never calls it.
        /// </summary>
        public void UpdateUserDisplayName(string name, Action completed = null)
        {
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.UpdateUserDisplayName,
                RequestData = new UpdateUserTitleDisplayNameRequest { DisplayName = name },
                Success = result =>
                {
                    if (completed != null)
                        completed();
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        public void UpdateMigrationFlag(bool value, Action completed = null)
        {
            // Writes one user data entry whose key is the enum member's name and whose value is
            // bool.ToString(), for example "True" or "False" with a capital first letter.
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.UpdateMigrationFlag,
                RequestData = new UpdateUserDataRequest { Data = new Dictionary<string, string>
                {
                        { PlayFabSaveField.IsMigrated.ToString(), value.ToString() }
                }},
                Success = result =>
                {
                    if (completed != null)
                        completed();
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        /// <summary>
        /// The data goes to the "UpdateUserData" cloud script function as its parameter, not
        /// through a direct user data request. The call also asks for a PlayStream event.
        /// </summary>
        public void UpdateUserData(Dictionary<string, string> data, Action completed = null)
        {
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.UpdateUserData,
                RequestData = new ExecuteCloudScriptRequest
                {
                    FunctionName = "UpdateUserData",
                    FunctionParameter = data,
                    GeneratePlayStreamEvent = true
                },
                Success = result =>
                {
                    if (completed != null)
                        completed();
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        /// <summary>
        /// If keys is null or empty, what comes back depends on the PlayFab service, not on this
        /// code.
        /// </summary>
        public void GetUserData<T>(List<string> keys, Action<T> completed = null)
        {
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.GetUserData,
                RequestData = new GetUserDataRequest { Keys = keys },
                Success = result =>
                {
                    if (completed != null)
                        completed((T)Convert.ChangeType(result, typeof(T)));
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        /// <summary>
        /// Requests exactly one statistic; its name is the enum member's name, so each enum name
        /// must match a statistic defined on the service.
        /// </summary>
        public void GetPlayerStatistics<T>(PlayFabStatisticsField field, Action<T> completed = null)
        {
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.GetPlayerStatistics,
                RequestData = new GetPlayerStatisticsRequest { StatisticNames = new List<string> { field.ToString() } },
                Success = result =>
                {
                    if (completed != null)
                        completed((T)Convert.ChangeType(result, typeof(T)));
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        public void GetLeaderboard<T>(PlayFabStatisticsField field, Action<T> completed = null)
        {
            // Asks for at most 10 entries of the statistic named after the enum member.
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.GetLeaderboard,
                RequestData = new GetLeaderboardRequest { StatisticName = field.ToString(), MaxResultsCount = 10 },
                Success = result =>
                {
                    if (completed != null)
                        completed((T)Convert.ChangeType(result, typeof(T)));
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        public void GetLeaderboardAroundPlayer<T>(PlayFabStatisticsField field, Action<T> completed = null)
        {
            // Same limit of 10 entries as GetLeaderboard, but the window is placed around the
            // current player rather than at the top.
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.GetLeaderboardAroundPlayer,
                RequestData = new GetLeaderboardAroundPlayerRequest { StatisticName = field.ToString(), MaxResultsCount = 10 },
                Success = result =>
                {
                    if (completed != null)
                        completed((T)Convert.ChangeType(result, typeof(T)));
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }

        /// <summary>
        /// Runs the "GetPlayerProfile" cloud script with no parameter and passes only the script's
        /// FunctionResult to success, not the whole cloud script result.
        /// </summary>
        public void GetPlayerProfile(Action<object> success = null, Action failure = null)
        {
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.GetPlayerProfile,
                RequestData = new ExecuteCloudScriptRequest
                {
                    FunctionName = "GetPlayerProfile",
                    FunctionParameter = null,
                    GeneratePlayStreamEvent = true
                },
                Success = result =>
                {
                    // The result is cast with "as", so it must be an ExecuteCloudScriptResult for
                    // FunctionResult to be read.
                    if (success != null)
                        success((result as ExecuteCloudScriptResult).FunctionResult);
                },
                Failure = () =>
                {
                    if (failure != null)
                        failure();
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
            this.m_requestQueue.CheckRequestQueue();
        }

        /// <summary>
        /// Rating is the only statistic field this public path sends; the field chooses the cloud
        /// script function name.
        /// </summary>
        public void UpdatePlayerRating(Dictionary<string, string> fields, Action completed = null)
        {
            this.UpdatePlayerStatistics(fields, PlayFabStatisticsField.Rating, completed);
        }

        private void UpdatePlayerStatistics(Dictionary<string, string> fields, PlayFabStatisticsField statisticsField, Action completed = null)
        {
            // CloudScriptConverter maps the statistics field to the cloud script function that
            // receives the fields dictionary.
            var queueItem = new PlayFabRequestItem
            {
                RequestType = PlayFabRequestType.UpdatePlayerStatistics,
                RequestData = new ExecuteCloudScriptRequest
                {
                    FunctionName = CloudScriptConverter.GetMethodName(statisticsField),
                    FunctionParameter = fields,
                    GeneratePlayStreamEvent = true
                },
                Success = result =>
                {
                    if (completed != null)
                        completed();
                }
            };

            this.m_requestQueue.EnqueueItem(queueItem);
        }
    }

    /// <summary>
    /// One queued request: RequestType tags which API call to make, RequestData is that call's
    /// request object, and Success and Failure are the callbacks. Failure may be null, as most
    /// methods above leave it unset.
    /// </summary>
    public class PlayFabRequestItem
    {
        public PlayFabRequestType RequestType;
        public PlayFabRequestCommon RequestData;
        public Action<PlayFabResultCommon> Success;
        public Action Failure;
    }
}
