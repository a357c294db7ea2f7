/*
 * Drives the lobby's in-world pre-match and post-match panels. OnEnable hooks lobby, network,
 * pause, countdown and player-spawn events, and each handler sets the ready, rematch, continue and
 * invite buttons, the beacons and the texts from shared PlayerManager, LobbyManager and
 * GameControl state. ActivateMonolith plays the frame tween and then shows one of the two holder
 * objects. After the match, the public On...TweenerCompleted methods run in a chain: player stats,
 * then ratings, then stats tweeners, then experience gain. m_lobbyFlowCompleted is set when that
 * flow finishes or is skipped. The options menu swap shrinks and regrows the menu parent while all
 * interaction is locked.
 */
using System;
using DG.Tweening;
using I2.Loc;
using Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Extensions;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.Season;
using Assets.Scripts.UI.Common;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Tweeners;

namespace Assets.Scripts.UI.Lobby
{
	public class LobbyUI : MonoSingleton<LobbyUI>
	{
		[SerializeField]
		private GameObject m_preMatchGo;
		[SerializeField]
		private GameObject m_postMatchGo;
		[SerializeField]
		private TextMeshPro m_scoreText;

		/// <summary>
		/// Localization terms read by UpdateRematchMessage. Index 0 is shown for a rematch request,
		/// and PlayerDisconnected passes 2 after a match; a negative index hides the text instead.
		/// </summary>
		string[] m_rematchInfoText = new string[]{
			"HUD/EndState/RematchRequested",
			"HUD/Notification/Status/OpponentDisconnected",
			"HUD/Notification/Status/OpponentLeft"
		};

		[Header("Tweens")]
		[SerializeField]
		private WandsTweener m_frameTweener;
		[SerializeField]
		private WandsTweenerController m_infoTweenControl;
		[SerializeField]
		private WandsTweenerController m_playerTweenControl;
		[SerializeField]
		private WandsTweenerController m_ratingTweenControl;
		[SerializeField]
		private WandsTweenerController m_statsTweenControl;
		[SerializeField]
		private WandsTweener m_playerReadyRematchTweener;
		[SerializeField]
		private WandsTweener m_opponentReadyRematchTweener;

		[Header("Menus")]
		[SerializeField]
		private Transform m_menusParent;
		[SerializeField]
		private GameObject m_menuGo;
		[SerializeField]
		private GameObject m_optionGo;

		[Header("Pre")]
		[SerializeField]
		private TextMeshPro m_timerText;
		[SerializeField]
		private TextMeshPro m_levelText;
		[SerializeField]
		private GameObject m_waitingGo;
		[SerializeField]
		private GameObject m_pausedGo;
		[SerializeField]
		private GameObject m_exhibitionMessageGo;

		[Header("Post")]
		[SerializeField]
		private RatingHandler m_ratingHandler;
		[SerializeField]
		private ExperienceHandler m_experienceHandler;
		[SerializeField]
		private Localize m_endStateLocalize;
		[SerializeField]
		private LocalizationParamsManager m_endStateParams;
		[SerializeField]
		private LocalizationParamsManager m_matchTimeParams;
		[SerializeField]
		private TextMeshPro m_rematchText;

		[Header("Buttons")]
		[SerializeField]
		private GameObject m_readyBtn;
		[SerializeField]
		private GameObject m_rematchBtn;
		[SerializeField]
		private GameObject m_socialRoomLeaveBtn;
		[SerializeField]
		private GameObject m_inviteFriendBtn;
		[SerializeField]
		private GameObject m_continueBtn;

		[Header("Misc")]
		[SerializeField]
		private TextMeshPro m_activeLoadoutText;
		string m_activeLoadoutString;

		/// <summary>
		/// Set by SkipLobbyFlow and PostFlowCompleted and never cleared in this class, so once it
		/// is set, later skip requests raise nothing.
		/// </summary>
		bool m_lobbyFlowCompleted = false;

		/// <summary>
		/// Raised only by SkipLobbyFlow. The null check there makes a skip with no subscribers a
		/// no-op beyond setting the flag.
		/// </summary>
		public static Action OnSkipPostUiFlow;

