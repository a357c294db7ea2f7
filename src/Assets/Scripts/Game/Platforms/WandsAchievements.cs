/*
 * Routes achievement loads, unlocks and increments from the game to the active platform's service,
 * picked through GameControl.Platform. Each enum value is turned into a platform-specific id by
 * CanGetAchievementID. Unlock and increment return early when that id is empty. Only the Daydream
 * branch makes a service call; the GearVR cases do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utilized for Achievements calls via the current PlatformBridge.
/// </summary>
public class WandsAchievements : MonoBehaviour
{
    /// <summary>
    /// Each value needs a matching case in CanGetAchievementID, or it gets an empty id and unlock
    /// and increment calls for it are dropped.
    /// </summary>
    public enum WandsAchievement
    {
        ACH_CRAFTSMAN,
        ACH_DUELIST,
        ACH_WANDS,
        ACH_WINNER,
        ACH_ADDICT,
        ACH_TRAINING_FOR_DUMMIES
    }

    /// <summary>
    /// These casts give null when the platform is a different bridge type, so each one is only used
    /// inside the switch case for its own platform.
    /// </summary>
    private OculusBridge OVRPlatform { get { return (GameControl.Platform as OculusBridge); } }
    private GoogleBridge GVRPlatform { get { return (GameControl.Platform as GoogleBridge); } }
    private PlatformTypes PlatformType { get { return GameControl.Platform.Type; } }

    // Loads the appropriate achievement state for the logged in user
    public void LoadAchievements()
    {
        switch (PlatformType)
        {
            case PlatformTypes.GearVR:
                break;
            case PlatformTypes.Daydream:
                // The results arrive later through GVRLoadCallback.
                GVRPlatform.Play.LoadAchievements(GVRLoadCallback, true);
                break;
        }
    }

    // Sub-routines the achievement call to the current PlatformBridge
    public void UnlockAchievement(WandsAchievement ach)
    {
        string id = string.Empty;
        // On GearVR every id is empty, so the method returns here before the switch and writes no
        // debug line.
        if (!CanGetAchievementID(out id, ach)) { return; }

        switch (PlatformType)
        {
            case PlatformTypes.GearVR:
                break;
            case PlatformTypes.Daydream:
                GVRPlatform.Play.UnlockAchievement(id);
                break;
        }

        GameControl.Instance.PrintDebug("Unlock achievement: " + ach);
    }

    // Sub-routines the incremental achievement call to the current PlatformBridge
    public void IncrementAchievement(WandsAchievement ach, int increment)
    {
        string id = string.Empty;
        if (!CanGetAchievementID(out id, ach)) { return; }

        switch (PlatformType)
        {
            case PlatformTypes.GearVR:
                break;
            case PlatformTypes.Daydream:
                GVRPlatform.Play.IncrementAchievement(id, increment);
                break;
        }

        GameControl.Instance.PrintDebug("Increment achievement: " + ach + ", value: " + increment);
    }

    // Gets what the achievement id, on whichever platform it's being called for
    private bool CanGetAchievementID(out string achievementId, WandsAchievement achievement)
    {
        // Set first so the out parameter has a value even for an enum value with no case.
        achievementId = string.Empty;
        switch (achievement)
        {
            case WandsAchievement.ACH_CRAFTSMAN:
                // Each case picks an empty id on GearVR and the fixed Play Games id otherwise;
                // string.Format with "{0}" returns the chosen string as it is.
                achievementId = string.Format("{0}", PlatformType == PlatformTypes.GearVR ? string.Empty : "CgkIu-Xo88gKEAIQAg");
                break;
            case WandsAchievement.ACH_DUELIST:
                achievementId = string.Format("{0}", PlatformType == PlatformTypes.GearVR ? string.Empty : "CgkIu-Xo88gKEAIQAw");
                break;
            case WandsAchievement.ACH_WANDS:
                achievementId = string.Format("{0}", PlatformType == PlatformTypes.GearVR ? string.Empty : "CgkIu-Xo88gKEAIQBA");
                break;
            case WandsAchievement.ACH_WINNER:
                achievementId = string.Format("{0}", PlatformType == PlatformTypes.GearVR ? string.Empty : "CgkIu-Xo88gKEAIQBQ");
                break;
            case WandsAchievement.ACH_ADDICT:
                achievementId = string.Format("{0}", PlatformType == PlatformTypes.GearVR ? string.Empty : "CgkIu-Xo88gKEAIQBg");
                break;
            case WandsAchievement.ACH_TRAINING_FOR_DUMMIES:
                achievementId = string.Format("{0}", PlatformType == PlatformTypes.GearVR ? string.Empty : "CgkIu-Xo88gKEAIQBw");
                break;
        }

        // The empty id on GearVR, and for any unmatched value, becomes false here.
        return !string.IsNullOrEmpty(achievementId);
    }

    #region Callbacks
    /// <summary>
    /// Null and empty result lists are logged and return early; otherwise one line per achievement
    /// is built into sendString.
    /// </summary>
    private void GVRLoadCallback(List<PlayGames.AchievementGPGS> achievements)
    {
        if (achievements == null)
        {
            GameControl.Instance.PrintDebug("Achievements is null!", debug: false);
            return;
        }

        if (achievements.Count == 0)
        {
            GameControl.Instance.PrintDebug("Achievements is empty!", debug: false);
            return;
        }

        string sendString = string.Empty;
        for (int i = 0; i < achievements.Count; i++)
        {
            sendString += "achievement: " + achievements[i].name + ", state: " + achievements[i].state + "\n";
        }
    }
    #endregion
}
