/*
 * Drives the mirror's match-selection buttons. Each instance has a join state and a basic button
 * type, and a primary press first clears the mirror message and then acts according to the button
 * type. Normal buttons set the mirror's join state and then do one of four things: open a
 * sub-menu, refresh the friends list, start the practice level, or run HoldUntilConnected. That
 * coroutine connects to the network, animates a "Connecting" message until the lobby is joined,
 * and then opens ranked or host-duel level selection. Back and Join buttons step back one menu.
 * The two paging buttons scroll the friends list three at a time, and Update rechecks whether they
 * can be pressed every frame.
 */
using UnityEngine;

public class BtnMirrorOptions : InteractBtn
{
    public JoinStates m_joinState;

    public override void Start()
    {
        base.Start();

        // Start adjusts the label for each join state. For HostPvt, only the button whose parent
        // name contains "1" is relabelled. For JoinPvt, the label is written to the grandparent's
        // text component rather than this button's own.
        switch (m_joinState)
        {
            case JoinStates.HostPvt:
                if (transform.parent.name.Contains("1"))
                {
                    m_text.Text = (GameControl.Platform.Type == PlatformTypes.Daydream) ? "Casual Duel" : "Duel Friend";
                }
                break;
            case JoinStates.JoinPvt:
                transform.parent.parent.GetComponent<TypogenicText>().Text = (GameControl.Platform.Type == PlatformTypes.Daydream) ? "Casual Duel" : "Duel Oculus Friends";
                break;
            case JoinStates.Practice:
                // The practice button is greyed out and disabled through SetActive when practice
                // is not enabled in GameControl.
                SetActive(GameControl.Instance.m_practiceEnabled);
                break;
        }
    }

    private void Update()
    {
        // Nothing runs unless the match-select options are showing and the friends list exists, so
        // the paging checks never read a null list.
        if (!MonoSingleton<UI_Mirus>.Instance.m_matchSelectOptions.gameObject.activeSelf || MonoSingleton<UI_Mirus>.Instance.Friends == null) return;

        switch (m_btnType)
        {
            case BasicBtnTypes.MoreLeft:
                // Paging left is possible only when friends exist and the view is not already at
                // the first entry.
                SetInteractable(MonoSingleton<UI_Mirus>.Instance.Friends.Count > 0 && MonoSingleton<UI_Mirus>.Instance.StartIndex > 0);
                break;
            case BasicBtnTypes.MoreRight:
                // Friends are shown three at a time, so paging right is allowed while StartIndex
                // is below Count - 3. With 7 friends, the button is interactable for StartIndex 0
                // to 3 and disabled at 4.
                SetInteractable(MonoSingleton<UI_Mirus>.Instance.Friends.Count > 3 && MonoSingleton<UI_Mirus>.Instance.StartIndex < (MonoSingleton<UI_Mirus>.Instance.Friends.Count - 3));
                break;
        }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        // Buttons disabled through SetActive, and any non-primary input, are ignored before the
        // base call plays the click sound.
        if (!m_enabled) return;
        if (inputBtn != InputButtons.Primary) return;
        
        base.Interact(inputBtn);
        // Clears any earlier status text, such as "Connection failed.", before acting.
        MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(new string[] { string.Empty });

        switch (m_btnType)
        {
            case BasicBtnTypes.Normal:
                InteractNormal();
                break;
            case BasicBtnTypes.Back:
            case BasicBtnTypes.Join:
                InteractOther();
                break;
            case BasicBtnTypes.MoreLeft:
            case BasicBtnTypes.MoreRight:
                InteractMore(m_btnType == BasicBtnTypes.MoreLeft);
                break;
            case BasicBtnTypes.Options:
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(2);
                break;
        }
    }

