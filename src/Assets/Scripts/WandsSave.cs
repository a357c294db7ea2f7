using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The local preferences of the player, kept in PlayerPrefs under the short keys of WandsPrefs
    /// ("MO", "P1", "WG", "PTO", "CS", "CI", "OI", "MEI", "MI", "WI", ...). Flags are stored as 0 or 1.
    /// </summary>
    public static class WandsSave
    {
        public static int GetIntPref(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public static bool GetBoolPref(string key, bool defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetPlayerPref(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        public static void SetPlayerPref(string key, bool value)
        {
            SetPlayerPref(key, value ? 1 : 0);
        }
    }
}
