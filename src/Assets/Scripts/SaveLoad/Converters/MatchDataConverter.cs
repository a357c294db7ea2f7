/*
 * Loads the MatchData entry into the player's match data, but only when the same data set also
 * carries a ClientVersion entry.
 */
using Oculus.Newtonsoft.Json;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad.Converters
{
    public class MatchDataConverter : IDataConverter
    {
        public bool Convert(IDictionary<string, UserDataRecord> data)
        {
            if (data.ContainsKey(PlayFabSaveField.MatchData.ToString()))
            {
                try
                {
                    // The version is read directly from the dictionary rather than through
                    // ClientVersionConverter, so converter order does not matter here; when it is
                    // absent, returning true skips loading without marking this field as failed.
                    var clientVersion = data.ContainsKey(PlayFabSaveField.ClientVersion.ToString())
                        ? data[PlayFabSaveField.ClientVersion.ToString()].Value
                        : null;

                    // Discard old match data if we don't have a client version
                    if (clientVersion == null)
                        return true;

                    GameControl.Instance.Player.Data.MatchData = JsonConvert.DeserializeObject<Player.PlayerMatchData>(data["MatchData"].Value);
                    return true;
                }
                catch (JsonException) { }
            }

            return false;
        }
    }
}