    private void InteractNormal()
    {
        // The mirror's join state is set first, so a later Back or Join press can tell in
        // InteractOther which menu is open.
        MonoSingleton<Mirror>.Instance.SetJoinState(m_joinState);

        switch (m_joinState)
        {
            case JoinStates.Ranked:
                // Stopping the coroutine by name before starting it keeps repeated presses from
                // running two connection loops at once.
                StopCoroutine("HoldUntilConnected");
                StartCoroutine("HoldUntilConnected");
                break;
            case JoinStates.HostPvt:
                // If the HostPvt option menu is already visible, the press starts connecting.
                // Otherwise it opens the menu whose index is the join state's integer value.
                if (MonoSingleton<UI_Mirus>.Instance.m_mirusOptionMenus[(int)m_joinState].gameObject.activeSelf)
                {
                    StopCoroutine("HoldUntilConnected");
                    StartCoroutine("HoldUntilConnected");
                }
                else
                {
                    MonoSingleton<Mirror>.Instance.SetJoinState(m_joinState);
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive((int)m_joinState);
                }
                break;
            case JoinStates.JoinPvt:
                MonoSingleton<UI_Mirus>.Instance.UpdateFriendsList();
                break;
            case JoinStates.Practice:
                // Practice loads only when the mirror accepts the interaction. The portal start
                // sound is then handed to LevelLoader as its load sound, reparented under it, and
                // played.
                if (!MonoSingleton<Mirror>.Instance.Interact(false)) return;
                LevelLoader.Instance.LoadLevel("SinglePlayerAspis", 0f);
                LevelLoader.Instance.LoadSound = MonoSingleton<Mirror>.Instance.m_portalMatchStart;
                MonoSingleton<Mirror>.Instance.m_portalMatchStart.transform.SetParent(LevelLoader.Instance.transform);
                MonoSingleton<Mirror>.Instance.m_portalMatchStart.Play();
                break;
        }
    }

    /// <summary>
    /// If not connected, this disables every BtnMirrorOptions and starts a connection with no
    /// region code. It then polls the detailed connection state about every 1.35 seconds plus one
    /// frame (three 0.45 s waits), cycling the dots of the message.
    /// </summary>
    System.Collections.IEnumerator HoldUntilConnected()
    {
        if (!PhotonNetwork.connected)
        {
            SetIObjsActive(typeof(BtnMirrorOptions), false);
            NetworkMain.Instance.ConnectToServer(CloudRegionCode.none);

            // The state is compared by its enum name as a string, and the loop ends only on
            // JoinedLobby.
            while (PhotonNetwork.connectionStateDetailed.ToString() != "JoinedLobby")
            {
                MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(new string[] { "Connecting." });
                yield return new WaitForSeconds(0.45f);
                MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(new string[] { "Connecting.." });
                yield return new WaitForSeconds(0.45f);
                MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(new string[] { "Connecting..." });
                yield return new WaitForSeconds(0.45f);
                yield return null;

                string state = PhotonNetwork.connectionStateDetailed.ToString();
                // Disconnected or PeerCreated counts as failure. The buttons are re-enabled, the
                // failure is shown, and the coroutine ends without changing menus.
                if (state == "Disconnected" || state == "PeerCreated")
                {
                    SetIObjsActive(typeof(BtnMirrorOptions), true);
                    MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(new string[] { "Connection failed." });
                    yield break;
                }
            }
        }

        // This is reached either when the lobby was joined or when the client was already
        // connected. In both cases the buttons are re-enabled and the message is cleared.
        SetIObjsActive(typeof(BtnMirrorOptions), true);
        MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(new string[] { string.Empty });

        switch (m_joinState)
        {
            case JoinStates.Ranked:
                // Ranked goes straight to level 0, and the level select is hidden only if
                // Mirror.LoadLevel reports success.
                if (MonoSingleton<Mirror>.Instance.LoadLevel(0))
                {
                    MonoSingleton<UI_Mirus>.Instance.m_levelSelectOptions.gameObject.SetActive(false);
                }
                break;
            case JoinStates.HostPvt:
                // HostPvt closes every option menu (index -1), then shows the level select titled
                // "Host Duel" with its level buttons enabled.
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(-1);

                MonoSingleton<UI_Mirus>.Instance.m_levelSelectOptions.Text = "Host Duel";
                MonoSingleton<UI_Mirus>.Instance.m_levelSelectOptions.gameObject.SetActive(true);
                SetIObjsActive(typeof(BtnLevelSelect), true);
                break;
        }
    }

    private void InteractMore(bool left)
    {
        // Scrolls by one full page of three friends in either direction.
        MonoSingleton<UI_Mirus>.Instance.ScrollFriendList(left ? -3 : 3);
    }

    private void InteractOther()
    {
        // Back and Join step back one menu based on the mirror's current join state. From HostPvt
        // they go to Ranked and menu 0. From JoinPvt they go to HostPvt and menu 1, returning
        // early. Any other state just shows menu 0.
        switch (MonoSingleton<Mirror>.Instance.JoinState)
        {
            case JoinStates.HostPvt:
                MonoSingleton<Mirror>.Instance.SetJoinState(JoinStates.Ranked);
                break;
            case JoinStates.JoinPvt:
                MonoSingleton<Mirror>.Instance.SetJoinState(JoinStates.HostPvt);
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(1);
                return;
        }

        MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(0);
    }
}
