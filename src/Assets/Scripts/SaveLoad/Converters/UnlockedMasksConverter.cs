/*
 * Parses the UnlockedMasks entry as a list of MaskType into the player's existing UnlockedData
 * object; UnlockedDataConverter calls it when no combined UnlockedData entry exists.
 */
using Assets.Scripts.Enums;
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class UnlockedMasksConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey("UnlockedMasks"))
            {
                try
                {
                    // A JsonException returns false and keeps the previous list.
                    GameControl.Instance.Player.Data.UnlockedData.UnlockedMasks = JsonConvert.DeserializeObject<List<MaskType>>(data["UnlockedMasks"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
