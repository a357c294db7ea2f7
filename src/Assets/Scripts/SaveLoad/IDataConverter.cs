/*
 * Converts PlayFab user data records keyed by string, reporting the outcome as a bool.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Assets.Scripts.SaveLoad
{
    public interface IDataConverter
    {
        bool Convert(IDictionary<string, UserDataRecord> data);
    }
}
