/*
 * Reports whether the loaded user data has a ClientVersion key, copying nothing into the player's
 * data.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class ClientVersionConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            bool success = data.ContainsKey(PlayFabSaveField.ClientVersion.ToString());

            return success;
        }
    }
}
