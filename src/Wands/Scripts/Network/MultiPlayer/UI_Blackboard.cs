/*
 * Fills a world-space board with three leaderboards and switches the board between two textures.
 * Each time the scene named Workshop loads, RetrieveTypos groups the text components under each
 * holder into name/score row pairs, ClearLeaderboards blanks them and hides the marker lines, and
 * WriteToBoard writes the entries held by GameControl's leaderboards. The three row lists
 * m_global, m_user and m_friends are filled once and reused after that, so rows must be collected
 * before clearing or writing. ToggleBlackboard swaps between texture 0 and texture 1 and shows
 * either the account line or the leaderboard group; on Daydream it always keeps texture 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections.Generic;
using System.Linq;

public class UI_Blackboard : MonoSingleton<UI_Blackboard>
{
    #region PUBLIC PROPERTIES
    /// <summary>
    /// Glyph advances and kerning are multiplied by SIZE, and CHAR_SPACING is added for each
    /// measured character. A row whose measured width plus 0.046 exceeds WORD_WRAP is truncated.
    /// </summary>
    const float SIZE = 0.5f;
    const float CHAR_SPACING = 0.005f;
    const float WORD_WRAP = 0.57f;

    public TypogenicFont m_font;

    public Renderer m_blackboard;
    public BtnBlackboard m_toggleBtn;
    public TypogenicText m_accountID;
    public TypogenicText m_gameVersion;
    /// <summary>
    /// Index 0 is the texture for the tutorial/account view and index 1 is the leaderboard view.
    /// ToggleBlackboard() tells which one is showing by comparing against index 0.
    /// </summary>
    public Texture[] m_textures;

    [Header("Leaderboards")]
    public GameObject m_leaderboardsParent;
    /// <summary>
    /// Holders 0, 1 and 2 feed the global, user and friends rows. Each holder needs at least 20
    /// text children, which are read in pairs.
    /// </summary>
    public Transform[] m_holders;
    /// <summary>
    /// One marker per board, indexed like the holders. It is moved to the row of the local account
    /// and hidden otherwise.
    /// </summary>
    public Transform[] m_lineParents;
    #endregion //PUBLIC PROPERTIES

    #region PRIVATE PROPERTIES
    /// <summary>
    /// Each element is a {name, score} pair for one row, with ten rows per board.
    /// </summary>
    private List<TypogenicText[]> m_global = new List<TypogenicText[]>();
    private List<TypogenicText[]> m_user = new List<TypogenicText[]>();
    private List<TypogenicText[]> m_friends = new List<TypogenicText[]>();
    #endregion //PRIVATE PROPERTIES

    #region INITIALIZE / DESTRUCT
    /// <summary>
    /// The subscription follows the enable state, so SceneLoaded only runs while this component is
    /// active.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += SceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }
    #endregion //INITIALIZE / DESTRUCT

    #region MAIN
    private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if (!scene.name.Equals("Workshop"))
            return;

        RetrieveTypos();
        ClearLeaderboards();

        Dictionary<int, List<WandsLeaderboards.LeaderboardEntry>> entries = GameControl.Instance.Leaderboards.Entries;

        // On Daydream no entries are written. The toggle button is hidden when there are no
        // entries, because only the tutorial texture can be shown there.
        if (GameControl.Platform.Type == PlatformTypes.Daydream)
        {
            if (entries == null || entries.Count == 0)
            {   // Only Blackboard is available
                if (m_toggleBtn != null)
                {   // Don't show blackboard button
                    m_toggleBtn.gameObject.SetActive(false);
                }
            }
        }
        else
        {   // Add leaderboards (assume already up to date)
            if (entries == null || entries.Count == 0)
                return;

            // The board index is the entry's position in dictionary enumeration, not its key. The
            // first pair goes to board 0 (global), the second to board 1, and so on.
            for (int i = 0; i < entries.Count; i++)
                WriteToBoard(i, entries.ElementAt(i).Value);
        }
    }
    #endregion //MAIN

    #region PUBLIC METHODS
    private void Start()
    {
        UpdateAccountID(GameControl.Platform.AccountID);

        // Update game version if it exists
        if (m_gameVersion != null)
            m_gameVersion.Text = string.Format("Game version: {0}", "1.1.02");
    }

    public void UpdateAccountID(string id)
    {
        if (m_accountID == null)
            return;

        m_accountID.Text = "Wielder: " + id;
    }

    public void ToggleBlackboard()
    {
        // Passes true when anything but texture 0 is showing, which moves the board to texture 0.
        // Passes false when texture 0 is showing, which moves it to texture 1.
        ToggleBlackboard(m_blackboard.material.mainTexture != m_textures[0]);
    }

    public void ToggleBlackboard(bool tutorialEnabled)
    {
        if (GameControl.Platform.Type == PlatformTypes.Daydream)
            tutorialEnabled = true;

        // true selects texture 0, hides the leaderboard group and shows the account line; false
        // does the opposite.
        ChangeTexture(tutorialEnabled ? 0 : 1);

        if (m_leaderboardsParent != null)
            m_leaderboardsParent.SetActive(!tutorialEnabled);

        if (m_toggleBtn != null)
            m_toggleBtn.ToggleText(tutorialEnabled);

        if (m_accountID != null)
            m_accountID.gameObject.SetActive(tutorialEnabled);
    }
    #endregion //PUBLIC METHODS

    #region TYPOS
    /// <summary>
    /// Gets all typogenic texts and puts them in pairs.
    /// Only adds new pairs, doesn't overwrite existing entries
    /// </summary>
    private void RetrieveTypos()
    {
        // Rows are collected only while at least one list is empty. Once all three are filled,
        // later scene loads reuse them.
        if (m_global.Count != 0 && m_user.Count != 0 && m_friends.Count != 0)
            return;

        for (int i = 0; i < m_holders.Length; i++)
        {
            TypogenicText[] txts = m_holders[i].GetComponentsInChildren<TypogenicText>();
            TypogenicText left = null;
            TypogenicText right = null;

            List<TypogenicText[]> temp = new List<TypogenicText[]>();

            // Divide texts into pairs
            for (int j = 0; j < 10; j++)
            {
                // Row j takes texts 2j and 2j+1, so row 0 uses texts 0 and 1 and row 9 uses texts
                // 18 and 19.
                left = txts[j + (j * 1)];
                right = txts[j + 1 + (j * 1)];
                temp.Add(new TypogenicText[] { left, right });
            }

            // Holders beyond index 2 are read, but their rows are discarded.
            switch (i)
            {
                case 0: m_global.AddRange(temp); break;
                case 1: m_user.AddRange(temp); break;
                case 2: m_friends.AddRange(temp); break;
            }
        }
    }

    /// <summary>
    /// Blanks out all typogenic texts
    /// </summary>
    private void ClearLeaderboards()
    {
        // Update global typogenic texts
        for (int i = 0; i < m_global.Count; i++)
            for (int j = 0; j < m_global[i].Length; j++)
                m_global[i][j].Text = string.Empty;

        // Update local typogenic texts
        for (int i = 0; i < m_user.Count; i++)
            for (int j = 0; j < m_user[i].Length; j++)
                m_user[i][j].Text = string.Empty;

        // Update friends typogenic texts
        for (int i = 0; i < m_friends.Count; i++)
            for (int j = 0; j < m_friends[i].Length; j++)
                m_friends[i][j].Text = string.Empty;

        // Marker lines stay hidden until WriteToBoard finds the local account on a board.
        for (int i = 0; i < m_lineParents.Length; i++)
            m_lineParents[i].gameObject.SetActive(false);
    }
    #endregion //TYPOS

    #region TEXTS
    /// <summary>
    /// Updates board's texture corresponding to given index
    /// </summary>
    private void ChangeTexture(int txtIndex)
    {
        // An index outside the texture array leaves the current texture in place.
        if (m_blackboard == null || m_textures == null || m_textures.Length <= txtIndex)
            return;

        m_blackboard.material.mainTexture = m_textures[txtIndex];
    }

    /// <summary>
    /// Displays given lines to the blackboard using the given board index.
    /// 0 = global, 1 = user, 2 = friends
    /// </summary>
    public void WriteToBoard(int boardIndex, List<WandsLeaderboards.LeaderboardEntry> entries)
    {
        if (entries == null || entries.Count == 0)
            return;

        // Copies only the row references, so the stored lists are not changed here. An unknown
        // boardIndex leaves the copy empty, and the method returns below.
        List<TypogenicText[]> board = new List<TypogenicText[]>();
        switch (boardIndex)
        {   // Set board to be updated
            case 0: board.AddRange(m_global); break;
            case 1: board.AddRange(m_user); break;
            case 2: board.AddRange(m_friends); break;
        }

        if (board.Count == 0)
            return;

        // The marker is hidden first, so a board without the local account shows no marker.
        m_lineParents[boardIndex].gameObject.SetActive(false);

        // Write given entries to board
        for (int i = 0; i < entries.Count; i++)
        {
            TypogenicText[] pair = board[i];
            if (pair == null || pair.Length == 0)
                continue;

            TypogenicText txtLeft = board[i][0];
            string name = entries[i].Name;

            // The marker takes the local position of the row's parent transform, so it should
            // share a coordinate space with the row parents.
            if (name == GameControl.Platform.AccountID)
            {   // Move arrow
                m_lineParents[boardIndex].localPosition = txtLeft.transform.parent.localPosition;
                m_lineParents[boardIndex].gameObject.SetActive(true);
            }

            string str = string.Format("{0}. {1}", entries[i].Rank, name);
            // 0.046 is added as a fixed margin before the comparison with WORD_WRAP (0.57).
            float stringWidth = 0.046f + GetStringWidth(str);  // Manually calculate width

            // Write left value
            txtLeft.Text = str;

            if (stringWidth > WORD_WRAP)
            {   // Extremely long string, clamp length
                // Clamp returns 12 when the string has at least 14 characters and Length-2
                // otherwise. For example, "12. LongPlayerName" becomes "12. LongPlay...".
                txtLeft.Text = string.Format("{0}...", str.Substring(0, Mathf.Clamp(12, 12, str.Length - 2)));
            }

            // Write right value
            board[i][1].Text = string.Format("{0}", entries[i].Score);
        }
    }

    /// <summary>
    /// Sumes the widths the chars in the given string
    /// </summary>
    private float GetStringWidth(string str)
    {
        // cp holds the previously measured glyph, so the kerning between adjacent glyphs can be
        // looked up.
        TGlyph cp = null;
        bool hasSlashPrefix = false;
        float cpWidth = 0;

        foreach (char c in str)
        {
            int i = c;

            // A backslash followed by a digit is skipped together with the digit. After a
            // backslash, a non-digit is measured normally.
            if (hasSlashPrefix)
            {   // Skip next char (colour)?
                hasSlashPrefix = false;
                if (i >= '0' && i <= '9')
                    continue;
            }

            else if (i == '\\')
            { // Escape prefix
                hasSlashPrefix = true;
                continue;
            }

            var chInfo = m_font.Glyphs.Get(i);
            // Characters missing from the font add no width and leave cp unchanged, so kerning is
            // then taken from the last glyph that was found.
            if (chInfo == null)
                continue;

            float kern = 0f;

            if (cp != null)
                kern = cp.GetKerning(i) * SIZE;

            // Example: two glyphs with xAdvance 0.1 and no kerning give (0.1*0.5 + 0.005) * 2 =
            // 0.11.
            cpWidth += chInfo.xAdvance * SIZE + CHAR_SPACING + kern;
            cp = chInfo;
        }

        return cpWidth;
    }
    #endregion //TEXT
}
