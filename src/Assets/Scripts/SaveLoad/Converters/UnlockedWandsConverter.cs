/*
 * Parses the UnlockedWands entry as a list of WandType into the player's existing UnlockedData
 * object; UnlockedDataConverter calls it when no combined UnlockedData entry exists.
 */
using Assets.Scripts.Enums;
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class UnlockedWandsConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey("UnlockedWands"))
            {
                try
                {
                    // A JsonException returns false and keeps the previous list.
                    GameControl.Instance.Player.Data.UnlockedData.UnlockedWands = JsonConvert.DeserializeObject<List<WandType>>(data["UnlockedWands"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