		/// <summary>
		/// Every subscription here is removed in OnDisable. PlayerManager.Instance is dereferenced,
		/// so it must exist whenever this component is enabled.
		/// </summary>
		private void OnEnable()
		{
			LobbyManager.OnEnterPreMatch += OnEnterPreMatch;
			LobbyManager.OnEnterPostMatch += OnEnterPostMatch;

			NetworkMain.MatchTypeUpdated += ToggleExhibitionMatch;
			PauseController.OnMatchPaused += OnMatchPaused;
			CountdownHandler.OnCountdownStart += OnCountdownStart;
			PlayerManager.Instance.OnWielderSpawned += OnWielderSpawned;
			PlayerManager.Instance.OnPlayerControlSpawned += OnPlayerControlSpawned;
		}

		private void OnDisable()
		{
			// Stops any pending Invoke calls on this component before the handlers detach.
			CancelInvoke();
			LobbyManager.OnEnterPreMatch -= OnEnterPreMatch;
			LobbyManager.OnEnterPostMatch -= OnEnterPostMatch;

			NetworkMain.MatchTypeUpdated -= ToggleExhibitionMatch;
			PauseController.OnMatchPaused -= OnMatchPaused;
			CountdownHandler.OnCountdownStart -= OnCountdownStart;
			PlayerManager.Instance.OnWielderSpawned -= OnWielderSpawned;
			PlayerManager.Instance.OnPlayerControlSpawned -= OnPlayerControlSpawned;
		}

		/// <summary>
		/// Resets the frame tween, shows the main menu rather than options, and hides both holders,
		/// so nothing shows until ActivateMonolith reveals one. DisableOptions also runs ScaleUp,
		/// which grows the menu parent to 300 and unlocks interaction when it finishes.
		/// </summary>
		private void Awake()
		{
			ResetMonolith();
			DisableOptions();
			DisableHolderObjects();
		}

		/// <summary>
		/// Each call also plays the "off" ready sound, unless that beacon's tweener is unassigned.
		/// </summary>
		private void Start()
		{
			SetPlayerBeaconActive(false);
			SetOpponentBeaconActive(false);
		}

		/// <summary>
		/// Acts only after the match, while the post holder is visible and the flow is not yet
		/// completed.
		/// </summary>
		public void SkipLobbyFlow()
		{
			if (LobbyManager.Instance.IsPreMatchActive || !m_postMatchGo.activeSelf || m_lobbyFlowCompleted)
				return;

			m_lobbyFlowCompleted = true;

			if (OnSkipPostUiFlow == null)
				return;

			OnSkipPostUiFlow();
		}

		/// <summary>
		/// With a second player present, the score is refreshed, the waiting sign follows
		/// IsGameFull and the invite button is hidden.
		/// </summary>
		public void PlayerConnected(bool isPreMatch)
		{
			UpdateMatchScore();

			ToggleAwaitOpponent();
			ToggleInviteButton(false);
		}

		/// <summary>
		/// In pre-match, a departure shows the invite button (if supported), hides all three
		/// buttons and hides the rematch text. After a match, only the continue button is shown,
		/// with message 2.
		/// </summary>
		public void PlayerDisconnected(bool isPreMatch)
		{
			UpdateMatchScore();

			ToggleAwaitOpponent();
			ToggleInviteButton(isPreMatch);
			ToggleReadyRematchButtons(false, false, !isPreMatch);
			UpdateRematchMessage(isPreMatch ? -1 : 2);
		}

		/// <summary>
		/// With no arguments, all three buttons are hidden, then both beacons light up for the
		/// countdown.
		/// </summary>
		void OnCountdownStart()
		{
			ToggleReadyRematchButtons();
			SetPlayerBeaconActive(true);
			SetOpponentBeaconActive(true);
		}

