/*
 * Parses the UnlockedOutfits entry as a list of OutfitType into the player's existing UnlockedData
 * object; UnlockedDataConverter calls it when no combined UnlockedData entry exists.
 */
using Assets.Scripts.Enums;
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class UnlockedOutfitsConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey("UnlockedOutfits"))
            {
                try
                {
                    // A JsonException returns false and keeps the previous list.
                    GameControl.Instance.Player.Data.UnlockedData.UnlockedOutfits = JsonConvert.DeserializeObject<List<OutfitType>>(data["UnlockedOutfits"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
