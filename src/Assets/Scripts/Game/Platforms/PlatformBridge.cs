using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Enums;

/// <summary>
/// Common form of initiation with the PlatformBridge. Primarily used as a sort of info center.
/// When the game scene re-loads, the state of this script does not change.
/// </summary>
public abstract class PlatformBridge : MonoBehaviour
{
    #region Getters
    public abstract PlatformType Type { get; } // Used to trigger things within the game based on different platforms
    public abstract string AccountID { get; protected set; } // Returns a uid string to the current user of the service utilized
    public abstract Texture AccountImage { get; protected set; } // Used to display a user's picture on the spell selection screen
    public abstract int LaunchType { get; }
    public abstract List<string> FriendNamesList { get; protected set; } // Used to actively check for whether a player is an online friend in Main
    public virtual string EncryptionID { get; protected set; } // Used to allow a string of which to encrypt and decrypt data

    public abstract bool IsInitialized { get; } // Notifies whether a PlatformBridge has started InitializeCore
    public abstract bool IsFriendsUpdated { get; protected set; } // Notifies whether the player has a list of friends after InitializeCore has finished
    #endregion
    #region Methods
    public abstract bool CanGetLoggedInUser(bool forcePush = false); // Updates the bridge to get logged in user credentilas or force update them
    public abstract void InitializeCore(); // Main entry point for setting up any services to be utilized within the game (do any related calls with this function)
    public abstract void GetLoggedInFriends(); // Does a call to get any logged in user friends' data
    public abstract void WriteLeaderboardEntry(int value, string leaderboardName = null); // Submits an entry to a the global leaderboard
    #endregion

    /// <summary>
    /// Empty on purpose so derived bridges can override Start and still call base.Start() without
    /// side effects.
    /// </summary>
    protected virtual void Start()
    {

    }

    /// <summary>
    /// encryptKey must not be null: its Length is read for the debug print before EncryptionID is
    /// assigned, so a null key throws and leaves EncryptionID unchanged.
    /// </summary>
    protected virtual void SetEncryptionKey(string encryptKey)
    {
        GameControl.PrintDebug(string.Format("Key: {0} | Length: {1}", (object)encryptKey, (object)encryptKey.Length), persistant: false);
        EncryptionID = encryptKey;
    }
}