		/// <summary>
		/// In pre-match, a full room shows the ready button and a room that is not full shows
		/// invite. After the match, a full room offers rematch and otherwise continue.
		/// </summary>
		void OnWielderSpawned(Wielder opponent)
		{
			bool isGameFull = PlayerManager.Instance.IsGameFull;

			// Activate initially if both players are in the room.
			if (LobbyManager.Instance.IsPreMatchActive)
			{
				ToggleReadyRematchButtons(isGameFull);
				ToggleInviteButton(!isGameFull);
			}
			else
			{
				ToggleReadyRematchButtons(false, isGameFull, !isGameFull);
			}
		}

		/// <summary>
		/// Pre-match reveals the pre holder through the frame tween and hides the score. Post-match
		/// refreshes the score and reveals the post holder.
		/// </summary>
		void OnPlayerControlSpawned(PlayerControl player)
		{
			if (LobbyManager.Instance.IsPreMatchActive)
			{
				// Hide the score text during pre-game.
				m_scoreText.gameObject.SetActive(false);
				ToggleAwaitOpponent();
				ToggleExhibitionMatch(NetworkMain.Instance.CurrentMatchType);
				ActivateMonolith(true);
			}
			else
			{
				UpdateMatchScore();
				ActivateMonolith(false);
			}
		}

		/// <summary>
		/// Restores the pre-match view for the next match: it swaps the holders back if post is
		/// showing, hides the timer and rematch text, sets the buttons from room fullness, turns
		/// both beacons off and syncs the pause overlay with the game state.
		/// </summary>
		void OnEnterPreMatch()
		{
			// Revert prematch objects if moving to next match.
			if (m_postMatchGo.activeSelf)
			{
				m_postMatchGo.gameObject.SetActive(false);
				m_preMatchGo.gameObject.SetActive(true);
			}

			UpdateTimer(-1);
			UpdateRematchMessage(-1);
			ToggleSocialLeaveButton();
			ToggleAwaitOpponent();
			ToggleReadyRematchButtons(PlayerManager.Instance.IsGameFull);
			ToggleExhibitionMatch(NetworkMain.Instance.CurrentMatchType);
			UpdateNextLevelInfo();

			SetPlayerBeaconActive(false);
			SetOpponentBeaconActive(false);
			OnMatchPaused(GameControl.Instance.IsGamePaused);
		}

		/// <summary>
		/// The post holder itself appears later, when ActivateMonolith's frame tween calls back.
		/// This step sets the match time and end-state texts and hides the timer and invite button.
		/// </summary>
		void OnEnterPostMatch()
		{
			// Disable prematch objects if there are any left.
			m_preMatchGo.gameObject.SetActive(false);

			UpdateTimer(-1);
			ToggleSocialLeaveButton();
			ToggleInviteButton(false);
			ShowMatchTime();

			DisplayEndStateMessage(GameControl.Instance.LobbyArenaControl.MatchEndState);
		}

		void ResetMonolith()
		{
			m_frameTweener.ResetTween();
		}

		/// <summary>
		/// The callback passed to Initiate chooses the holder. In post-match it also starts the
		/// info tweeners and plays music named from the lowercased end state, e.g. EndState.Won
		/// gives "ui_match_won".
		/// </summary>
		void ActivateMonolith(bool preLobby)
		{
			SoundManager.Instance.PlayLocalSoundAtPoint("ui_frame_appear", 1f, m_frameTweener.transform.position, 1);

			m_frameTweener.Initiate(() =>
			{
				if (preLobby)
				{
					m_preMatchGo.SetActive(true);
					OnInfoTweenerCompleted();
				}
				else
				{
					m_postMatchGo.SetActive(true);
					m_infoTweenControl.StartTweeners();
					SoundManager.Instance.PlayMusic(string.Format("ui_match_{0}", GameControl.Instance.LobbyArenaControl.MatchEndState.ToString().ToLower()), 1f);
				}
			});
		}

		void DisableHolderObjects()
		{
			m_preMatchGo.gameObject.SetActive(false);
			m_postMatchGo.gameObject.SetActive(false);
		}

