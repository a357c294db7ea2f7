/*
 * Registers this MonoBehaviour with I2 Localization as a parameter source and wraps the
 * localization manager's current language as the game's Language enum. While enabled it sits in
 * LocalizationManager.ParamManagers, so localized texts with placeholders such as ACCOUNT_ID or
 * PLAYER_RATING get their values from GetParameterValue, which reads GameControl, season, network
 * and Photon room state. Language changes go through LocalizationManager.CurrentLanguage as the
 * enum's name, so the Language enum names and the I2 language names have to match.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WandsLanguageController : MonoBehaviour, ILocalizationParamsManager
{
    public void OnEnable()
    {
        // The Contains check stops the same instance from being queried twice after repeated
        // enables; LocalizeAll(true) then makes already shown texts resolve their placeholders
        // again with this source present.
        if (!LocalizationManager.ParamManagers.Contains(this))
        {
            LocalizationManager.ParamManagers.Add(this);
            LocalizationManager.LocalizeAll(true);
        }
    }

    public void OnDisable()
    {
        // Removing on disable means an inactive controller is no longer asked for parameter
        // values.
        LocalizationManager.ParamManagers.Remove(this);
    }

    /// <summary>
    /// Falls back to English when the current I2 language is not in the platform's list; Enum.Parse
    /// throws if CurrentLanguage is not a Language member name, so I2 must already hold a matching
    /// language when this runs.
    /// </summary>
    public void SetStartLanguage(IPlatform platform)
    {
        List<global::Assets.Scripts.Enums.Language> availableLanguages = platform.GetAvailableLanguages();
        if (!availableLanguages.Contains((global::Assets.Scripts.Enums.Language)Enum.Parse(typeof(global::Assets.Scripts.Enums.Language), LocalizationManager.CurrentLanguage)))
        {
            SetLanguage(global::Assets.Scripts.Enums.Language.English);
        }
    }

    /// <summary>
    /// TryParse means an unrecognized language name does not throw here, unlike SetStartLanguage
    /// and GetNextLanguage.
    /// </summary>
    public global::Assets.Scripts.Enums.Language GetLanguage()
    {
        global::Assets.Scripts.Enums.Language result = global::Assets.Scripts.Enums.Language.English;
        Enum.TryParse<global::Assets.Scripts.Enums.Language>(LocalizationManager.CurrentLanguage, out result);
        return result;
    }

    public void SetLanguage(global::Assets.Scripts.Enums.Language newLanguage)
    {
        LocalizationManager.CurrentLanguage = newLanguage.ToString();
    }

    /// <summary>
    /// Steps to the enum value after the current one and wraps to 0 once it passes the last index
    /// of the available list. Example: with 3 available languages and current value 2, nextIndex is
    /// 3, which is greater than 2, so it becomes 0. The same index is cast to Language for
    /// SetLanguage and used as a list position for the returned name.
    /// </summary>
    public string GetNextLanguage(bool setLanguage)
    {
        int nextIndex = (int)((global::Assets.Scripts.Enums.Language)Enum.Parse(typeof(global::Assets.Scripts.Enums.Language), LocalizationManager.CurrentLanguage) + 1);
        if (nextIndex > GameControl.Instance.Platform.GetAvailableLanguages().Count - 1)
        {
            nextIndex = 0;
        }

        // Passing false lets a caller show the next language's name without switching to it.
        if (setLanguage)
        {
            SetLanguage((global::Assets.Scripts.Enums.Language)nextIndex);
        }

        return GameControl.Instance.Platform.GetAvailableLanguages()[nextIndex].ToString();
    }

    /// <summary>
    /// I2 calls this for each placeholder name while the controller is registered. Unknown names,
    /// and player values requested before a Player exists, return an empty string so the
    /// placeholder renders blank; ACCOUNT_ID instead returns "Unknown" when there is no platform.
    /// </summary>
    public virtual string GetParameterValue(string paramName)
    {
        switch (paramName)
        {
            case "ACCOUNT_ID":
                if (GameControl.Instance.Platform != null)
                {
                    return GameControl.Instance.Platform.AccountID;
                }

                return "Unknown";

            case "GAME_VERSION":
                return GameControl.Instance.GameVersion.ToString();

            case "LEADERBOARD_SEASON":
                return global::Assets.Scripts.Season.SeasonControl.CurrentSeason.ToString();

            case "NETWORK_VERSION":
                return GameControl.Instance.NetworkVersion;

            case "NETWORK_VERSION_LATEST":
                return PunSingleton<NetworkMain>.Instance.CorrectNetworkVersion;

            case "CURRENT_LVL":
                if (PhotonNetwork.inRoom)
                {
                    // The room custom property "C8" is cast to string and looked up as a term
                    // under the Levels/ category; outside a room the placeholder stays empty.
                    return ScriptLocalization.Get($"Levels/{(string)PhotonNetwork.room.customProperties["C8"]}");
                }

                return string.Empty;

            case "CACHE_COUNT":
                if (GameControl.Instance.Player != null)
                {
                    return GameControl.Instance.Player.Data.LootCaches.Count.ToString();
                }

                return string.Empty;

            case "DUST_COUNT":
                if (GameControl.Instance.Player != null)
                {
                    return GameControl.Instance.Player.Data.VirtualCurrency.ToString();
                }

                return string.Empty;

            case "TOKEN_COUNT":
                if (GameControl.Instance.Player != null)
                {
                    return GameControl.Instance.Player.GetSpellTokens().ToString();
                }

                return string.Empty;

            case "LOADOUT_COUNT":
                if (GameControl.Instance.Player != null)
                {
                    return GameControl.Instance.Player.GetUnlockedLoadouts().ToString();
                }

                return string.Empty;

            case "SEASON_STARTDATE":
                // ToShortDateString formats with the thread's current culture, not the selected I2
                // language.
                return global::Assets.Scripts.Season.SeasonControl.NextSeasonStartDate.ToShortDateString();

            case "PLAYER_RATING":
                if (GameControl.Instance.Player != null)
                {
                    return GameControl.Instance.Player.Rating.ToString();
                }

                return string.Empty;

            case "PLAYER_RANK":
                if (GameControl.Instance.Player != null)
                {
                    return GameControl.Instance.Player.Rank.ToString();
                }

                return string.Empty;
        }

        return string.Empty;
    }
}
