/*
 * Runs the workshop mirror menus: it switches serialized menu objects by name, fades in the start
 * buttons when the mirror opens, shows timed localized status messages, and lists friends' hosted
 * rooms on join buttons. SetMirrorUIActive is the entry point; it starts ActivateMirrorUI, which
 * opens the Start menu. Later menu changes go through SetMirrorOptionsActive, which records the
 * current menu in m_currentMenuType and hands wardrobe work to the UI_Vanity on the same object.
 * Friend search runs as a coroutine: it clears Friends, asks the platform and network for rooms,
 * polls until matches are updated, then pages the results onto the join buttons through
 * ScrollFriendList. WriteMirrorMessage and DeActivateMessage share one message object and one hide
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using TMPro;
using I2.Loc;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI.Workshop
{
    public class UI_Mirus : MonoSingleton<UI_Mirus>
    {
        /// <summary>
        /// A menu object is active when the requested MirusMenuType name contains the object's
        /// name. Element 0 also supplies the start buttons and the header text that fades with
        /// them.
        /// </summary>
        [Header("Mirus UI Connections")]
        [SerializeField]
        private GameObject[] m_mirusOptionMenus;

        [SerializeField]
        private BtnMirusStart m_duelFriendBtn;

        [Header("Debug")]
        [SerializeField]
        private GameObject m_mirrorDebugParent;
        [SerializeField]
        private GameObject m_mirrorInfoObj;
        [SerializeField]
        private Localize m_mirrorInfoLocalize;
        [SerializeField]
        private TextMeshProUGUI m_mirrorInfoText;
        [SerializeField]
        private BtnMirrorError m_btnMirrorError;

        /// <summary>
        /// Filled lazily from the first menu in SetMirrorUIActive, which returns before starting
        /// the fade if none are found, so ActivateMirrorUI can assume at least one.
        /// </summary>
        private BtnMirusStart[] m_startMenuBtns;

        // for searching for matches after "Host Friend!"
        private List<BtnMatchSelect> m_joinMatchBtns = new List<BtnMatchSelect>();

        /// <summary>
        /// Filled once in Start with every BtnLevelSelect under this object, inactive ones
        /// included. Entries with Arena.None are dropped, and the rest are sorted by arena value so
        /// that ToggleLevelButtons can split them by position.
        /// </summary>
        private List<BtnLevelSelect> m_allLevelSelectBtns = new List<BtnLevelSelect>();

        private UI_Vanity m_vanity;

        // current menu type
        public MirusMenuType m_currentMenuType;

        // for friend searching
        private int m_friendIndex;

        // helper
        private NetworkCrib Network
        {
            get
            {
                // Null both when no NetworkMain instance exists and when the instance is not a
                // NetworkCrib, so callers need only one null check.
                return PunSingleton<NetworkMain>.Instance != null ? PunSingleton<NetworkMain>.Instance as NetworkCrib : null;
            }
        }

        // friends
        public Dictionary<string, FriendInfo> Friends { get; private set; }
        /// <summary>
        /// One hosted room per host name, filled from the room's custom properties in AddFriend.
        /// </summary>
        public struct FriendInfo
        {
            public CloudRegionCode rg;
            public PlatformType platform;
            public string lvl;
            public string room;
            public bool ranked;
        }
        /// <summary>
        /// Index of the friend shown on the first join button; ScrollFriendList(0) resets it to 0.
        /// </summary>
        public int StartIndex { get; private set; }

        public UI_Vanity VanitySystem
        {
            get
            {
                // Looked up on this same GameObject on first use and cached after that.
                if (m_vanity == null)
                {
                    m_vanity = GetComponent<UI_Vanity>();
                }
                return m_vanity;
            }
        }

        #region mirror behaviour
        private void OnEnable()
        {
            // The matching unsubscribe in OnDisable stops a disabled mirror from reacting to join
            // events.
            Mirror.onConnectToMatch += OnConnectToMatch;

            if (m_mirrorDebugParent != null && !m_mirrorDebugParent.activeInHierarchy)
            {
                m_mirrorDebugParent.SetActive(true);
            }
        }
        private void OnDisable()
        {
            Mirror.onConnectToMatch -= OnConnectToMatch;
        }

        /// <summary>
        /// Freezes all interaction, shows the join message with a negative time so it is never
        /// auto-hidden, saves the chosen look and closes the menus.
        /// </summary>
        private void OnConnectToMatch(JoinState joinState, Arena selectedLevel)
        {
            Interactable.LockAllInteraction = true;
            Interactable.LockAllLook = true;
            WriteMirrorMessage(-1, "JoinMatch");

            VanitySystem.SaveSelection(true);
            SetMirrorOptionsActive(MirusMenuType.Close);
        }

        #endregion

        void Start()
        {
            if (m_mirrorInfoObj != null) m_mirrorInfoObj.SetActive(false);
            // Everything starts hidden until SetMirrorUIActive(true) is called.
            SetMirrorOptionsActive(MirusMenuType.Close);

            // get all level select buttons
            m_allLevelSelectBtns.AddRange(GetComponentsInChildren<BtnLevelSelect>(true));
            m_allLevelSelectBtns = m_allLevelSelectBtns.Where(x => x.m_level != Arena.None).OrderBy(x => (int)x.m_level).ToList();
        }

        /// <summary>
        /// Appends rather than replaces, so ScrollFriendList calls this only while the button list
        /// is empty. The buttons start hidden.
        /// </summary>
        private void GetMatchSelectBtns()
        {
            Transform t = UnityExtensions.RetrieveChild(transform, "MatchSelect", true, false);
            if (t == null) return;

            // add all matchjoin buttons to the list
            m_joinMatchBtns.AddRange(t.GetComponentsInChildren<BtnMatchSelect>(true));
            foreach (BtnMatchSelect match in m_joinMatchBtns)
            {
                match.gameObject.SetActive(false);
            }
        }

        public void SetMirrorUIActive(bool enable)
        {
            // Stopping the fade first keeps a repeated call from running two fades over the same
            // buttons. Stopping by name works because the fade is always started by name.
            StopCoroutine("ActivateMirrorUI");
            if (enable)
            {
                // In Release or Internal builds, while the error button is still locked, a player
                // who is not logged in, or whose account id is empty or "Unknown", gets the error
                // button instead of the menu. The method then returns before the fade starts.
                if (NetworkMain.IsExpectedConnectionType(ConnectionType.Release, ConnectionType.Internal)
                    && m_btnMirrorError != null
                    && m_btnMirrorError.InteractionLocked)
                {
                    if (!GameControl.Instance.Player.IsLoggedInToPlatform
                        || string.Equals("Unknown", GameControl.Instance.Platform.AccountID)
                        || string.IsNullOrEmpty(GameControl.Instance.Platform.AccountID))
                    {
                        m_btnMirrorError.gameObject.SetActive(true);
                        m_btnMirrorError.LockInteraction(false);
                        m_btnMirrorError.LockLook(false);
                        return;
                    }
                }
                // A wrong network version leaves VersionError up with no timeout (time -1).
                // Otherwise the empty term takes the clearing branch and removes any old message.
                WriteMirrorMessage(-1, enable && !NetworkMain.IsCorrectNetworkVersion ? "VersionError" : string.Empty);

                if (m_startMenuBtns == null || m_startMenuBtns.Length == 0)
                {
                    GameObject mirusWorkshopObj = m_mirusOptionMenus[0];
                    m_startMenuBtns = mirusWorkshopObj.GetComponentsInChildren<BtnMirusStart>(true);
                    if (m_startMenuBtns == null || m_startMenuBtns.Length == 0) return;
                }

                if (m_duelFriendBtn != null)
                {
                    // The duel-friend button is locked when there is no platform account id,
                    // except on Debug connections, where it stays usable.
                    m_duelFriendBtn.Start();
                    if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug) && String.IsNullOrEmpty(GameControl.Instance.Platform.AccountID))
                    {
                        m_duelFriendBtn.LockInteractionAndLook(true);
                    }
                    else
                    {
                        m_duelFriendBtn.LockInteractionAndLook(false);
                    }
                }
                StartCoroutine("ActivateMirrorUI");
            }
            else
            {
                // Closing also clears the message, locks the error button again so the login check
                // above runs on the next open, and turns off the wardrobe.
                SetMirrorOptionsActive(MirusMenuType.Close);
                WriteMirrorMessage(-1, string.Empty);

                if (m_btnMirrorError != null)
                {
                    m_btnMirrorError.LockInteraction(true);
                    m_btnMirrorError.LockLook(true);
                }
                VanitySystem.Disable();
            }
        }

        /// <summary>
        /// Locks the start buttons, waits one second, opens the Start menu, fades the buttons'
        /// alpha from 0 up to a fixed target, and only then unlocks them, so they cannot be pressed
        /// mid-fade.
        /// </summary>
        private IEnumerator ActivateMirrorUI()
        {
            Color[] startColors = new Color[m_startMenuBtns.Length];
            for (int i = 0; i < m_startMenuBtns.Length; i++)
            {
                m_startMenuBtns[i].Start();
                startColors[i] = m_startMenuBtns[i].GetColor();
                startColors[i].a = 0.7529412f;
                m_startMenuBtns[i].LockInteractionAndLook(true);
            }

            // All buttons got the same fixed alpha just above, so reading it from the first button
            // is enough.
            float endAlpha = startColors[0].a;
            float currentTime = 0;
            WaitForSeconds wait = new WaitForSeconds(1.0f);
            yield return wait;
            SetMirrorOptionsActive(MirusMenuType.Start);
            while(currentTime < 1f)
            {
                // Halving deltaTime makes the fade last about two seconds. At 60 fps each frame
                // adds about 0.0083, so currentTime reaches 1 after roughly 120 frames, and Lerp
                // clamps any overshoot to endAlpha.
                currentTime += Time.deltaTime / 2;
                for(int i = 0; i < m_startMenuBtns.Length; ++i)
                {
                    startColors[i].a = Mathf.Lerp(0f, endAlpha, currentTime);
                    m_startMenuBtns[i].SetColor(startColors[i]);
                }
                // The first menu's header text follows the first button's colour through the fade.
                var textComponentMain = m_mirusOptionMenus[0].GetComponent<TextMeshPro > ();
                if (textComponentMain != null)
                {
                    textComponentMain.color = startColors[0];
                }
                yield return null;
            }

            for (int i = 0; i < m_startMenuBtns.Length; i++)
            {
                m_startMenuBtns[i].LockInteractionAndLook(false);
            }            

        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws on a name that is not a MirusMenuType member.
        /// For the Inquisitor, any of the three character-part requests toggles between Outfit and
        /// Wand based on the current menu, so Mask cannot be reached from Outfit or Wand. From any
        /// other menu the request passes through unchanged.
        /// </summary>
        public void SetMirrorOptionsActive(String menu)
        {
            MirusMenuType openMenu = (MirusMenuType)Enum.Parse(typeof(MirusMenuType), menu);
            switch (openMenu)
            {
                case MirusMenuType.CharacterOutfit:
                case MirusMenuType.CharacterMask:
                case MirusMenuType.CharacterWand:
                    if (VanitySystem.CurrentCharacter == CharacterType.Inquisitor)
                    {
                        if (m_currentMenuType == MirusMenuType.CharacterOutfit)
                        {
                            openMenu = MirusMenuType.CharacterWand;
                        }
                        else if (m_currentMenuType == MirusMenuType.CharacterWand)
                        {
                            openMenu = MirusMenuType.CharacterOutfit;
                        }
                    }
                    break;                
            }

            SetMirrorOptionsActive(openMenu);
        }

        public void SetMirrorOptionsActive(MirusMenuType openMenu)
        {
            // Captured before m_currentMenuType changes so that HostFriend can tell whether it was
            // reached by going back from LevelSelect.
            MirusMenuType lastMenu = m_currentMenuType;

            if (m_mirusOptionMenus == null || m_mirusOptionMenus.Length == 0) return;

            // A non-default request clears the message. Asking again for the menu already open,
            // other than Close, returns here so its side effects do not run twice.
            if (openMenu != default(MirusMenuType))
            {
                WriteMirrorMessage(null);
                if (openMenu != MirusMenuType.Close && m_currentMenuType == openMenu) return;
            }

            // Close is never stored; the Close case below resets the current menu to Start
            // instead.
            if (openMenu != MirusMenuType.Close)
            {
                m_currentMenuType = openMenu;
            }

            for (int i = 0; i < m_mirusOptionMenus.Length; i++)
            {
                if (m_mirusOptionMenus[i] == null) continue;

                GameObject menusObj = m_mirusOptionMenus[i].gameObject;
                // The test is a substring match, so one request can keep several objects on:
                // CharacterOutfit also matches an object named Character, and
                // ExplorationSelectLevel also matches one named Exploration. Every other object is
                // turned off.
                menusObj.SetActive(openMenu.ToString().Contains(menusObj.name));
            }

            // The mirror handles come back on for every menu; Wardrobe, Box and Character turn
            // them off again below.
            InteractObject.SetIObjsActive(typeof(MirrorHandle), true);

            switch (openMenu)
            {
                case MirusMenuType.Start:
                    MonoSingleton<Mirror>.Instance.SetPortalEffectActive(true);
                    VanitySystem.Disable();
                    if (m_duelFriendBtn != null)
                    {
                        // Uses the same account rule as the lock in SetMirrorUIActive, but here
                        // the button is hidden rather than locked.
                        if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug) && String.IsNullOrEmpty(GameControl.Instance.Platform.AccountID))
                        {
                            m_duelFriendBtn.gameObject.SetActive(false);
                        }
                        else
                        {
                            m_duelFriendBtn.gameObject.SetActive(true);
                        }
                    }
                    break;
                case MirusMenuType.StartDuel:
                    break;
                case MirusMenuType.DuelFriend:
                    break;
                case MirusMenuType.HostFriend:
                    // On Rift, HostFriend only shows its own menu objects.
                    if (GameControl.Instance.Platform.Type == PlatformType.Rift)
                    {
                        break;
                    }

                    // Coming from LevelSelect counts as going back, so it moves on to DuelFriend.
                    // Otherwise it sets public hosting and moves forward to LevelSelect. In the
                    // nested call, HostFriend is already the current menu.
                    if (lastMenu == MirusMenuType.LevelSelect)
                    {
                        SetMirrorOptionsActive(MirusMenuType.DuelFriend);
                    }
                    else
                    {
                        MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.HostPublic);
                        SetMirrorOptionsActive(MirusMenuType.LevelSelect);
                    }
                    break;
                case MirusMenuType.Exploration:
                    break;
                case MirusMenuType.ExplorationSelectLevel:
                    // This passes an explicit path with no term. After the default five seconds,
                    // DeActivateMessage restores this same text instead of hiding it while this
                    // menu is still current.
                    WriteMirrorMessage(string.Empty, string.Empty, "Workshop/Mirus/ExploreInformation");
                    break;
                case MirusMenuType.LevelSelect:
                case MirusMenuType.MatchSelect:                    
                    break;
                case MirusMenuType.Wardrobe:
                    InteractObject.SetIObjsActive(typeof(MirrorHandle), false);
                    VanitySystem.Enable();
                    // The Character and Box objects are added without turning off the Wardrobe
                    // object itself.
                    SetMirusOptionsMenuActive(MirusMenuType.Character, MirusMenuType.Box);
                    break;
                case MirusMenuType.Box:                    
                    InteractObject.SetIObjsActive(typeof(MirrorHandle), false);
                    break;
                case MirusMenuType.Character:
                    InteractObject.SetIObjsActive(typeof(MirrorHandle), false);
                    VanitySystem.ScaleCharacter(openMenu);
                    break;
                case MirusMenuType.CharacterOutfit:
                case MirusMenuType.CharacterMask:
                    VanitySystem.SetActive(openMenu, false);
                    VanitySystem.ScaleCharacter(openMenu);
                    break;
                case MirusMenuType.CharacterWand:
                    VanitySystem.SetActive(openMenu, false);
                    break;
                case MirusMenuType.OfflinePlay:                    
                    break;
                case MirusMenuType.Close:
                    // Because Close resets the current menu to Start, the early return at the top
                    // treats a following Start request as already open unless Start is the enum's
                    // default value.
                    m_currentMenuType = MirusMenuType.Start;
                    VanitySystem.SetButtonActive(MirusMenuType.Close);
                    VanitySystem.Disable();
                    break;
            }
        }

        /// <summary>
        /// Adds menus on top of those already shown. Objects that are already active are skipped,
        /// and the name test can only turn inactive objects on, so nothing is deactivated. For
        /// example, Wardrobe passes (Character, Box) so that those objects join it.
        /// </summary>
        public void SetMirusOptionsMenuActive(params MirusMenuType[] openMenus)
        {
            if (m_mirusOptionMenus == null || m_mirusOptionMenus.Length == 0) return;
            
            for (int i = 0; i < m_mirusOptionMenus.Length; i++)
            {
                if (m_mirusOptionMenus[i] == null) continue;
                
                GameObject menusObj = m_mirusOptionMenus[i].gameObject;
                for (int x = 0; x < openMenus.Length; x++)
                {
                    if (menusObj.activeSelf) continue;
                    menusObj.SetActive(openMenus[x].ToString().Contains(menusObj.name));
                }
            }
        }

        public void WriteMirrorMessage(string localizationTerm, 
            string messageAddOn = null, 
            string localizationPath = null)
        {
            // Messages written through this overload hide themselves after five seconds.
            WriteMirrorMessage(5.0f, localizationTerm, messageAddOn, localizationPath);
        }

        /// <summary>
        /// time is the number of seconds before the message auto-hides; a negative value keeps it
        /// until it is cleared.
        /// </summary>
        public void WriteMirrorMessage(float time, 
            string localizationTerm, 
            string messageAddOn = null, 
            string localizationPath = null)
        {
            if (m_mirrorInfoLocalize == null) return;

            // if no message, then clear 
            if (string.IsNullOrEmpty(localizationTerm) && string.IsNullOrEmpty(localizationPath))
            {
                // Clearing also cancels any pending hide so it cannot act on a later message.
                StopCoroutine("DeActivateMessage");
                m_mirrorInfoLocalize.SetTerm(null);
                if (m_mirrorInfoObj.activeSelf) m_mirrorInfoObj.SetActive(false);
                return;
            }

            // if we specify the exact path
            if (string.IsNullOrEmpty(localizationPath))
            {
                // A bare term is looked up under the Mirus error folder.
                m_mirrorInfoLocalize.SetTerm(string.Format("Workshop/Mirus/Error/{0}", localizationTerm));
            }
            else
            {
                m_mirrorInfoLocalize.SetTerm(localizationPath);
            }

            if (m_mirrorInfoText != null)
            {
                if (!string.IsNullOrEmpty(messageAddOn))
                {
                    // The add-on is appended to the text already on the label;
                    // UpdatePrivateMatches uses this for its progress dots.
                    m_mirrorInfoText.text += messageAddOn;
                }

                if (NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
                {
                    // On Debug connections, Photon's detailed connection state is added on a new
                    // line.
                    m_mirrorInfoText.text += string.Format("\n[{0}]", 
                        PhotonNetwork.connectionStateDetailed);
                }
            }
            
            m_mirrorInfoObj.SetActive(true);

            if (time >= 0)
            {
                // Restarting the timer means only the latest message's time counts, so writes
                // every 0.45 s keep a five-second message visible.
                StopCoroutine("DeActivateMessage");
                StartCoroutine("DeActivateMessage", time);
            }
        }

        private IEnumerator DeActivateMessage(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            // While ExplorationSelectLevel is open, an expiring message is replaced by the explore
            // information instead of being hidden.
            if (m_currentMenuType == MirusMenuType.ExplorationSelectLevel)
            {
                m_mirrorInfoLocalize.SetTerm("Workshop/Mirus/ExploreInformation");
            }
            else
            {
                m_mirrorInfoLocalize.SetTerm(null);
                m_mirrorInfoObj.SetActive(false);
            }
        }

        /// <summary>
        /// Index 0 shows the first three buttons by arena order, and any other index shows the
        /// rest. With six buttons and index 1, positions 3 to 5 are shown.
        /// </summary>
        public void ToggleLevelButtons(int index)
        {
            for (int i = 0; i < m_allLevelSelectBtns.Count; i++)
            {
                // 0 = normal levels, 1 = ranked levels
                m_allLevelSelectBtns[i].gameObject.SetActive(index == 0 ? i <= 2 : i > 2);
            }
        }

        #region networking

        /* friend code begins here */
        public void ClearFriends()
        {
            // The dictionary is replaced rather than emptied, so Friends is non-null after this
            // call.
            Friends = new Dictionary<string, FriendInfo>();
        }

        /// <summary>
        /// Ignores an empty host name or a null room. The level comes from property "C8" as a
        /// string and the platform from "C7" as an int. Adding the same host again overwrites the
        /// earlier entry, so each host appears once.
        /// </summary>
        public void AddFriend(string hostName, CloudRegionCode region, RoomInfo roomInfo, bool ranked)
        {
            if (Friends == null)
            {
                ClearFriends();
            }

            if (string.IsNullOrEmpty(hostName) || roomInfo == null)
            {
                return;
            }

            string level = (string)roomInfo.customProperties["C8"];
            PlatformType platformType = (PlatformType)(int)roomInfo.customProperties["C7"];

            if (Friends.ContainsKey(hostName))
            {
                Friends[hostName] = new FriendInfo()
                {
                    rg = region,
                    platform = platformType,
                    lvl = level,
                    room = roomInfo.name,
                    ranked = ranked
                };
            }
            else
            {
                Friends.Add(hostName, new FriendInfo()
                {
                    rg = region,
                    platform = platformType,
                    lvl = level,
                    room = roomInfo.name,
                    ranked = ranked
                });
            }
        }
        public void ScrollFriendList(int addOn)
        {
            // With no friends, the buttons keep whatever they showed before.
            if (Friends == null || Friends.Count == 0) return;

            if (m_joinMatchBtns == null || m_joinMatchBtns.Count == 0)
            {
                GetMatchSelectBtns();
            }

            // An addOn of 0 resets to the first friend. Otherwise the index moves and is clamped
            // to [0, Count-1]: with 5 friends, StartIndex 3 and addOn 4 give 7, which is clamped
            // to 4.
            StartIndex = (addOn != 0 ? Mathf.Clamp(StartIndex += addOn, 0, Friends.Count - 1) : 0);

            int startIndex = StartIndex;
            for (int i = 0; i < m_joinMatchBtns.Count; i++)
            {
                // Buttons past the end get a blank entry. With 5 friends, 3 buttons and StartIndex
                // 4, the first button shows the fifth friend and the other two are blank.
                var info = startIndex < Friends.Count ? 
                    Friends.ElementAt(startIndex) : new KeyValuePair<string, FriendInfo>(string.Empty, new FriendInfo() { rg = CloudRegionCode.none, lvl = string.Empty, room = string.Empty });
                m_joinMatchBtns[i].SetUserInfo(
                    info.Key, 
                    info.Value.rg, 
                    info.Value.platform,
                    info.Value.lvl,
                    info.Value.room,
                    info.Value.ranked);
                startIndex++;
            }
        }
        public void UpdateFriendsList()
        {
            if (Network == null) return;

            // Restarting rather than stacking keeps only one search running at a time.
            StopCoroutine("UpdatePrivateMatches");
            StartCoroutine("UpdatePrivateMatches");
        }

        private IEnumerator UpdatePrivateMatches()
        {
            WaitForSeconds msgWait = new WaitForSeconds(0.45f);
            // All interaction is frozen while the search runs and is released only after results
            // are shown.
            Interactable.LockAllInteraction = true;
            Interactable.LockAllLook = true;

            if (Network == null) yield break;

            ClearFriends();
            GameControl.Instance.Platform.GetLoggedInFriends();
            Network.UpdatePrivateMatches();
            // Each pass writes three dot steps 0.45 s apart plus one frame, about 1.35 s. Every
            // write restarts the five-second hide timer, so the message stays up for the whole
            // wait.
            while (!Network.MatchesUpdated)
            {
                WriteMirrorMessage("UpdateMatches", ".");
                yield return msgWait;
                WriteMirrorMessage("UpdateMatches", "..");
                yield return msgWait;
                WriteMirrorMessage("UpdateMatches", "...");
                yield return msgWait;
                yield return null;
            }

            // Results are shown from the first friend. An empty list leaves the fail message in
            // the current menu; otherwise the success message is shown and the view moves to
            // MatchSelect.
            ScrollFriendList(0);
            if (Friends == null || Friends.Count == 0)
            {
                WriteMirrorMessage("UpdateMatchesFail");
            }
            else
            {
                WriteMirrorMessage("UpdateMatchesSuccess");
                SetMirrorOptionsActive(MirusMenuType.MatchSelect);
            }
            Interactable.LockAllInteraction = false;
            Interactable.LockAllLook = false;
        }
        #endregion

        #region events

        public void OnLootCacheOpen()
        {
            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint(
                "cache_open",
                1f,
                transform.position,
                1);

            // Opening the cache shows the Box menu and the vanity's Close button.
            SetMirrorOptionsActive(MirusMenuType.Box);
            VanitySystem.SetButtonActive(MirusMenuType.Close);
        }

        public void OnLootCacheClosed()
        {
            // Closing the cache returns to Wardrobe and restores the vanity buttons through the
            // call's default argument.
            SetMirrorOptionsActive(MirusMenuType.Wardrobe);
            VanitySystem.SetButtonActive();
        }
        #endregion
    }
}
