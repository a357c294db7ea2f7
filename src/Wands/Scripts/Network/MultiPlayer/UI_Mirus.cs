/*
 * Drives the multiplayer menu on the mirror: a status message that can hide itself after a delay,
 * option menus of which at most one is visible, a timed fade-in of the main menu buttons, and a
 * private-match list. SetMirrorUIActive is the entry point; it caches the main menu's buttons and
 * starts ActivateMirrorUI, which fades them in. UpdateFriendsList runs UpdatePrivateMatches, which
 * clears the Friends dictionary (filled through AddFriend), waits on the network while animating a
 * search message, and then pages the results into join buttons through ScrollFriendList. Start
 * must run first, because it prepares the search messages and collects those join buttons.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System.Linq;
using System;

using TangentMirrors;

public class UI_Mirus : MonoSingleton<UI_Mirus>
{
    public TypogenicText m_mirrorInfoMsg;
    public BtnMirrorError m_btnMirrorError;

    public TypogenicText[] m_mirusOptionMenus;
    public BtnMirrorOptions m_duelFriendBtn;
    public TypogenicText m_levelSelectOptions;
    public TypogenicText m_matchSelectOptions;

    /// <summary>
    /// Cached on the first enable from the first option menu, and used as the target of the fade in
    /// ActivateMirrorUI.
    /// </summary>
    private Renderer m_mainMenuHeader;
    private BtnMirrorOptions[] m_mainMenuBtns;

    /// <summary>
    /// Filled in Start with the join buttons found under m_matchSelectOptions. These act as the
    /// visible rows of the friends list.
    /// </summary>
    public List<BtnJoinMatch> m_joinMatchBtns = new List<BtnJoinMatch>();
    /// <summary>
    /// Indices 0 to 2 are the animated search text, and index 3 is shown when nothing was found.
    /// </summary>
    private string[] m_privateSearchMsg;

    /// <summary>
    /// Index in Friends of the entry shown on the first join button.
    /// </summary>
    public int StartIndex { get; private set; }
    public Dictionary<string, FriendInfo> Friends { get; private set; }

    /// <summary>
    /// Null when there is no NetworkMain instance or when that instance is not a NetworkCrib.
    /// </summary>
    private NetworkCrib Network { get { return NetworkMain.Instance != null ? NetworkMain.Instance as NetworkCrib : null; } }

    #region Initialize / Destruct
    private void OnEnable()
    {
        Mirror.onStartMatch += OnMatchStart;
    }

    private void OnDisable()
    {
        Mirror.onStartMatch -= OnMatchStart;
    }
    #endregion

    #region Event Delegates
    /// <summary>
    /// Shows the text for the default 5 seconds.
    /// </summary>
    private void OnMatchStart(JoinStates joinState, Levels selectedLevel)
    {
        WriteMirrorMessage("Joining match");
    }
    #endregion //Event Delegates

    private void Start()
    {
        if (m_mirrorInfoMsg != null)
            m_mirrorInfoMsg.gameObject.SetActive(false);
        SetMirrorOptionsActive(-1);

        if (m_levelSelectOptions != null)
            m_levelSelectOptions.gameObject.SetActive(false);
        // Collect the join buttons for private matches
        if (m_matchSelectOptions != null)
        {
            var btns = m_matchSelectOptions.GetComponentsInChildren<InteractBtn>(true);
            for (int i = 0; i < btns.Length; i++)
            {
                // Start is called on each button before its object is deactivated, since Unity
                // does not run Start on inactive objects.
                btns[i].Start();
                if (btns[i] is BtnJoinMatch)
                {   // Save this button to be used later
                    m_joinMatchBtns.Add(btns[i] as BtnJoinMatch);
                    btns[i].gameObject.SetActive(false);
                }
            }
            m_matchSelectOptions.gameObject.SetActive(false);
        }

        bool isGearVR = GameControl.Platform.Type == PlatformTypes.GearVR;
        m_privateSearchMsg = new string[]
        {
            isGearVR ? "Updating friends list." : "Updating private matches.",
            isGearVR ? "Updating friends list.." : "Updating private matches..",
            isGearVR ? "Updating friends list..." : "Updating private matches...",
            isGearVR ? "No friendly matches found" : "No private matches found"
        };
    }

    /// <summary>
    /// Main entry function to display/hide multiplayer related UI.
    /// </summary>
    public void SetMirrorUIActive(bool enable)
    {
        // The string overload only stops coroutines started by name. Stopping first keeps two
        // fades from running at once on repeated calls.
        StopCoroutine("ActivateMirrorUI");

        if (enable)
        {
            // Without an account ID, the first call only enables the error button and returns. A
            // call made while that button is already interactable continues on the normal path.
            if (string.IsNullOrEmpty(GameControl.Platform.AccountID) && m_btnMirrorError != null && !m_btnMirrorError.IsInteractable)
            {
                m_btnMirrorError.SetInteractable(true);
                return;
            }

            // A time of -1 keeps the message until it is replaced. When the network version
            // matches, the empty string clears any earlier message.
            WriteMirrorMessage(-1f, ((enable && !NetworkMain.IsCorrectNetworkVersion ? NetworkMain.Instance.NETWORK_VERSION_MSG : string.Empty)));
            // The header and buttons come from the first option menu and are fetched once. If none
            // are found, nothing is shown.
            if (m_mainMenuBtns == null || m_mainMenuBtns.Length == 0)
            {
                // Retrieve mirror UI blocks
                m_mainMenuHeader = m_mirusOptionMenus[0].GetComponent<Renderer>();
                m_mainMenuBtns = m_mainMenuHeader.GetComponentsInChildren<BtnMirrorOptions>();

                if (m_mainMenuBtns == null || m_mainMenuBtns.Length == 0)
                    return;
            }

            // The friend duel button is hidden in showcase builds, and in non-test builds when
            // there is no account ID.
            if (NetworkMain.IsShowcaseBuild || (!NetworkMain.IsTestBuild && string.IsNullOrEmpty(GameControl.Platform.AccountID)))
                m_duelFriendBtn.SetActive(false);
            else m_duelFriendBtn.SetActive(true);

            StartCoroutine("ActivateMirrorUI");
        }
        else
        {
            SetMirrorOptionsActive(-1);
            WriteMirrorMessage(-1f, new string[] { string.Empty });
            if (m_btnMirrorError != null)
                m_btnMirrorError.SetInteractable(false);
        }
    }

    /// <summary>
    /// Reads each button's shader colour, sets its alpha to the target 0.7529412 and blocks input.
    /// It then waits one second, shows menu 0 and fades alpha from 0 to that target. The header
    /// reuses button 0's colour. Input is re-enabled only after the fade completes.
    /// </summary>
    private IEnumerator ActivateMirrorUI()
    {
        // Get start colours
        Color[] startColors = new Color[m_mainMenuBtns.Length];
        for (int i = 0; i < m_mainMenuBtns.Length; i++)
        {
            m_mainMenuBtns[i].Start();
            startColors[i] = m_mainMenuBtns[i].m_affectedMesh.material.GetColor("_GlobalMultiplierColor");
            startColors[i].a = 0.7529412f;
            m_mainMenuBtns[i].SetInteractable(false);
        }

        // Calculate total change in value
        float endAlpha = startColors[0].a;

        // Calculate the amount of time since we began lerping.
        float currentTime = 0f;

        WaitForSeconds wait = new WaitForSeconds(1f);
        yield return wait;

        SetMirrorOptionsActive(0);

        // currentTime grows by half of deltaTime per frame, so the fade takes about 2 seconds; at
        // 60 fps that is about 120 frames.
        while (currentTime < 1f)
        {
            // Calculate how far through we are
            currentTime += Time.deltaTime / 2f;

            for (int i = 0; i < m_mainMenuBtns.Length; i++)
            {
                // Lerp!
                startColors[i].a = Mathf.Lerp(0f, endAlpha, currentTime);
                m_mainMenuBtns[i].m_affectedMesh.material.SetColor("_GlobalMultiplierColor", startColors[i]);
            }

            m_mainMenuHeader.material.SetColor("_GlobalMultiplierColor", startColors[0]);
            yield return null;
        }

        for (int i = 0; i < m_mainMenuBtns.Length; i++)
            m_mainMenuBtns[i].SetInteractable(true);
    }

    #region Show Mirrors Related Objects and messages

    /// <summary>
    /// Sets mirror option menus (create/join) active or hides them based on the enableIndex
    /// </summary>
    public void SetMirrorOptionsActive(int enableIndex)
    {
        // The level-select and match-select groups are hidden on every call. An index of -1
        // matches no menu, so it hides all of them.
        if (m_mirusOptionMenus == null || m_mirusOptionMenus.Length == 0)
            return;

        // Make sure these are hidden
        if (m_levelSelectOptions != null)
        {
            m_levelSelectOptions.gameObject.SetActive(false);
            InteractObject.SetIObjsActive(typeof(BtnLevelSelect), false);
        }

        if (m_matchSelectOptions != null)
        {
            m_matchSelectOptions.gameObject.SetActive(false);
            InteractObject.SetIObjsActive(typeof(BtnJoinMatch), false);
        }

        if (enableIndex == 0 && m_duelFriendBtn != null)
        {   // Show all buttons besides friend duels if on test/showcase/non-authorised client
            if (NetworkMain.IsShowcaseBuild || (!NetworkMain.IsTestBuild && string.IsNullOrEmpty(GameControl.Platform.AccountID)))
                m_duelFriendBtn.SetActive(false);
            else m_duelFriendBtn.SetActive(true);
        }

        for (int i = 0; i < m_mirusOptionMenus.Length; i++)
        {
            if (m_mirusOptionMenus[i] == null)
                continue;

            m_mirusOptionMenus[i].gameObject.SetActive(i == enableIndex);
        }
    }
    
    /// <summary>
    /// Uses a 5 second display time.
    /// </summary>
    public void WriteMirrorMessage(params string[] msg)
    {
        WriteMirrorMessage(5f, msg);
    }

    /// <summary>
    /// A negative time shows the message without scheduling a hide. An empty first element clears
    /// and hides the text and cancels a pending hide.
    /// </summary>
    public void WriteMirrorMessage(float time, params string[] msg)
    {
        if (m_mirrorInfoMsg == null)
            return;
        
        if (msg == null || msg.Length == 0 || string.IsNullOrEmpty(msg[0]))
        {
            StopCoroutine("DeActivateMessage");
            m_mirrorInfoMsg.Text = string.Empty;
            if (m_mirrorInfoMsg.gameObject.activeSelf)
                m_mirrorInfoMsg.gameObject.SetActive(false);
        } 
        else 
        {
            m_mirrorInfoMsg.Text = msg[0];
            // Extra elements go on their own lines; ("A","B","C") becomes "A\nB\nC" with no
            // trailing newline.
            if (msg.Length > 1)
            {
                m_mirrorInfoMsg.Text += "\n";
                for (int i = 1; i < msg.Length; i++)
                {
                    m_mirrorInfoMsg.Text += msg[i];
                    if (i < msg.Length - 1)
                        m_mirrorInfoMsg.Text += "\n";
                }
            }

            m_mirrorInfoMsg.gameObject.SetActive(true);
            if (time >= 0f)
            {
                // Restarting resets the countdown, so the newest message gets the full time.
                StopCoroutine("DeActivateMessage");
                StartCoroutine("DeActivateMessage", time);
            }
        }
    }

    private IEnumerator DeActivateMessage(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        m_mirrorInfoMsg.Text = string.Empty;
        m_mirrorInfoMsg.gameObject.SetActive(false);
    }
    #endregion

    #region Private Matches
    public void ClearFriends()
    {
        Friends = new Dictionary<string, FriendInfo>();
    }

    /// <summary>
    /// The level name comes from the room property "R0", with a default name when roomInfo is null,
    /// and the platform from "R4" cast through int. An entry for a known userId is replaced, so
    /// each user keeps one room.
    /// </summary>
    public void AddFriend(string userId, CloudRegionCode region, RoomInfo roomInfo)
    {
        if (Friends == null)
            ClearFriends();

        // Decode level name
        string lvlName = roomInfo != null ? (string)roomInfo.customProperties["R0"] : "AspisPrison";
        PlatformTypes refPlatform = (PlatformTypes)(int)roomInfo.customProperties["R4"];

        if (string.IsNullOrEmpty(userId))
            return;

        if (Friends.ContainsKey(userId))
        {
            Friends[userId] = new FriendInfo() { rg = region, platform = refPlatform, lvl = lvlName, room = roomInfo.name };
        }
        else
        {
            Friends.Add(userId, new FriendInfo() { rg = region, platform = refPlatform, lvl = lvlName, room = roomInfo.name });
        }
    }

    /// <summary>
    /// An addOn of 0 resets StartIndex to 0; any other value shifts it and clamps the result to
    /// 0..Count-1. For example, with 5 friends, StartIndex 3 and addOn 2, it becomes 4. Each join
    /// button then takes the next entry in enumeration order, and buttons past the end get a blank
    /// entry. The method returns false when there are no friends, or when StartIndex and the button
    /// count are both zero.
    /// </summary>
    public bool ScrollFriendList(int addOn)
    {
        if (Friends == null || Friends.Count == 0)
        {
            return false;
        }

        // Scroll list
        StartIndex = Mathf.Clamp(addOn != 0 ? StartIndex += addOn : 0, 0, Friends.Count - 1);

        // Update your friends list
        int index = StartIndex;
        for (int i = 0; i < m_joinMatchBtns.Count; i++)
        {
            KeyValuePair<string, FriendInfo> entry =
                index < Friends.Count ? Friends.ElementAt(index)
                : new KeyValuePair<string, FriendInfo>(string.Empty, new FriendInfo() { rg = CloudRegionCode.none, lvl = string.Empty, room = string.Empty });
            m_joinMatchBtns[i].SetUserInfo(entry.Key, entry.Value.rg, entry.Value.platform, entry.Value.lvl, entry.Value.room);
            index++;
        }

        return index > 0;
    }

    /// <summary>
    /// Returns the first join button whose object is inactive, building the list from the
    /// match-select children if it is null.
    /// </summary>
    private bool GetAvailableBtn(out BtnJoinMatch btn)
    {
        btn = null;

        if (m_matchSelectOptions == null)
            return false;

        if (m_joinMatchBtns == null)
        {
            m_joinMatchBtns = new List<BtnJoinMatch>();
            m_joinMatchBtns.AddRange(m_matchSelectOptions.GetComponentsInChildren<BtnJoinMatch>(true));
        }

        // Find an unused button
        foreach(BtnJoinMatch joinMatchBtn in m_joinMatchBtns)
        {
            if(joinMatchBtn.gameObject.activeSelf)
                continue;

            btn = joinMatchBtn;
            break;
        }

        return btn != null;
    }
    #endregion

    #region Multiplayer Network Updates
    /// <summary>
    /// Restarts the refresh, so only one UpdatePrivateMatches loop runs at a time.
    /// </summary>
    public void UpdateFriendsList()
    {
        if (Network == null)
            return;

        StopCoroutine("UpdatePrivateMatches");
        StartCoroutine("UpdatePrivateMatches");
    }

    private IEnumerator UpdatePrivateMatches()
    {
        WaitForSeconds msgWait = new WaitForSeconds(0.45f);
        // Option buttons stay blocked until results arrive, so the menu cannot change during a
        // refresh.
        InteractObject.SetIObjsActive(typeof(BtnMirrorOptions), false);

        // Stop if there is no network
        if (Network == null)
            yield break;

        // Clear any previous results
        ClearFriends();

        // Get names of logged in friends
        GameControl.Platform.GetLoggedInFriends();

        // Update the list of rooms
        Network.UpdatePrivateMatches();

        // Wait until it's done
        while (!Network.m_friendListUpdated)
        {
            WriteMirrorMessage(m_privateSearchMsg[0]);
            yield return msgWait;

            WriteMirrorMessage(m_privateSearchMsg[1]);
            yield return msgWait;

            WriteMirrorMessage(m_privateSearchMsg[2]);
            yield return msgWait;

            yield return null;
        }

        // Runs after the wait, so the join buttons show the first page of the fresh results.
        ScrollFriendList(0);    // Force-update friends list to reset as well
        InteractObject.SetIObjsActive(typeof(BtnMirrorOptions), true);

        // Show results
        if (Friends == null || Friends.Count == 0)
            WriteMirrorMessage(m_privateSearchMsg[3]);
        else
        {
            // With results, the option menus are hidden and the match-select group is shown in
            // their place.
            WriteMirrorMessage(string.Format("{0} matches found", Friends.Count));

            SetMirrorOptionsActive(-1);
            if (m_matchSelectOptions != null)
                m_matchSelectOptions.gameObject.SetActive(true);
        }
    }
    #endregion //Multiplayer Network Updates

    #region Structures
    /// <summary>
    /// Per-user data that ScrollFriendList passes to BtnJoinMatch.SetUserInfo: the cloud region,
    /// source platform, level name and room name.
    /// </summary>
    public struct FriendInfo
    {
        public CloudRegionCode rg;
        public PlatformTypes platform;
        public string lvl;
        public string room;
    }
    #endregion
}