		/// <summary>
		/// All parameters default to false, so a call with no arguments hides all three buttons.
		/// </summary>
		void ToggleReadyRematchButtons(bool readyActive = false, bool rematchActive = false, bool continueActive = false)
		{
			m_readyBtn.SetActive(readyActive);
			m_rematchBtn.SetActive(rematchActive);
			m_continueBtn.SetActive(continueActive);
		}

		void ToggleSocialLeaveButton()
		{
			m_socialRoomLeaveBtn.SetActive(GameControl.Instance.IsPlayerInSocialRoom);
		}

		void ToggleInviteButton(bool preLobby)
		{
			// The button shows only when the argument is true and the game reports invite support.
			m_inviteFriendBtn.SetActive(preLobby && GameControl.Instance.HasInviteSupport);
		}

		void ToggleExhibitionMatch(MatchType matchType)
		{
			// The exhibition note is shown only during pre-match; afterwards it is hidden whatever
			// matchType is.
			m_exhibitionMessageGo.SetActive(LobbyManager.Instance.IsPreMatchActive && matchType == MatchType.Exhibition);
		}

		void ToggleAwaitOpponent()
		{
			m_waitingGo.SetActive(!PlayerManager.Instance.IsGameFull);
		}

		void UpdateNextLevelInfo()
		{
			// Builds the level term from room property "C8". The direct cast requires that
			// property to hold a string.
			m_levelText.text = ScriptLocalization.Get("Levels/" + (string)RoomProperty.GetRoomProperty("C8"));
		}

		/// <summary>
		/// A negative time hides the timer. Otherwise the timer is shown with default float
		/// formatting, e.g. 5 gives "5" and 4.5 gives "4.5".
		/// </summary>
		public void UpdateTimer(float time)
		{
			if (time < 0)
			{
				m_timerText.gameObject.SetActive(false);
				return;
			}

			if (m_timerText.gameObject.activeSelf == false)
				m_timerText.gameObject.SetActive(true);

			m_timerText.text = time.ToString();
		}

		/// <summary>
		/// Order: with no text object nothing happens, a negative index hides the text, then the
		/// index is clamped to 0..2, so 7 shows entry 2. When localRequest is true, the text is
		/// left as it was.
		/// </summary>
		public void UpdateRematchMessage(int messageIndex, bool localRequest = false)
		{
			if (m_rematchText == null)
				return;

			// Hide the info text
			if (messageIndex < 0)
			{
				m_rematchText.gameObject.SetActive(false);
				return;
			}

			messageIndex = Mathf.Clamp(messageIndex, 0, m_rematchInfoText.Length - 1);

			if (localRequest)
				return;

			m_rematchText.text = messageIndex < m_rematchInfoText.Length ? ScriptLocalization.Get(m_rematchInfoText[messageIndex]) : string.Empty;
			m_rematchText.gameObject.SetActive(true);
		}

		/// <summary>
		/// Reads the local "SC" property and the opponent's "SC" when an opponent wielder exists,
		/// or 0 otherwise, e.g. "3 - 1".
		/// </summary>
		void UpdateMatchScore()
		{
			if (m_scoreText == null)
				return;

			int playerScore = (int)PlayerProperty.GetPlayerProperty("SC");
			int opponentScore = (PlayerManager.Instance.GetOpponentWielder() != null) ? (int)PlayerProperty.GetPlayerProperty("SC", PlayerManager.Instance.GetOpponentWielder().Owner) : 0;

			m_scoreText.text = string.Format("{0} - {1}", playerScore, opponentScore);
		}

		public void EmptyLoadoutString()
		{
			m_activeLoadoutText.text = string.Empty;
		}

		/// <summary>
		/// When IsNullOrEmpty reports the loadout as empty, the previously saved string is shown
		/// again. With saveString, whatever is now displayed becomes that saved string.
		/// </summary>
		public void SetLoadoutText(Spell[] loadout, bool saveString)
		{
			m_activeLoadoutText.text = loadout.IsNullOrEmpty() ? m_activeLoadoutString : GetLocalizedSpellList(loadout);

			if (saveString)
				m_activeLoadoutString = m_activeLoadoutText.text;
		}

