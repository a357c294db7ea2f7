/*
 * Loads unlocked content either from a single UnlockedData JSON entry or, when that key is absent,
 * from the separate UnlockedMasks, UnlockedOutfits, UnlockedSpells and UnlockedWands entries
 * through four sub-converters.
 */
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class UnlockedDataConverter : IDataConverter
    {
        /// <summary>
        /// Used only when the UnlockedData key is missing.
        /// </summary>
        readonly List<IDataConverter> m_converters;

        public UnlockedDataConverter()
        {
            m_converters = new List<IDataConverter>()
            {
                new UnlockedMasksConverter(),
                new UnlockedOutfitsConverter(),
                new UnlockedSpellsConverter(),
                new UnlockedWandsConverter()
            };
        }

        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey(PlayFabSaveField.UnlockedData.ToString()))
            {
                try
                {
                    GameControl.Instance.Player.Data.UnlockedData = JsonConvert.DeserializeObject<Player.PlayerUnlockedData>(data["UnlockedData"].Value);
                    return true;
                }
                catch (JsonException) { }
            }
            else
            {
                // ToList forces every sub-converter to run before Any inspects the results, so one
                // failure does not stop the rest from loading.
                return m_converters.Select(p => p.Convert(data)).ToList().Any(p => !p);
            }

            return false;
        }
    }
}
