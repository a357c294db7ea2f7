/*
 * Adapts Google Play Games, through the serialized PlayGames component, to the PlatformBridge
 * interface, and reports itself as the Daydream platform. InitializeCore clears the stored Google
 * id and initializes PlayGames. CanGetLoggedInUser then signs in asynchronously and, on success,
 * stores the player name as AccountID and the player id as the encryption key before telling
 * GameControl that the fetch is complete. IsInitialized becomes true only once AccountID is set.
 * Friend loading and leaderboard writes do nothing here, while reading loads top scores.
 */
using Prime31;
using System.Collections.Generic;
using UnityEngine;

public class GoogleBridge : PlatformBridge
{
    private string m_googleId;
    [SerializeField]
    private PlayGames m_play;

    public override PlatformTypes Type
    {
        get
        {
            return PlatformTypes.Daydream;
        }
    }
    public override int LaunchType
    {
        get
        {
            return (int)UserLaunchType.Unknown;
        }
    }
    public override string AccountID
    {
        get;
        protected set;
    }
    public override Texture AccountImage
    {
        get;
        protected set;
    }
    public override List<string> FriendNamesList
    {
        get;
        protected set;
    }

    public override bool IsInitialized
    {
        get
        {
            // Becomes true only after a successful sign-in has set AccountID.
            return !string.IsNullOrEmpty(AccountID);
        }
    }
    public override bool IsFriendsUpdated
    {
        get;
        protected set;
    }
    public PlayGames Play
    {
        get
        {
            return m_play;
        }
    }

    public override void InitializeCore()
    {
        m_googleId = string.Empty; 
        if (Play != null)
        {
            Play.Init(); 
        } 
    }
    public override bool CanGetLoggedInUser(bool forcePush = false)
    {
        if (string.IsNullOrEmpty(AccountID))
        {
            // Sign-in is started only while no account is known. On failure a forced call retries
            // the sign-in, and an unforced call only shows a message.
            Play.SignIn((bool success) =>
            {
                if (success)
                {
                    AccountID = Play.GetPlayerName();
                    m_googleId = Play.GetPlayerID();
                    SetEncryptionKey(m_googleId);
                    GameControl.Instance.AccountIDFetchComplete();
                }
                else
                {
                    if (forcePush)
                    {
                        GameControl.Instance.PrintDebug("Google retry sign-in.");
                        Play.RetrySignIn();
                    }
                    else
                    {
                        GameControl.Instance.PrintDebug("Couldn't sign in!\nPlease activate auto sign-in on your Google play account!", true);
                    }
                }
            });
        }
        // The first call returns false while sign-in runs in the background, so callers must call
        // again later.
        return !string.IsNullOrEmpty(AccountID);
    }
    public override void GetLoggedInFriends()
    {

    }
    public override void WriteLeaderboardEntry(int value, string leaderboardName = null)
    {
    }
    public void GetLeaderboardEntries(System.Action<List<PlayGames.LeaderboardGPGS>> loadedLeaderboard)
    {
        // Loads top scores from one fixed leaderboard and hands the list to the caller's action.
        Play.LoadTopScores(loadedLeaderboard, "YOUR_LEADERBOARD_ID", 2, 0, 10, true);
    }
}