		/// <summary>
		/// Drops the first six characters of each spell's enum name, looks the rest up under
		/// "Spells/Names/" and puts one name per line. TrimEnd removes the final newline. Enum
		/// names shorter than six characters make Substring throw.
		/// </summary>
		string GetLocalizedSpellList(Spell[] loadout)
		{
			string localizedString = string.Empty;

			foreach (Spell spell in loadout)
			{
				localizedString += ScriptLocalization.Get(string.Format("Spells/Names/{0}", spell.ToString().Substring(6)));
				localizedString += "\n";
			}

			return localizedString.TrimEnd();
		}

		/// <summary>
		/// Splits the end time in seconds into whole minutes and seconds, e.g. 125.7 gives 2 and 5.
		/// </summary>
		void ShowMatchTime()
		{
			if (m_matchTimeParams == null)
				return;

			float matchEndTime = TimeManager.Instance.GetMatchEndTime();

			int mins = Mathf.FloorToInt(matchEndTime / 60f);
			int secs = Mathf.FloorToInt(matchEndTime % 60f);
		
			m_matchTimeParams.SetParameterValue("MATCH_TIME_MIN", mins.ToString(), true);
			m_matchTimeParams.SetParameterValue("MATCH_TIME_SEC", secs.ToString(), true);
		}

		/// <summary>
		/// Draw uses DrawMsg. Won and Lost first fill END_STATE with the localized state, then use
		/// WinLoseMsg when the room is full and OpponentLeftMsg when it is not.
		/// </summary>
		void DisplayEndStateMessage(EndState endState)
		{
			ShowMatchTime();

			string endStateLocTerm = string.Empty;

			switch (endState)
			{
				case EndState.Draw:
				{
					endStateLocTerm = "DrawMsg";
					break;
				}
				case EndState.Won:
				case EndState.Lost:
				{
					if (m_endStateParams != null)
					{
						// Pulling this from endstate explicitly for the localization.
						m_endStateParams.SetParameterValue("END_STATE", ScriptLocalization.Get(string.Format("HUD/EndState/{0}", endState.ToString())), true);
					}
					if (PlayerManager.Instance.IsGameFull)
					{
						endStateLocTerm = "WinLoseMsg";
					}
					else
					{
						endStateLocTerm = "OpponentLeftMsg";
					}
					break;
				}
			}
			if (m_endStateLocalize == null)
				return;

			m_endStateLocalize.SetTerm("HUD/EndState/" + endStateLocTerm);
		}

		/// <summary>
		/// Blocks later SkipLobbyFlow calls. The completion sound plays only when the sound manager
		/// is the lobby variant.
		/// </summary>
		public void PostFlowCompleted()
		{
			m_lobbyFlowCompleted = true;

			SoundManagerLobby soundManager = SoundManager.Instance as SoundManagerLobby;
			if (soundManager != null)
				soundManager.PlayUiFlowComplete();
		}

		public void OnMatchPaused(bool active)
		{
			if (m_pausedGo != null)
				m_pausedGo.SetActive(active);
		}

		public void SetBeaconActive(bool playerBeacon, bool active)
		{
			if (playerBeacon) 
			{
				SetPlayerBeaconActive(active);
			}
			else
			{
				SetOpponentBeaconActive(active);
			}
		}

		/// <summary>
		/// Plays "ui_ready_player" or "ui_ready_off" at the beacon. An unassigned tweener skips
		/// both the sound and the tween.
		/// </summary>
		void SetPlayerBeaconActive(bool active)
		{
			if (m_playerReadyRematchTweener == null)
				return;

			SoundManager.Instance.PlayLocalSoundAtPoint(string.Format("ui_ready_{0}", active ? "player" : "off"), 1f, m_playerReadyRematchTweener.transform.position, 1);

			if (active)
				m_playerReadyRematchTweener.Initiate();
			else
				m_playerReadyRematchTweener.ResetTween();
		}

