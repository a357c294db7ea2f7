// Stand-in for the PlayFab Unity SDK: PlayFabClientAPI, PlayFabError, PlayFabErrorCode (served by the in-memory PlayFabStandIn).
using System;
using PlayFab.ClientModels;

namespace PlayFab
{
    /// <summary>
    /// Each client call is handed to PlayFabStandIn.Call together with the in-memory handler that
    /// serves it, and every call except LoginWithCustomID requires a logged-in player. These error
    /// codes are numbered from zero, whereas the SDK's enum gives each code an explicit value, so
    /// casting one to int gives a different number.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Unknown,
        ConnectionError,
        ServiceUnavailable,
        InvalidParams,
        NotAuthenticated,
        AccountNotFound,
        NameNotAvailable
    }

    /// <summary>
    /// The SDK's ErrorDetails field and GenerateErrorReport method are missing here.
    /// </summary>
    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
    }

    // Every call answers through exactly one of its two callbacks, on a later frame (see PlayFabStandIn).
    public static class PlayFabClientAPI
    {
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.LoginWithCustomID(request), false, resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.GetUserData(request), true, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.UpdateUserData(request), true, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.GetPlayerStatistics(request), true, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.GetLeaderboard(request), true, resultCallback, errorCallback);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.GetLeaderboardAroundPlayer(request), true, resultCallback, errorCallback);
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.GetFriendLeaderboardAroundPlayer(request), true, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabStandIn.UpdateUserTitleDisplayName(request), true, resultCallback, errorCallback);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.Call(() => PlayFabCloudScript.Execute(request), true, resultCallback, errorCallback);
        }
    }
}
