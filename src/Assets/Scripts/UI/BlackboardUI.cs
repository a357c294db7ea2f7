/*
 * Drives a scene blackboard that switches between menus and shows leaderboard rows.
 * ToggleBlackboard records the state, picks a board texture for the state's group, and activates
 * the one menu whose array index equals the state's integer value. Entering Leaderboards also asks
 * WriteToBoard to redraw the user board. On each scene load, SceneLoaded gathers the name/score
 * text pairs once, clears every row and line marker, and replays every leaderboard already loaded.
 * Later results arrive through the OnLeaderboardLoaded event. WriteToBoard fills rows in entry
 * order, moves a line marker onto the local player's row, and swaps in season-winner objects while
 * the season is locked.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using Assets.Scripts.Platform;
using TMPro;

namespace Assets.Scripts.UI
{
    public class BlackboardUI : MonoSingleton<BlackboardUI>
    {
        /// <summary>
        /// Indexed by the integer value of BlackboardState: ToggleBlackboard activates only the
        /// entry at (int)newState, and WriteToBoard reads element 2 for the season-lock title and
        /// its second text child.
        /// </summary>
        [SerializeField]
        private GameObject[] m_blackboardMenus;

        /// <summary>
        /// Renderer whose material texture ChangeTexture replaces; when it or m_textures is null,
        /// texture changes are skipped.
        /// </summary>
        [SerializeField]
        private Renderer m_blackboard;

        /// <summary>
        /// Index 0 serves News, Profile and Credits, index 1 serves Tutorial, and index 2 serves
        /// Leaderboards and Options. Indices past the end clamp to the last texture.
        /// </summary>
        [SerializeField]
        private Texture[] m_textures;

        #region Strings
        // Leaderboards
        [Header("Leaderboards")]

        [SerializeField]
        private GameObject m_userLockedDisplay;

        /// <summary>
        /// The holders of all of the player names and scores.
        /// </summary>
        [SerializeField]
        private GameObject[] m_holders;

        /// <summary>
        /// The player's line parents.
        /// </summary>
        [SerializeField]
        private Transform[] m_lineParents;
        #endregion

        /// <summary>
        /// Activated on every WriteToBoard call made while the season is locked; nothing in this
        /// class deactivates them again.
        /// </summary>
        [SerializeField]
        private GameObject[] m_enableOnSeasonLock;

        /// <summary>
        /// Deactivated on every WriteToBoard call made while the season is locked.
        /// </summary>
        [SerializeField]
        private GameObject[] m_disableOnSeasonLock;

        /// <summary>
        /// Activated during a locked season only when the player has unlocked a rating.
        /// </summary>
        [SerializeField]
        private GameObject[] m_enableOnSeasonLockIfHasRating;

        #region Private Variables
        /// <summary>
        /// Ten name/score text pairs taken from holder 0 by RetrieveTextComponents; the
        /// RatingGlobal board is written into them.
        /// </summary>
        private List<TextMeshPro[]> m_global = new List<TextMeshPro[]>();
        /// <summary>
        /// Ten name/score text pairs taken from holder 1; the RatingUser board is written into them
        /// when the player has an unlocked rating.
        /// </summary>
        private List<TextMeshPro[]> m_user = new List<TextMeshPro[]>();
        private int m_playerHighestRating;
        #endregion
        #region Properties
        /// <summary>
        /// Assigned before the texture switch, so a state that makes ToggleBlackboard throw is
        /// still stored here.
        /// </summary>
        public BlackboardState CurrentState { get; private set; }
        #endregion

        #region Behaviors
        /// <summary>
        /// Paired with OnDisable, so a disabled board receives neither scene loads nor leaderboard
        /// updates.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += SceneLoaded;
            WandsLeaderboards.OnLeaderboardLoaded += LeaderboardLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            WandsLeaderboards.OnLeaderboardLoaded -= LeaderboardLoaded;
        }

        /// <summary>
        /// Reads this type's list from the shared Leaderboards.Entries dictionary. A null or empty
        /// list leaves whatever text the board already shows.
        /// </summary>
        private void LeaderboardLoaded(LeaderboardType leaderboardType)
        {
            List<LeaderboardEntry> leaderboardEntries = GameControl.Instance.Leaderboards.Entries[leaderboardType];

            if (leaderboardEntries == null || leaderboardEntries.Count == 0)
                return;

            WriteToBoard(leaderboardType, leaderboardEntries);
        }

        /// <summary>
        /// RetrieveTextComponents must run before ClearLeaderboards, because clearing walks the
        /// cached text lists and would do nothing on the first load otherwise.
        /// </summary>
        private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            RetrieveTextComponents();
            ClearLeaderboards();

            // Entries is null before any leaderboard has arrived; the board then stays cleared
            // until the event fires.
            if (GameControl.Instance.Leaderboards.Entries != null)
                foreach (LeaderboardType leaderboardType in GameControl.Instance.Leaderboards.Entries.Keys)
                    LeaderboardLoaded(leaderboardType);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// The state name is parsed case-insensitively, so "leaderboards" and "Leaderboards" select
        /// the same state.
        /// </summary>
        public void ToggleBlackboard(string newState)
        {
            object wbs = Enum.Parse(typeof(BlackboardState), newState, true);
            if (wbs == null)
                return;

            ToggleBlackboard((BlackboardState)wbs);
        }

        public void ToggleBlackboard(BlackboardState newState)
        {
            CurrentState = newState;

            switch (newState)
            {
                case BlackboardState.News:
                case BlackboardState.Profile:
                case BlackboardState.Credits:
                    ChangeTexture(0);
                    break;
                case BlackboardState.Tutorial:
                    ChangeTexture(1);
                    break;
                case BlackboardState.Leaderboards:
                case BlackboardState.Options:
                    ChangeTexture(2);
                    break;
                default:
                    // An unlisted state throws before any menu changes, so the previously active
                    // menu stays visible.
                    throw new NotImplementedException("BlackboardState not implemented yet: " + newState);
            }

            // Exactly one menu stays active when (int)newState is a valid index; a larger value
            // hides all menus.
            for (int i = 0; i < m_blackboardMenus.Length; i++)
            {
                if (i == (int)newState)
                {
                    m_blackboardMenus[i].SetActive(true);
                    continue;
                }
                m_blackboardMenus[i].SetActive(false);
            }
            
            if (newState == BlackboardState.Leaderboards)
            {
                // With null entries only the season-lock branch can act: a locked season switches
                // in the winner objects, and otherwise the call returns at the empty-entries check
                // without touching rows.
                WriteToBoard(LeaderboardType.RatingUser, null);
            }
        }
        #endregion

        /// <summary>
        /// Runs its search once, skipping it once both caches hold pairs. Each holder's TextMeshPro
        /// children are expected in order name, score, name, score, and so on for at least 20
        /// children. Row j takes children 2j and 2j+1, so row 3 uses children 6 and 7.
        /// </summary>
        private void RetrieveTextComponents()
        {
            if (m_global.Count > 0 && m_user.Count > 0)
                return;

            for (int i = 0; i < m_holders.Length; i++)
            {
                TextMeshPro[] txts = m_holders[i].GetComponentsInChildren<TextMeshPro>();
                List<TextMeshPro[]> data = new List<TextMeshPro[]>();

                for (int j = 0; j < 10; j++)
                {
                    TextMeshPro name = txts[j + j];
                    TextMeshPro score = txts[(j + 1) + j];
                    data.Add(new[] { name, score });
                }

                // Pairs from holders past index 1 are built but discarded.
                switch (i)
                {
                    case 0: //Global
                        m_global.AddRange(data);
                        break;
                    case 1: //User
                        m_user.AddRange(data);
                        break;
                }
            }
        }

        private void ChangeTexture(int txtIndex)
        {
            if (m_blackboard == null || m_textures == null)
                return;

            // With three textures, index 5 clamps to 2.
            txtIndex = Mathf.Clamp(txtIndex, 0, m_textures.Length - 1);
            m_blackboard.material.mainTexture = m_textures[txtIndex];
        }

        /// <summary>
        /// Applies the season-lock swap first, then picks the cached rows for the type. It hides
        /// that type's line marker and writes entry i into row i. The user board is drawn only for
        /// players with an unlocked rating; otherwise it shows the locked display.
        /// </summary>
        public void WriteToBoard(LeaderboardType leaderboardType, List<LeaderboardEntry> entries)
        {
            if (Season.SeasonControl.SeasonLocked)
            {
                Transform locTxt = this.m_blackboardMenus[2].transform.GetChild(0);
                Transform gloTxt = this.m_blackboardMenus[2].transform.GetChild(1);

                // The first child switches to the season-winners localization term and the second
                // child's renderer is hidden.
                locTxt.GetComponent<I2.Loc.Localize>().SetTerm("Workshop/Blackboard/SeasonWinners");
                gloTxt.GetComponent<Renderer>().enabled = false;

                foreach (GameObject go in m_enableOnSeasonLock)
                    go.SetActive(true);

                foreach (GameObject go in m_disableOnSeasonLock)
                    go.SetActive(false);

                if (GameControl.Instance.Player.HasUnlockedRating)
                    foreach (GameObject go in m_enableOnSeasonLockIfHasRating)
                        go.SetActive(true);

                // During a locked season the user board is never written; only other types go on
                // to the row-filling code.
                if (leaderboardType == LeaderboardType.RatingUser)
                    return;
            }

            if (entries == null || entries.Count == 0)
                return;
            
            // Stays empty for any type other than RatingGlobal or an unlocked RatingUser, which
            // ends the call at the count check below.
            List<TextMeshPro[]> _newboard = new List<TextMeshPro[]>();
            switch (leaderboardType)
            {
                case LeaderboardType.RatingGlobal:
                    _newboard.AddRange(m_global);
                    break;
                case LeaderboardType.RatingUser:
                    if (GameControl.Instance.Player.HasUnlockedRating)
                    {
                        _newboard.AddRange(m_user);

                        if (m_userLockedDisplay != null)
                            m_userLockedDisplay.gameObject.SetActive(false);
                    }
                    else if (!Season.SeasonControl.SeasonLocked)
                    {
                        // Without an unlocked rating, the user board shows the locked display
                        // instead of rows.
                        if (m_userLockedDisplay != null)
                            m_userLockedDisplay.gameObject.SetActive(true);

                        return;
                    }
                    break;
            }

            if (_newboard.Count == 0)
                return;

            //Reset Line parents
            int index = (int)leaderboardType;
            // Hidden first, so the marker reappears only if a written row matches the local
            // player.
            m_lineParents[index].gameObject.SetActive(false);

            for (int i = 0; i < entries.Count; i++)
            {
                TextMeshPro[] txt = _newboard[i];

                if (txt == null || txt.Length == 0)
                    continue;

                TextMeshPro nameText = _newboard[i][0];
                string name = entries[i].Name;
                int score = entries[i].Score;
                int rank = entries[i].Rank;

                // A zero or negative score counts as unused: the score text is left empty and the
                // score's first child is shown instead.
                bool hasUsed = score > 0;

                // The local player's row is recognized only when the name equals the platform
                // account ID and both score and rank match the player's rating and rank. The
                // marker then moves to that row's parent position.
                if (name == GameControl.Instance.Platform.AccountID && 
                    score == GameControl.Instance.Player.Rating && 
                    rank == GameControl.Instance.Player.Rank)
                {
                    m_lineParents[index].localPosition = nameText.transform.parent.localPosition;
                    m_lineParents[index].gameObject.SetActive(true);

                    // On the player's own row, whether the score shows depends on the unlocked
                    // rating rather than on the score value.
                    hasUsed = GameControl.Instance.Player.HasUnlockedRating;
                }

                // Rank 4 with name X is written as "4. X".
                string _name = string.Format("{0}. {1}", rank, name);
                nameText.text = _name;
                _newboard[i][1].text = hasUsed ? score.ToString() : string.Empty;
                // The score text's first child is visible exactly when the score is hidden.
                _newboard[i][1].transform.GetChild(0).gameObject.SetActive(!hasUsed);
            }
        }

        /// <summary>
        /// Empties every cached text and hides the child under each score text (pair index 1). It
        /// also hides every line marker, so each scene starts with blank boards.
        /// </summary>
        private void ClearLeaderboards()
        {
            for (int i = 0; i < m_global.Count; i++)
                for (int j = 0; j < m_global[i].Length; j++)
                {
                    m_global[i][j].text = string.Empty;

                    if (j == 1)
                        m_global[i][j].transform.GetChild(0).gameObject.SetActive(false);
                }

            for (int i = 0; i < m_user.Count; i++)
                for (int j = 0; j < m_user[i].Length; j++)
                {
                    m_user[i][j].text = string.Empty;

                    if (j == 1)
                        m_user[i][j].transform.GetChild(0).gameObject.SetActive(false);
                }

            for (int i = 0; i < m_lineParents.Length; i++)
                m_lineParents[i].gameObject.SetActive(false);
        }
    }
}
