/*
 * Fetches the current season's details from PlayFab by running the cloud function "GetSeasonInfo"
 * and stores them in static properties that only this class can set. RequestSeasonInformation must
 * be called first: until its success callback runs, the properties keep their defaults (false,
 * DateTime.MinValue and 0). The callback reads four keys from the returned JSON object.
 */
using System;
using System.Globalization;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace Assets.Scripts.Season
{
    public static class SeasonControl
    {
        /// <summary>
        /// Reserved value for pausing the season
        /// </summary>
        public static bool SeasonLocked
        {
            get; 
            private set;
        }

        public static DateTime SeasonEndDate
        {
            get;
            private set;
        }

        public static DateTime NextSeasonStartDate
        {
            get;
            private set;
        }

        public static int CurrentSeason
        {
            get; 
            private set;
        }
        public static void RequestSeasonInformation()
        {
            var request = new ExecuteCloudScriptRequest
            {
                FunctionName = "GetSeasonInfo",
                FunctionParameter = null,
                GeneratePlayStreamEvent = true,
            };

            // The call is asynchronous, so the properties change later, when PlayFab invokes one
            // of these callbacks.
            PlayFabClientAPI.ExecuteCloudScript(request, OnGetSeasonInfoSuccess, OnGetSeasonInfoError);
        }

        private static void OnGetSeasonInfoSuccess(ExecuteCloudScriptResult result)
        {
            // The cast expects the cloud function to return a JSON object with the keys
            // SeasonEnded, SeasonEndDate, NextSeasonStartDate and CurrentSeason.
            JsonObject jsonResult = (JsonObject)result.FunctionResult;

            SeasonLocked = (bool)jsonResult["SeasonEnded"];

            // The invariant culture makes the date parse the same way whatever the device's
            // regional settings are.
            SeasonEndDate = DateTime.Parse(jsonResult["SeasonEndDate"].ToString(), CultureInfo.InvariantCulture);

            NextSeasonStartDate = DateTime.Parse(jsonResult["NextSeasonStartDate"].ToString(), CultureInfo.InvariantCulture);

            // Currently, this will never be larger than int.MaxValue ( 2147483647 ), so there will be no worry of an overflow 
            CurrentSeason = int.Parse(jsonResult["CurrentSeason"].ToString());          
        }

        private static void OnGetSeasonInfoError(PlayFabError error)
        {
            
        }
    }
}
