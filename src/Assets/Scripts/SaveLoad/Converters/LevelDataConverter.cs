/*
 * Deserializes the LevelData entry from loaded user data into the player's level data.
 */
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class LevelDataConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey(PlayFabSaveField.LevelData.ToString()))
            {
                try
                {
                    // Returns true only after a successful parse; a JsonException falls through to
                    // false and leaves the previous LevelData in place.
                    GameControl.Instance.Player.Data.LevelData = JsonConvert.DeserializeObject<Player.PlayerLevelData>(data["LevelData"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
