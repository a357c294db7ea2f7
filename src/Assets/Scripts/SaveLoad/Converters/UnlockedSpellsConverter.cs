/*
 * Parses the UnlockedSpells entry as a list of Spell into the player's existing UnlockedData
 * object; UnlockedDataConverter calls it when no combined UnlockedData entry exists.
 */
using Assets.Scripts.Enums;
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class UnlockedSpellsConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey("UnlockedSpells"))
            {
                try
                {
                    // A JsonException returns false and keeps the previous list.
                    GameControl.Instance.Player.Data.UnlockedData.UnlockedSpells = JsonConvert.DeserializeObject<List<Spell>>(data["UnlockedSpells"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
