/*
 * Runs PlayFab client calls one at a time, in the order they were queued. EnqueueItem adds an item
 * and tries to dispatch it. CheckRequestQueue takes the oldest item, sets _lock and calls the
 * PlayFabClientAPI method that matches its RequestType. The Success or Failure callback clears
 * _lock, runs the item's own callback and then checks the queue again, so each finished call
 * starts the next one. Cloud script responses that carry a script error go to Failure. A failure
 * with no handler throws instead, so the remaining items wait until the next EnqueueItem or
 * CheckRequestQueue call.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.PlayFab
{
    public class PlayFabRequestQueue
    {
        /// <summary>
        /// True from dispatch until that request's callback runs; while set, CheckRequestQueue
        /// returns without sending anything.
        /// </summary>
        private bool _lock;
        /// <summary>
        /// FIFO, so requests go out in the order they were enqueued.
        /// </summary>
        private readonly Queue<PlayFabRequestItem> _requests = new Queue<PlayFabRequestItem>();
        private readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// If a request is already in flight, the new item only waits; the running request's
        /// callback will reach it through CheckRequestQueue.
        /// </summary>
        public void EnqueueItem(PlayFabRequestItem item)
        {
            _requests.Enqueue(item);

            CheckRequestQueue();
        }

        public void CheckRequestQueue()
        {
            if (_requests.Count <= 0)
                return;

            if (_lock)
                return;

            // The lock is taken before the API call, so any CheckRequestQueue call made before a
            // callback arrives returns early instead of starting a second request.
            _lock = true;
            _stopwatch.Reset();
            _stopwatch.Start();

            var request = _requests.Dequeue();

            switch (request.RequestType)
            {
                case PlayFabRequestType.CustomLogIn:
                    // RequestData must be the request class that matches RequestType; otherwise
                    // the `as` cast passes null to the API.
                    PlayFabClientAPI.LoginWithCustomID(request.RequestData as LoginWithCustomIDRequest, result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.GetUserData:
                    PlayFabClientAPI.GetUserData(request.RequestData as GetUserDataRequest, result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.GetPlayerStatistics:
                    PlayFabClientAPI.GetPlayerStatistics(request.RequestData as GetPlayerStatisticsRequest,
                        result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.GetLeaderboard:
                    PlayFabClientAPI.GetLeaderboard(request.RequestData as GetLeaderboardRequest,
                        result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.GetLeaderboardAroundPlayer:
                    PlayFabClientAPI.GetLeaderboardAroundPlayer(request.RequestData as GetLeaderboardAroundPlayerRequest,
                        result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.GetFriendLeaderboardAroundPlayer:
                    PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(request.RequestData as GetFriendLeaderboardAroundPlayerRequest,
                        result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                // UpdateUserData is sent as a cloud script call, while UpdateMigrationFlag below
                // is the one that uses the direct UpdateUserData API.
                case PlayFabRequestType.UpdateUserData:
                    PlayFabClientAPI.ExecuteCloudScript(request.RequestData as ExecuteCloudScriptRequest,
                        result =>
                        {
                            // A cloud script that fails still reaches the success callback with
                            // result.Error set, so it is routed to the ScriptExecutionError
                            // overload of Failure.
                            if (result.Error == null)
                                Success(result, request);
                            else
                                Failure(result.Error, request);
                        }, 
                        error => { Failure(error, request); }
                    );
                    break;
                case PlayFabRequestType.UpdateUserDisplayName:
                    PlayFabClientAPI.UpdateUserTitleDisplayName(request.RequestData as UpdateUserTitleDisplayNameRequest,
                        result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.UpdateMigrationFlag:
                    PlayFabClientAPI.UpdateUserData(request.RequestData as UpdateUserDataRequest,
                        result => { Success(result, request); }, error => { Failure(error, request); });
                    break;
                case PlayFabRequestType.UpdatePlayerStatistics:
                    PlayFabClientAPI.ExecuteCloudScript(request.RequestData as ExecuteCloudScriptRequest,
                        result =>
                        {
                            if (result.Error == null)
                                Success(result, request);
                            else
                                Failure(result.Error, request);
                        }, 
                        error => { Failure(error, request); }
                    );
                    break;
                case PlayFabRequestType.GetPlayerProfile:
                    PlayFabClientAPI.ExecuteCloudScript(request.RequestData as ExecuteCloudScriptRequest,
                        result =>
                        {
                            if (result.Error == null)
                                Success(result, request);
                            else
                                Failure(result.Error, request);
                        },
                        error => { Failure(error, request); }
                    );
                    break;
                default:
                    // Reached only by request types with no case above; the item has already been
                    // dequeued at this point.
                    throw new NotImplementedException("RequestType not implemented: " + request.RequestType);
            }
        }

        /// <summary>
        /// Clears the lock before the item's callback and pumps the queue after it, so a callback
        /// that enqueues more work gets it dispatched in order.
        /// </summary>
        private void Success(global::PlayFab.SharedModels.PlayFabResultCommon result, PlayFabRequestItem request)
        {
            _lock = false;
            _stopwatch.Stop();
            if (request.Success != null)
                request.Success(result);

            CheckRequestQueue();
        }

        private void Failure(PlayFabError error, PlayFabRequestItem request)
        {
            _lock = false;
            _stopwatch.Stop();

            // With no Failure handler, the error is raised as an exception and the queue is not
            // pumped; the lock is already cleared, so the next CheckRequestQueue call can
            // continue.
            if (request.Failure == null)
                throw new PlayFabException(error, request.RequestType.ToString());

            request.Failure();
            CheckRequestQueue();
        }

        /// <summary>
        /// Same flow as the PlayFabError overload, for errors reported by a cloud script in an
        /// otherwise successful response.
        /// </summary>
        private void Failure(ScriptExecutionError error, PlayFabRequestItem request)
        {
            _lock = false;
            _stopwatch.Stop();

            if (request.Failure == null)
                throw new PlayFabException(error, request.RequestType.ToString());

            request.Failure();
            CheckRequestQueue();
        }
    }
}
