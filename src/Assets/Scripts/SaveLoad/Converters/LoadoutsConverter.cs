/*
 * Parses the Loadouts entry as a JSON array of Loadout and stores it on the player's data.
 */
using Assets.Scripts.Player;
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class LoadoutsConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey(PlayFabSaveField.Loadouts.ToString()))
            {
                try
                {
                    // A JsonException is swallowed and the method returns false, so the existing
                    // loadouts stay unchanged.
                    GameControl.Instance.Player.Data.Loadouts = JsonConvert.DeserializeObject<Loadout[]>(data["Loadouts"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
