/*
 * Gathers leaderboard rows from the active platform into one dictionary keyed by board slot. Key 0
 * is the global top ten, 1 is the rows around the current user and 2 is friends. Load starts the
 * top-ten and personal requests, and a successful personal result then asks for friends. Each
 * callback converts the platform rows to LeaderboardEntry through a GetEntries overload, stores
 * them, and writes them to the blackboard when in the workshop. HasUpdated tells callers when
 * results have arrived.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to communicate with the leaderboard, ratings, and records with a PlatformBridge.
/// </summary>
public class WandsLeaderboards : MonoBehaviour
{
    /// <summary>
    /// Recreated by each Load, so keys 0 to 2 are added at most once per load; Dictionary.Add would
    /// throw on a repeated key.
    /// </summary>
    private Dictionary<int, List<LeaderboardEntry>> m_entries;
    public Dictionary<int, List<LeaderboardEntry>> Entries
    {
        get { return m_entries; }
    }

    /// <summary>
    /// On GearVR this is set by PersonalCallback, on success or error, not by the top-ten callback.
    /// </summary>
    public bool HasUpdated { get; private set; }

    // Prepares all the information for the between-match leaderboard viewer
    public void Load()
    {
        // On Daydream nothing is fetched and the dictionary is not recreated, so Entries keeps
        // whatever it held before, or null if Load never ran on another platform.
        if(GameControl.Platform.Type == PlatformTypes.Daydream)
        {
            HasUpdated = true;
            return;
        }

        // HasUpdated goes false before the requests go out, so a caller polling it waits for a
        // callback.
        m_entries = new Dictionary<int, List<LeaderboardEntry>>();
        HasUpdated = false;

        // Track the global top ten
        UpdateTopTen();
        // Track the current user leaderboard placement
        UpdateUserPlacement();
    }

    // Updates the message board's first entry, used for the top ten callback
    private void UpdateTopTen()
    {
        switch (GameControl.Platform.Type)
        {
            case PlatformTypes.GearVR:
                (GameControl.Platform as OculusBridge).GetLeaderboardEntries("Wands_Global_Rating", TopTenCallback);
                break;
            case PlatformTypes.Daydream:
                (GameControl.Platform as GoogleBridge).GetLeaderboardEntries(TopTenCallback);
                break;
        }
    }

    // Updates the message board's second entry, used for the personal callback
    private void UpdateUserPlacement()
    {
        switch (GameControl.Platform.Type)
        {
            case PlatformTypes.GearVR:
                (GameControl.Platform as OculusBridge).GetLeaderboardEntries("Wands_Global_Rating", 10,
                    Oculus.Platform.LeaderboardFilterType.None, Oculus.Platform.LeaderboardStartAt.CenteredOnViewer, PersonalCallback);
                break;
            case PlatformTypes.Daydream:
                break;
        }
    }

    // Updates the board's third entry, used for the friends callback
    private void UpdateFriends()
    {
        switch (GameControl.Platform.Type)
        {
            case PlatformTypes.GearVR:
                (GameControl.Platform as OculusBridge).GetLeaderboardEntries("Wands_Global_Rating", 10,
                    Oculus.Platform.LeaderboardFilterType.Friends, Oculus.Platform.LeaderboardStartAt.Top, FriendsCallback);
                break;
            case PlatformTypes.Daydream:
                break;
        }
    }
    #region Callbacks
    /// <summary>
    /// Score is cast to int for the shared entry type; rows keep the order the platform returned.
    /// </summary>
    private List<LeaderboardEntry> GetEntries(Oculus.Platform.Models.LeaderboardEntryList ovrEntries)
    {
        List<LeaderboardEntry> leaderboardEntries = new List<LeaderboardEntry>();

        for (int i = 0; i < ovrEntries.Count; i++)
        {
            Oculus.Platform.Models.LeaderboardEntry ovrEntry = ovrEntries[i];
            leaderboardEntries.Add(new LeaderboardEntry
            {
                Name = ovrEntry.User.OculusID,
                Rank = ovrEntry.Rank,
                Score = (int)ovrEntry.Score
            });
        }

        return leaderboardEntries;
    }

    private List<LeaderboardEntry> GetEntries(List<PlayGames.LeaderboardGPGS> gvrEntries)
    {
        List<LeaderboardEntry> leaderboardEntries = new List<LeaderboardEntry>();

        for (int i = 0; i < gvrEntries.Count; i++)
        {
            PlayGames.LeaderboardGPGS gvrEntry = gvrEntries[i];
            leaderboardEntries.Add(new LeaderboardEntry
            {
                Name = gvrEntry.name,
                Rank = gvrEntry.rank,
                Score = gvrEntry.score
            });
        }

        return leaderboardEntries;
    }

    private void TopTenCallback(List<PlayGames.LeaderboardGPGS> gvrEntries)
    {
        // With no rows, the player's current "EL" property is submitted as a score, and the top
        // ten is requested again.
        if (gvrEntries == null || gvrEntries.Count == 0)
        {
            GameControl.Platform.WriteLeaderboardEntry((int)PlayerProperty.GetPlayerProperty("EL", PhotonNetwork.player));
            UpdateTopTen();
            return;
        }

        List<LeaderboardEntry> leaderboardEntries = GetEntries(gvrEntries);
        // Stored under key 0, the top-ten slot, matching the board index used below.
        m_entries.Add(0, leaderboardEntries);

        if (GameControl.InWorkshop)
        {
            UI_Blackboard.Instance.WriteToBoard(0, leaderboardEntries);
        }

        HasUpdated = true;
    }

    /// <summary>
    /// Unlike the Play Games overload, this one does not set HasUpdated; on error it only logs.
    /// </summary>
    private void TopTenCallback(Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList> msg)
    {
        if (!msg.IsError)
        {
            List<LeaderboardEntry> leaderboardEntries = GetEntries(msg.Data);
            m_entries.Add(0, leaderboardEntries);

            if (GameControl.InWorkshop)
            {
                UI_Blackboard.Instance.WriteToBoard(0, leaderboardEntries);
            }
        }
        else
        {
            Oculus.Platform.Models.Error error = msg.GetError();
            GameControl.Instance.PrintDebug(string.Format("Leaderboad fetch error: {0}", error.Message));
        }
    }

    private void PersonalCallback(Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList> msg)
    {
        if (!msg.IsError)
        {
            List<LeaderboardEntry> leaderboardEntries = GetEntries(msg.Data);

            m_entries.Add(1, leaderboardEntries);
            // The personal rows are also passed to GameControl for the player's rating.
            GameControl.Instance.UpdateELO(msg.Data, false);
            if (GameControl.InWorkshop)
            {
                UI_Blackboard.Instance.WriteToBoard(1, leaderboardEntries);
            }

            // The friends request starts only after a successful personal fetch, so key 2 is
            // filled only when key 1 is.
            UpdateFriends();
        }
        else
        {
            // Check if the account is registered on the leaderboard
            Oculus.Platform.Models.Error error = msg.GetError();
            // An unranked account is given an entry from its current "EL" property and the
            // placement request is made again, so the next callback should find the user.
            if (error.Message.Contains("not yet ranked"))
            {
                GameControl.Platform.WriteLeaderboardEntry((int)PlayerProperty.GetPlayerProperty("EL", PhotonNetwork.player));
                UpdateUserPlacement();
            }
            else
            {
                GameControl.Instance.PrintDebug(string.Format("Leaderboad fetch error: {0}", error.Message));
            }
        }

        // Set on both paths, including the retry above, so HasUpdated can be true before the
        // retried placement arrives.
        HasUpdated = true;
    }

    private void FriendsCallback(Oculus.Platform.Message<Oculus.Platform.Models.LeaderboardEntryList> msg)
    {
        if (!msg.IsError)
        {
            List<LeaderboardEntry> leaderboardEntries = GetEntries(msg.Data);

            // Key 2 is the friends slot, matching the third blackboard row.
            m_entries.Add(2, leaderboardEntries);
            if (GameControl.InWorkshop)
            {
                UI_Blackboard.Instance.WriteToBoard(2, leaderboardEntries);
            }
        }
        else
        {
            Oculus.Platform.Models.Error error = msg.GetError();
            GameControl.Instance.PrintDebug(string.Format("Leaderboad fetch error: {0}", error.Message));
        }
    }
    #endregion
}
