/*
 * Connects the player's save data to the cloud manager: it loads single fields or the whole user
 * data set, runs the converters to copy entries into GameControl's player data, and writes that
 * data back as strings keyed by PlayFabSaveField names. It also saves the display name and the
 * rating statistic. Every call first checks the platform login; when logged out, the loads and
 * saves return without calling back, except LoadStatistics, which calls back with null.
 */
using Assets.Scripts.Player;
using Assets.Scripts.PlayFab;
using Assets.Scripts.SaveLoad.Converters;
using Oculus.Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad
{
    public class SaveManager : ISaveManager
    {
        readonly ICloudManager m_cloudManager;
        /// <summary>
        /// Run in list order by the full LoadData; a false from any of them triggers a full save.
        /// </summary>
        readonly List<IDataConverter> m_converters;

        public SaveManager(ICloudManager cloudmanager)
        {
            m_cloudManager = cloudmanager;

            m_converters = new List<IDataConverter>()
            {
                new ClientVersionConverter(),
                new LevelDataConverter(),
                new LoadoutsConverter(),
                new LootCachesConverter(),
                new MatchDataConverter(),
                new Converters.UnlockedDataConverter(),
                new VirtualCurrencyConverter()
            };
        }

        /// <summary>
        /// Fetches only the one field named by saveField and hands the raw result to the caller
        /// without running any converter.
        /// </summary>
        public void LoadData(PlayFabSaveField saveField, Action<GetUserDataResult> loadCompleted = null)
        {
            if (!GameControl.Instance.Player.IsLoggedInToPlatform) return;

            m_cloudManager.GetUserData<GetUserDataResult>(new List<string> { saveField.ToString() }, (GetUserDataResult result) =>
            {
                if (loadCompleted != null) loadCompleted(result);
            });
        }

        public void LoadData(Action loadCompleted = null)
        {
            if (!GameControl.Instance.Player.IsLoggedInToPlatform) return;

            m_cloudManager.GetUserData<GetUserDataResult>(null, (GetUserDataResult result) =>
            {
                // If we have no data field need to upload this data to get stored to the cloud.
                if (m_converters.Select(p => p.Convert(result.Data)).ToList().Any(p => !p))
                {
                    // ToList makes every converter run before Any checks, so all present fields
                    // load first and the upload combines loaded values with the current in-memory
                    // values for missing ones. For a new account with no stored keys,
                    // ClientVersionConverter alone returns false, which is enough to upload.
                    SaveData(GameControl.Instance.Player.Data);
                }

                // loadCompleted does not wait for that save, which is started without a callback.
                if (loadCompleted != null) loadCompleted();
            });
        }

        public void SaveData(PlayerSaveData playerSaveData, Action saveCompleted = null)
        {
            if (!GameControl.Instance.Player.IsLoggedInToPlatform) return;

            // Every field is written on every save; ClientVersion comes from GameControl rather
            // than playerSaveData, and VirtualCurrency is a plain int string that
            // VirtualCurrencyConverter parses as JSON.
            var data = new Dictionary<string, string>
            {
                {PlayFabSaveField.ClientVersion.ToString(), GameControl.Instance.PlayfabClientVersion},
                {PlayFabSaveField.LevelData.ToString(), JsonConvert.SerializeObject(playerSaveData.LevelData)},
                {PlayFabSaveField.VirtualCurrency.ToString(), playerSaveData.VirtualCurrency.ToString()},
                {PlayFabSaveField.UnlockedData.ToString(), JsonConvert.SerializeObject(playerSaveData.UnlockedData)},
                {PlayFabSaveField.Loadouts.ToString(), JsonConvert.SerializeObject(playerSaveData.Loadouts)},
                {PlayFabSaveField.LootCaches.ToString(), JsonConvert.SerializeObject(playerSaveData.LootCaches)},
                {PlayFabSaveField.MatchData.ToString(), JsonConvert.SerializeObject(playerSaveData.MatchData)}
            };

            m_cloudManager.UpdateUserData(data, () =>
            {
                if (saveCompleted != null) saveCompleted();
            });
        }

        public void SaveUserName(string userName, Action saveCompleted = null)
        {
            if (!GameControl.Instance.Player.IsLoggedInToPlatform) return;

            // saveCompleted is passed through unchanged, possibly null.
            m_cloudManager.UpdateUserDisplayName(userName, saveCompleted);
        }

        public void LoadStatistics(PlayFabStatisticsField field, Action<GetPlayerStatisticsResult> loadCompleted = null)
        {
            if (!GameControl.Instance.Player.IsLoggedInToPlatform)
            {
                if (loadCompleted != null) loadCompleted(null);
                return;
            }

            m_cloudManager.GetPlayerStatistics<GetPlayerStatisticsResult>(field, (GetPlayerStatisticsResult result) =>
            {
                if (loadCompleted != null) loadCompleted(result);
            });
        }

        public void SaveStatistics(PlayFabStatisticsField field, int value, Action saveCompleted = null)
        {
            if (!GameControl.Instance.Player.IsLoggedInToPlatform) return;

            switch (field)
            {
                case PlayFabStatisticsField.Rating:
                    // The same value goes to both Rating and HighestRating; for a value of 1500,
                    // both entries hold "1500".
                    var keyValuesRating = new Dictionary<string, string>
                    {
                        {PlayFabStatisticsField.Rating.ToString(), value.ToString()},
                        {PlayFabStatisticsField.HighestRating.ToString(), value.ToString()}
                    };

                    m_cloudManager.UpdatePlayerRating(keyValuesRating, saveCompleted);
                    break;

                    // Any field other than Rating throws NotImplementedException, but only after
                    // the login check, so logged-out calls never throw.
                    default: throw new NotImplementedException("PlayFabStatisticsField not implemented: " + field);
            }
        }
    }
}
