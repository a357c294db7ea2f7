/*
 * Parses the LootCaches entry as a JSON list of LootCacheType values and stores it on the player's
 * data.
 */
using Assets.Scripts.Enums;
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class LootCachesConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey(PlayFabSaveField.LootCaches.ToString()))
            {
                try
                {
                    // Only a JsonException is caught; it yields false and leaves the previous list
                    // untouched, while other exceptions still propagate.
                    GameControl.Instance.Player.Data.LootCaches = JsonConvert.DeserializeObject<List<LootCacheType>>(data["LootCaches"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
