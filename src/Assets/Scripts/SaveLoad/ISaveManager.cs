/*
 * Saves player save data, one integer statistic or the user name, each with an optional completion
 * callback.
 */
using System;

namespace Assets.Scripts.SaveLoad
{
    public interface ISaveManager
    {
        void SaveData(Player.PlayerSaveData playerSaveData, Action saveCompleted = null);

        void SaveStatistics(PlayFabStatisticsField field, int value, Action saveCompleted = null);

        void SaveUserName(string userName, Action saveCompleted = null);
    }
}
