/*
 * Reads the VirtualCurrency entry as a JSON integer into the player's currency balance.
 */
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class VirtualCurrencyConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey(PlayFabSaveField.VirtualCurrency.ToString()))
            {
                try
                {
                    // SaveManager writes the value with int.ToString, so a stored "250" parses
                    // back to 250; non-numeric text throws JsonException and returns false.
                    GameControl.Instance.Player.Data.VirtualCurrency = JsonConvert.DeserializeObject<int>(data["VirtualCurrency"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
