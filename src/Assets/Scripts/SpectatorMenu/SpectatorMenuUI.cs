/*
 * Keeps one spectator UI alive across scene loads and switches it between a match browser and an
 * in-game HUD whenever a scene loads. In the menu scene, a coroutine rebuilds the room list every
 * five seconds from the Photon room list, sorts it, and shows it on a pool of room buttons,
 * creating more buttons from a prefab when the pool runs short. Selecting a room fills the info
 * panel from that room's custom properties and stores its name, which JoinMatch then uses to join
 * through NetworkMain. In a game scene, it forwards camera mode changes to the Spectator and runs
 * the options menu, the music toggle, end screens and panel fades.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.UI;
using Assets.Scripts.WandsInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class SpectatorMenuUI : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake. Later duplicates are destroyed in Awake.
	/// </summary>
	static SpectatorMenuUI sm_instance;
	public static SpectatorMenuUI Instance {get { return sm_instance; }}
	[Header("Menu Items")]
	public CanvasGroup m_staticMaster;
	public CanvasGroup m_menuMaster;
	public CanvasGroup[] m_fadePanels;
	public GameObject m_background;
	public RawImage m_refreshImage;

	[Header("Static Info")]
	[SerializeField] 
	Text m_matchCount;
	[SerializeField] 
	Text m_lobbyCount;
	[SerializeField] 
	Text m_connectionStatus;
	[SerializeField] 
	Text m_versionControl;
	/// <summary>
	/// Appended to the lobby player count, as in "12 players preparing for the beyond".
	/// </summary>
	const string LOBBY_COUNT_MSG = " players preparing for the beyond";

	[Header("Interactables")]
	public InputField m_searchField;
	public Dropdown m_regionDropDown;
	public Button m_refreshButton;
	public Button m_optionsButton;
	public Button m_musicButton;

	[Header("Misc.")]
	public Texture[] m_levels;
	public Texture[] m_outfitPortraits;
	public Sprite[] m_optionsToggleIcons;
	public Sprite[] m_allIcons;

	[Header("Room info")]
	public CanvasGroup m_roomMaster;
	public GameObject m_roomInfoPrefab;
	public RawImage m_wandsLogo;
	public RawImage m_levelPreview;
	public Text m_levelName;
	public SpectatorPlayerInfo[] m_playerMenuInfo;

	[Header("In-game Items")]
	public CanvasGroup m_optionsMaster;
	public RawImage m_endScreenComponent;
	public Texture[] m_endScreens;

	[Header("Game HUD")]
	public CanvasGroup m_gameMaster;
	public Text[] m_spectatorInfo;
	public SpectatorPlayerInfo[] m_playerInfo;

	int m_previousRoomCount;

	/// <summary>
	/// Pooled room buttons. Button i shows AvailableRooms[i], so skipped rooms leave their buttons
	/// hidden.
	/// </summary>
	public List<BtnRoomInfo> m_roomInfoBtns = new List<BtnRoomInfo>();
	Coroutine m_refreshRepeat;
	/// <summary>
	/// The room shown in the info panel. Refresh clears it once the room is missing from the room
	/// list.
	/// </summary>
	RoomInfo m_displayInfo;
	string m_roomName = string.Empty;
	string m_searchParams = string.Empty;
	const float REFRESH_INTERVAL = 5f;

	/// <summary>
	/// Asks Photon on every access rather than caching.
	/// </summary>
	RoomInfo[] PhotonRoomList {get { return PhotonNetwork.GetRoomList(); }}
	/// <summary>
	/// Sorted snapshot written by RefreshListOrder. It stays null until the first refresh.
	/// </summary>
	RoomInfo[] AvailableRooms {get; set;}

	SpectatorHUDBtn[] m_inputBtns;
	SpectatorHUDBtn[] InputBtns {
		get {
			if (m_inputBtns == null)
			{
				// Found once and cached. The lookup has no includeInactive argument, so buttons
				// that are inactive at that moment are missed.
				m_inputBtns = m_gameMaster.GetComponentsInChildren<SpectatorHUDBtn>();
			}
			return m_inputBtns;
		}
	}

	//	Currently displayed player's index
	int m_playerIndex = 0;

	public Spectator Spectator {get; set;}
	public int ButtonIndex {get; private set;}
	public int RegionIndex {get; private set;}
	public int PlayersInLobby {get {return PhotonNetwork.countOfPlayers;}}
	
	void OnEnable()
    {
		SceneManager.sceneLoaded += SceneLoaded;
	}

	void OnDisable()
	{
		SceneManager.sceneLoaded -= SceneLoaded;
		// Cancels Invoke calls only; coroutines started here are not stopped by this.
		CancelInvoke();
	}

	/// <summary>
	/// Shows the menu groups only in the scene named "SpectatorMenu" and the HUD elsewhere. Fade
	/// panels 0 and 1 are faded in over half a second. Start is called by hand so that every return
	/// to the menu resets the selection and makes sure the refresh loop runs.
	/// </summary>
	public void SceneLoaded(Scene scene, LoadSceneMode loadMode)
	{
		//	When back in the Spectator menu
		bool spectatorMenuActive = scene.name.Equals("SpectatorMenu");
		m_background.SetActive(spectatorMenuActive);
		SetCanvasGroupActive(m_staticMaster, spectatorMenuActive);
		SetCanvasGroupActive(m_menuMaster, spectatorMenuActive);
		SetCanvasGroupActive(m_gameMaster, !spectatorMenuActive);
		SetCanvasGroupActive(m_optionsMaster, false);
		SetCanvasGroupActive(m_roomMaster, false);
		FadeIn(0.5f, 0);
		FadeIn(0.5f, 1);
		m_levelPreview.gameObject.SetActive(false);

		if (spectatorMenuActive)
		{
			Start();
		}
		else
		{
			ToggleMusic(GameControl.Instance.MusicEnabled);
			SetEndScreenActive(false, 0);
		}
    }

	void Awake()
	{
		// The first instance is kept across loads; any later one destroys its own object.
		if (sm_instance == null)
		{
			sm_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (sm_instance != this)
		{
			Destroy(gameObject);
		}
		if (m_versionControl != null)
		{
			m_versionControl.text = string.Format("Wands Spectator for game version {0} and up", GameControl.Instance.NetworkVersion);
		}

		// Applies the layout for the current scene right away instead of waiting for a load event.
		SceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
	}

	void Start()
	{
		// -1 means no room is selected.
		ButtonIndex = -1;
		m_spectatorInfo[0].text = string.Empty;
		m_spectatorInfo[1].text = string.Empty;

        // The null check stops repeated scene loads from starting a second refresh loop.
        if (m_refreshRepeat == null)
        {
			m_refreshRepeat = StartCoroutine(RefreshRepeating(0));
        }
	}

	void Update()
	{
		// A missing SceneControl means the menu scene. There, a click that is not over any UI
		// element clears the selected room.
		if (PunSingleton<SceneControl>.Instance == null)
		{
			if (Input.GetMouseButtonDown(0) && EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject())
			{
				ShowMatchInfo(null, null);
			}
		}
		else if (m_menuMaster.interactable)
		{
			// In a game scene, the browser is kept non-interactive.
			SetCanvasGroupActive(m_menuMaster, false);
		}

		// The connection status label is visible only while Photon reports Disconnected.
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			if (m_connectionStatus != null && !m_connectionStatus.gameObject.activeSelf)
			{
				m_connectionStatus.gameObject.SetActive(true);
            }
		}
		else if (m_connectionStatus != null && m_connectionStatus.gameObject.activeSelf)
		{
            m_connectionStatus.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Refreshes once after the delay and then every REFRESH_INTERVAL seconds, until
	/// SetRefreshActive stops the loop.
	/// </summary>
	IEnumerator RefreshRepeating(float delay)
	{
		yield return new WaitForSeconds(delay);
		while (true)
		{
			Refresh();
			yield return new WaitForSeconds(REFRESH_INTERVAL);
		}
	}

	/// <summary>
	/// The order matters here. The selection is checked against the previous room list before
	/// RefreshListOrder replaces it, and buttons are hidden first so that rooms that were skipped
	/// do not keep stale buttons.
	/// </summary>
	void Refresh(bool local = false)
	{
		DisableRoomButtons();

		if (m_displayInfo == null || !AvailableRooms.Contains(m_displayInfo))
		{
			ShowMatchInfo(null, null);
		}
		RefreshListOrder(local);
		UpdateJoinRoomButtons();

		if (m_lobbyCount != null)
		{
			m_lobbyCount.text = PlayersInLobby + LOBBY_COUNT_MSG;
		}
		if (m_matchCount != null)
		{
			m_matchCount.text = AvailableRooms.Length.ToString();
		}
	}

	public void ChangeSearchParams(string searchString)
	{
		// Lowercased so the search in RefreshListOrder, which also lowercases "P1", is
		// case-insensitive.
		m_searchParams = searchString.ToLower();
		Refresh(true);
	}

	void RefreshListOrder(bool local = false)
	{
		// A local refresh reorders the existing snapshot without querying Photon, but falls back
		// to the Photon list if no snapshot exists yet.
		List<RoomInfo> selectedRooms = (local && AvailableRooms != null) ? AvailableRooms.ToList() : PhotonRoomList.ToList();

		// OrderByDescending on a bool puts matches (true) before non-matches, and the stable sort
		// keeps the earlier order within each group. For example, searching "ab" moves a room
		// whose "P1" is "Abc/x" ahead of one with "zz". An empty search matches every room, so the
		// order stays the same. A non-local refresh sorts by "C4" descending, then "L2" ascending.
		selectedRooms = local ? selectedRooms.OrderByDescending(x => x.customProperties["P1"].ToString().ToLower().Contains(m_searchParams)).ToList() :
								selectedRooms.OrderByDescending(x => x.customProperties["C4"]).ThenBy(x => x.customProperties["L2"]).ToList();
		AvailableRooms = selectedRooms.ToArray();
	}

	void UpdateRoomOrder()
	{
		if (!string.IsNullOrEmpty(m_searchParams))
		{
			RefreshListOrder(false);
		}
		else
		{
			RefreshListOrder(false);
		}
     }

	void GetRoomButtons()
	{
		// Fills the pool only once, including inactive children. Buttons added later by
		// InstantiateRoomBtn keep the list non-empty.
		if (m_roomInfoBtns != null && m_roomInfoBtns.Count > 0)
		{
			return;
		}
		m_roomInfoBtns = new List<BtnRoomInfo>();
		m_roomInfoBtns.AddRange(transform.GetComponentsInChildren<BtnRoomInfo>(true));
	}

	void DisableRoomButtons()
	{
		GetRoomButtons();
		if (m_roomInfoBtns == null || m_roomInfoBtns.Count == 0)
		{
			return;
		}
		foreach (BtnRoomInfo btn in m_roomInfoBtns)
		{
			btn.SetBtnActive(false, null);
		}
	}

	void UpdateJoinRoomButtons()
	{
		GetRoomButtons();
		if (m_roomInfoBtns == null || m_roomInfoBtns.Count == 0)
		{
			return;
		}
		// At most 20 rooms are shown. With 25 rooms, only indices 0 to 19 are considered.
		int roomTotal = Mathf.Clamp(AvailableRooms.Length, 0, 20);
		for (int i = 0; i < roomTotal; i++)
		{
			// Rooms with an empty "P1" value, or with "C6" set to true, are skipped, and their
			// slots stay hidden.
			if (string.IsNullOrEmpty((string)AvailableRooms[i].customProperties["P1"]))
			{
				continue;
			}
			if (AvailableRooms[i].customProperties["C6"] != null && (bool)AvailableRooms[i].customProperties["C6"])
			{
				continue;
			}
			// When the pool is too short, a new button is created from the prefab and appended.
			if (i >= m_roomInfoBtns.Count)
			{
				InstantiateRoomBtn(AvailableRooms[i]);
			}
			else
			{
				m_roomInfoBtns[i].SetBtnActive(true, AvailableRooms[i]);
			}
		}
	}

	void InstantiateRoomBtn(RoomInfo roomInfo)
	{
		if (m_roomInfoPrefab == null)
		{
			return;
		}
		GameObject go = Instantiate(m_roomInfoPrefab, Vector3.zero, Quaternion.identity);
		// Parented next to the first pooled button, with scale and position reset so the parent's
		// layout positions it. The caller has already confirmed that the pool is not empty.
		go.transform.SetParent(m_roomInfoBtns[0].transform.parent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		BtnRoomInfo btn = go.GetComponent<BtnRoomInfo>();
		if (btn != null)
		{
			m_roomInfoBtns.Add(btn);
			btn.SetBtnActive(true, roomInfo);
		}
	}

	/// <summary>
	/// A negative index re-applies the current region. For example, -1 reconnects to the same
	/// region. Buttons and the selection are cleared before switching.
	/// </summary>
	public void ChangeRegion(int regionIndex)
	{
		//	Pass previous region unless otherwise specified
		if (regionIndex < 0)
		{
			regionIndex = RegionIndex;
		}

		DisableRoomButtons();
		ShowMatchInfo(null, null);

		//	Update the region & restart
        RegionIndex = regionIndex;
        (NetworkMain.Instance as NetworkSpectator).SetRegion(regionIndex);
    }

	/// <summary>
	/// While the refresh image is shown, the dropdown, search field and refresh button are locked.
	/// Hiding the image restarts the loop after 0.1 seconds, so the list repopulates almost
	/// immediately.
	/// </summary>
	public void SetRefreshActive(bool enable)
	{
		if (m_refreshImage == null)
		{
			return;
		}
		SetInteractablesActive(!enable);
        m_refreshImage.gameObject.SetActive(enable);
        if (!enable)
		{
			if (m_refreshRepeat != null)
			{
				StopCoroutine(m_refreshRepeat);
			}
			//	Simulate slight animation after disabling
			m_refreshRepeat = StartCoroutine(RefreshRepeating(0.1f));
		}
	}

	public void SetInteractablesActive(bool enable)
    {
        if (m_regionDropDown != null)
		{
			m_regionDropDown.interactable = enable;
		}
		if (m_searchField != null)
		{
			m_searchField.interactable = enable;
		}
		if (m_refreshButton != null)
		{
			m_refreshButton.interactable = enable;
		}
    }

	/// <summary>
	/// A null button or room clears the panel and shows the logo instead.
	/// </summary>
	public void ShowMatchInfo(BtnRoomInfo info, RoomInfo roomInfo)
	{
		m_displayInfo = roomInfo;
		if (info == null || roomInfo == null)
		{
			ButtonIndex = -1;
			SetCanvasGroupActive(m_roomMaster, false);
			m_wandsLogo.gameObject.SetActive(true);
			return;
		}
		if (m_levelPreview != null)
		{
			// The "C8" value with its spaces removed is parsed as an Arena name. The enum value
			// minus one indexes m_levels, so value 3 gives m_levels[2], and value 0 gives no
			// preview.
			string levelName = ((string)roomInfo.customProperties["C8"]).Replace(" ", string.Empty);
			int arenaIndex = (int)System.Enum.Parse(typeof(Arena), levelName) - 1;
			m_levelPreview.texture = (arenaIndex >= 0) ? m_levels[arenaIndex] : null;
			m_levelPreview.gameObject.SetActive(m_levelPreview.texture != null);
			m_levelName.text = info.m_info[1].text;
		}
		m_wandsLogo.gameObject.SetActive(false);
		
		// -1 if the button is not in the pool.
		ButtonIndex = m_roomInfoBtns.IndexOf(info);
		
		m_roomName = roomInfo.name;

        // Each property holds one entry per player separated by '/', with player one first. For
        // example, "3/5" splits into ["3", "5"].
        string[] characterIndexs = ((string)roomInfo.customProperties["P1"]).Split('/');
		string[] loadouts = ((string)roomInfo.customProperties["P2"]).Split('/');
		string[] playerRanks = ((string)roomInfo.customProperties["P5"]).Split('/');

		int playerRank = 0;
		for (int i = 0; i < 2; i++)
		{
			if (i >= characterIndexs.Length || string.IsNullOrEmpty(characterIndexs[i]))
			{
				m_playerMenuInfo[i].SetInfo(null, false);
            }
			else
			{
				string playerRankString = (playerRanks.Length >= 1) ? playerRanks[i].TrimEnd('/') : string.Empty;
                string characterName = (characterIndexs.Length >= 1) ? characterIndexs[i].TrimEnd('/') : string.Empty;
                string[] loadout = (loadouts.Length >= 1) ? loadouts[i].Split('-') : null;

				// A rank that fails to parse becomes 0. The rank, the character entry and the
				// loadout entry split on '-' go to the three-argument SetInfo overload.
				m_playerMenuInfo[i].SetInfo(
					int.TryParse(playerRankString, out playerRank) ? playerRank : 0,
					characterName,
					loadout);
			}
        }

		SetCanvasGroupActive(m_roomMaster, true);
	}

	/// <summary>
	/// Null groups are ignored. Showing a group activates its object, but hiding one never
	/// deactivates it; hiding only zeroes its alpha and stops it taking input.
	/// </summary>
	void SetCanvasGroupActive(CanvasGroup cG, bool value)
	{
		if (cG == null)
		{
			return;
		}
		if (value && !cG.gameObject.activeSelf)
		{
			cG.gameObject.SetActive(true);
		}
		cG.alpha = (value) ? 1f : 0f;
		cG.interactable = value;
		cG.blocksRaycasts = value;
	}

	public void SetActive(bool enable)
	{
		SetCanvasGroupActive(m_optionsMaster, enable);
		SetCanvasGroupActive(m_menuMaster, enable);
	}

	public void SetPlayerIndex(int playerIndex)
	{
		m_playerIndex = playerIndex;
	}

	/// <summary>
	/// Applies the mode to the player chosen by SetPlayerIndex. It does nothing while no Spectator
	/// is set.
	/// </summary>
	public void SetCameraMode(int mode)
	{
		if (Spectator == null)
		{
			return;
		}
		Spectator.SetCameraMode((CameraModes)mode, m_playerIndex);
	}

	public void JoinMatch()
	{
		// An empty name means no room has been selected through ShowMatchInfo.
		if (!string.IsNullOrEmpty(m_roomName))
		{
			JoinMatch(m_roomName);
		}
	}
	
	public void JoinMatch(string roomName)
	{
		// The stored name and the player panels are cleared before joining. Panel 0 fades to full
		// opacity only if JoinRoom returns true.
		SetCanvasGroupActive(m_menuMaster, false);
		m_roomName = string.Empty;
		for (int i = 0; i < m_playerMenuInfo.Length; i++)
		{
			m_playerMenuInfo[i].gameObject.SetActive(false);
		}
		if (NetworkMain.Instance.JoinRoom(roomName))
		{
			FadeOut(1f, 0.5f, 0);
		}
	}

	public void JoinRandomRoom()
	{
		// Creates an invite-only room with a null name on a fixed arena, rather than joining an
		// existing room.
		NetworkMain.Instance.CreateRoom(null, Arena.AspisPrison, MatchType.InviteOnly);
	}
	
	public void ToggleMusic()
	{
		ToggleMusic(!GameControl.Instance.MusicEnabled);
	}

	public void ToggleMusic(bool enable)
	{
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.SetOptionalMusicEnabled(enable);
		}
		GameControl.Instance.ToggleMusic(enable);
        // Icon 0 marks music as on and icon 1 marks it as off.
        m_musicButton.image.sprite = m_optionsToggleIcons[(enable) ? 0 : 1];
	}

	public void SetEndScreenActive(bool enable, int screenIndex)
	{
		if (m_endScreenComponent == null)
		{
			return;
		}
		if (enable)
		{
			// The texture changes only when showing. While an end screen is up, the HUD buttons'
			// components are disabled.
			m_endScreenComponent.texture = m_endScreens[screenIndex];
		}
		ToggleInputButtons(!enable);
		m_endScreenComponent.gameObject.SetActive(enable);
	}

	void ToggleInputButtons(bool enable)
	{
		if (InputBtns == null)
		{
			return;
		}
		foreach (SpectatorHUDBtn btn in InputBtns)
		{
			btn.enabled = enable;
		}
	}

	public void ToggleOptionsMenu()
	{
		// blocksRaycasts serves as the current open state, so each call flips it.
		bool active = !m_optionsMaster.blocksRaycasts;
		SetCanvasGroupActive(m_optionsMaster, active);
		if (Spectator != null && Spectator.m_freeFlyCam != null && Spectator.m_cameraMode == CameraModes.FreeFly)
		{
			// This reads the state after the toggle, so free-fly is paused while options are open
			// and resumed when they close. Panel 1 dims to 0.75 while they are open.
			Spectator.m_freeFlyCam.SetFreeFlyActive(!m_optionsMaster.blocksRaycasts);
        }
		if (active)
		{
			 FadeOut(0.75f, 0.1f, 1);
		}
		else
		{
			FadeIn(0.1f, 1);
		}
	}

	public void ReturnToLobby()
	{
		SetCanvasGroupActive(m_optionsMaster, false);
		SetCanvasGroupActive(m_gameMaster, false);

		// Panel 0 fades to full opacity over half a second while the game is left.
		FadeOut(1f, 0.5f, 0);
		GameControl.Instance.LeaveGame(0.1f, false, false);
	}

	public void WriteInfo(string message)
	{
		// Only the first info text is written here. Start clears both.
		m_spectatorInfo[0].text = message;
	}

	public void FadeIn(float time, int panelIndex = 0)
    {
        if (m_fadePanels == null)
        {
			return;
        }
        StartCoroutine(Fade(1f, 0f, time, panelIndex));   
    }
    
    public void FadeOut(float endAlpha, float time, int panelIndex)
    {
        if (m_fadePanels == null)
        {
			return;
        }
        StartCoroutine(Fade(0f, endAlpha, time, panelIndex));   
    }
    
    IEnumerator Fade (float startAlpha, float endAlpha, float time, int panelIndex)
    {
        float t = 0f;
        while (t < 1f)
        {
            // Dividing by time makes the fade last about that many seconds; for example, 0.5
            // seconds at 60 frames per second takes about 30 steps. The last step can push t past
            // 1, but Lerp clamps it, so the panel ends exactly at endAlpha.
            t += Time.deltaTime / time;
            m_fadePanels[panelIndex].alpha = Mathf.Lerp(startAlpha, endAlpha, t);
            yield return null;
        }
    }
}