		/// <summary>
		/// Same as the player beacon, with "ui_ready_opponent" as the on sound.
		/// </summary>
		void SetOpponentBeaconActive(bool active)
		{
			if (m_opponentReadyRematchTweener == null)
				return;

			SoundManager.Instance.PlayLocalSoundAtPoint(string.Format("ui_ready_{0}", active ? "opponent" : "off"), 1f, m_opponentReadyRematchTweener.transform.position, 1);

			if (active)
				m_opponentReadyRematchTweener.Initiate();
			else
				m_opponentReadyRematchTweener.ResetTween();
		}

		public void RequestRematch()
		{
			LobbyManager.Instance.RequestRematch();
		}

		public void ContinueToPreGame()
		{
			LobbyManager.Instance.InitiateRematch(false);
		}

		public void LeaveRoom(bool quitGame)
		{
			GameControl.Instance.LeaveGame(0.1f, false, quitGame);
		}

		/// <summary>
		/// Interaction stays locked for the whole swap: the menu parent shrinks to 0 over 0.25 s,
		/// the menus are swapped, it grows to 300 over 0.25 s, and only then does EnableControls
		/// unlock it.
		/// </summary>
		public void ToggleOptionsActive(bool optionsActive)
		{
			Interactable.LockAllInteraction = true;

			if (optionsActive)
				m_menusParent.DOScale(0, 0.25f).OnComplete(EnableOptions);
			else
				m_menusParent.DOScale(0, 0.25f).OnComplete(DisableOptions);
		}

		void EnableOptions()
		{
			m_menuGo.SetActive(false);
			m_optionGo.SetActive(true);
			ScaleUp();
		}

		void DisableOptions()
		{
			m_menuGo.SetActive(true);
			m_optionGo.SetActive(false);
			ScaleUp();
		}

		void ScaleUp()
		{
			m_menusParent.DOScale(300, 0.25f).OnComplete(EnableControls);
		}

		void EnableControls()
		{
			Interactable.LockAllInteraction = false;
		}

		public void OnInfoTweenerCompleted()
		{
			if (m_playerTweenControl == null)
				return;

			m_playerTweenControl.StartTweeners();
		}

		/// <summary>
		/// Stops if a new pre-match began. If the rating parts are missing, it jumps straight to
		/// stats. Ratings are calculated first. While the season is locked, or room property "C3"
		/// is not 1, the rating tweeners are skipped and stats start at once. Otherwise the rating
		/// animation runs from the previous to the updated Elo values.
		/// </summary>
		public void OnPlayerTweenerCompleted()
		{
			if (LobbyManager.Instance.IsPreMatchActive)
				return;

			if (m_ratingHandler == null || m_ratingTweenControl == null)
			{
				OnRatingTweenerCompleted();
				return;
			}

			m_ratingHandler.CalculateRatings();

			// Skip if in the middle of season switch.
			if (SeasonControl.SeasonLocked || (int)RoomProperty.GetRoomProperty("C3") != 1)
			{
				m_ratingTweenControl.SkipTweeners();
				OnRatingTweenerCompleted();
				return;
			}

			m_ratingTweenControl.StartTweeners();

			m_ratingHandler.StartTweeners(GameControl.Instance.LobbyArenaControl.PrevEloRatings, GameControl.Instance.LobbyArenaControl.UpdatedEloRatings);
		}

		/// <summary>
		/// Next step of the chain after ratings. The pre-match guard stops it if a new match has
		/// begun.
		/// </summary>
		public void OnRatingTweenerCompleted()
		{
			if (LobbyManager.Instance.IsPreMatchActive)
				return;

			if (m_statsTweenControl == null)
				return;

			m_statsTweenControl.StartTweeners();
		}

		/// <summary>
		/// Last step shown here: experience gain is calculated once the stats animation ends,
		/// unless a new pre-match has begun.
		/// </summary>
		public void OnStatsTweenerCompleted()
		{
			if (LobbyManager.Instance.IsPreMatchActive)
				return;

			if (m_experienceHandler == null)
				return;

			m_experienceHandler.CalculateExperienceGain();
		}
	}
}
