/*
 * Daydream implementation of the platform layer: reports fixed platform settings, signs in through
 * a PlayGames component, serves leaderboards and achievements, handles the system menu button and
 * picks an input controller. Sign-in is asynchronous: CanGetLoggedInUser starts Play.SignIn,
 * GetUserCallback only records the result, and Update then starts the GetUser coroutine, which
 * sets the account and encryption IDs and reports them to GameControl. A failed first attempt
 * falls back to the device identifier and retries sign-in once before reporting. In the editor,
 * sign-in, Play initialisation and achievement calls are skipped.
 */
namespace Assets.Scripts.Platform
{
	using System.Collections;
	using UnityEngine;
	using Assets.Scripts.Enums;
	using Assets.Scripts.Interfaces;
	using Assets.Scripts.UI.HUD;
	using Assets.Scripts.WandsInput;
	using Assets.Scripts.PlayFab;
	using Assets.Scripts.Network;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class DaydreamPlatform : Platform, IPlatformAchievements
	{
		public override PlatformType Type
		{
			get
			{
				return PlatformType.Daydream;
			}
		}

		public override LaunchType LaunchType
		{
			get
			{
				return LaunchType.Normal;
			}
		}

		public override CloudRegionCode[] AvailableRegions
		{
			get
			{
				// A new one-element array is built on every read.
				return new CloudRegionCode[]
				{
					CloudRegionCode.us,
				};
			}
		}

		public override bool HasInitialized
		{
			get
			{
				return m_hasInitialized;
			}
		}

		public override string SignInErrorMessage
		{
			get
			{
				return "Sign-in fail Google";
			}
		}

		public override bool AllowsPositionTracking
		{
			get
			{
				return false;
			}
		}

		public bool UsingInstantPreview { get; private set; }

		/// <summary>
		/// Lazily finds a PlayGames component on this object, adds one if none exists, and caches
		/// it in m_play.
		/// </summary>
		public PlayGames Play
		{
			get
			{
				if (m_play == null)
				{
					m_play = gameObject.GetComponent<PlayGames>();

					if (m_play == null)
					{
						m_play = gameObject.AddComponent<PlayGames>();
					}
				}

				return m_play;
			}
		}

		[SerializeField]
		PlayGames m_play;

		/// <summary>
		/// Set by CanGetLoggedInUser to allow one retry in GetUser; cleared when that retry is
		/// used.
		/// </summary>
		bool m_forceSignIn;
		bool m_hasInitialized;
		/// <summary>
		/// Written by GetUserCallback and consumed by Update, so the sign-in result is handled from
		/// the frame loop rather than inside the callback.
		/// </summary>
		bool m_didGetUserCallback;
		bool m_userCallbackSuccess;

		IPlatformInput m_inputController;

		public override void InitializeCore()
		{
			// The object is activated before the editor check, so it becomes active in the editor
			// too.
			gameObject.SetActive(true);

			if (Application.isEditor)
			{
				return;
			}

			if (Play == null)
			{
				GameControl.PrintDebug("Play is null!", true);
			}
			else
			{
				GameControl.PrintDebug("Play.Init", false);

                Play.Init();
			}
		}

		#region Unity Methods

		private void Start()
		{
			// Set in Start, so a CreateInputController call made before Start runs sees false.
			UsingInstantPreview = GameObject.FindObjectOfType<InstantPreviewHelper>() != null;
		}

		private void Update()
		{
			// In Unity the Android back button also reports as Escape.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}

			if (m_didGetUserCallback)
			{
				// Cleared before the coroutine starts so each callback starts GetUser only once.
				m_didGetUserCallback = false;

				StartCoroutine(GetUser(m_userCallbackSuccess));
			}
		}

		#endregion

		#region Login

		/// <summary>
		/// Gets the local user.
		/// </summary>
		public override bool CanGetLoggedInUser(bool forcePush = false)
		{
			// Every call re-arms the single retry used by GetUser.
			m_forceSignIn = true;

			if (Application.isEditor)
			{
				// In the editor no sign-in happens: the platform counts as initialised and the
				// method returns false without calling SignIn.
				m_hasInitialized = true;

				return false;
			}
			else if (Play == null)
			{
				return false;
			}
			else
			{
                Play.SignIn(GetUserCallback);

				return true;
			}
		}

		IEnumerator GetUser(bool success)
		{
			GameControl.PrintDebug("GetUserCallback(" + success + ")", false);

			yield return new WaitForEndOfFrame();

			m_hasInitialized = true;

			if (success == true)
			{
				AccountID = Play.GetPlayerName();
				EncryptionID = Play.GetPlayerID();

				PlayerProperty.SetPlayerProperty("ID", EncryptionID);
			}
			else
			{
				if (m_forceSignIn)
				{
					m_forceSignIn = false;

					// Device identifier fallback: AccountID keeps the first 18 characters (20
					// minus the length of "G_"), so "G_" + AccountID has 20 characters; Substring
					// throws if the identifier is shorter than 18.
					EncryptionID = SystemInfo.deviceUniqueIdentifier;
					AccountID = EncryptionID.Substring(0, (20 - "G_".Length));

					PlayerProperty.SetPlayerProperty("ID", EncryptionID);

					GameControl.PrintDebug("Google retry sign-in.", true);

                    // The yield break below means this pass reports nothing; the retried callback
                    // starts a new GetUser, and because m_forceSignIn is now false, a second
                    // failure takes the else branch and is reported.
                    Play.SignIn(GetUserCallback);

					yield break;
				}
				else
				{
					EncryptionID = SystemInfo.deviceUniqueIdentifier;
					AccountID = EncryptionID.Substring(0, (20 - "G_".Length));

					GameControl.PrintDebug("Couldn't sign in!\nPlease activate auto sign-in on your Google play account!", true);
				}
			}

			// Reached on success and after the second failure; the account ID always carries the
			// "G_" prefix, and success passes on the sign-in result.
			GameControl.Instance.AccountIDFetchComplete(new PlayFabManager(), "G_" + AccountID, EncryptionID, success);
		}

		void GetUserCallback(bool success)
		{
			m_userCallbackSuccess = success;
			m_didGetUserCallback = true;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Called when a player win/loses to update their rating.
		/// </summary>
		public override void UpdateRating(int newRating)
		{
			GameControl.Instance.UpdateELO(newRating, true);
		}

		public void GetLeaderboardEntries(Action<List<PlayGames.LeaderboardGPGS>> loadedLeaderboard, int socialIndex)
		{
			// Without an account ID nothing is requested and loadedLeaderboard is never called.
			if (string.IsNullOrEmpty(AccountID))
			{
				return;
			}

			// Index 0 loads top scores; 1 and 2 load player scores and differ only in the fourth
			// argument; any other index does nothing.
			switch (socialIndex)
			{
				case 0:
					Play.LoadTopScores(loadedLeaderboard, "LEADERBOARD_ID_PLACEHOLDER", 2, 0, 10, true);
					break;
				case 1:
					Play.LoadPlayerScores(loadedLeaderboard, "LEADERBOARD_ID_PLACEHOLDER", 2, 0, 10, true);
					break;
				case 2:
					Play.LoadPlayerScores(loadedLeaderboard, "LEADERBOARD_ID_PLACEHOLDER", 2, 1, 10, true);
					break;
			}
		}

		public override void OnSystemMenuPress(bool inWorkshop, bool applicationPaused)
		{
			// Outside the editor, a menu press in the workshop quits the application.
			if (inWorkshop && !Application.isEditor)
			{
				Application.Quit();

				return;
			}

			// Checks run in order: no SceneControl quits, no HUD ignores the press, an active end
			// menu only repositions the HUD, and otherwise the menu opens unless the application
			// is paused.
			if (SceneControl.Instance == null)
			{
				Application.Quit();
			}
			else if (HUD.Instance == null)
			{
				return;
			}
			else if (HUD.Instance.IsEndMenuActive)
			{
				HUD.Instance.UpdatePosition();
			}
			else if (!applicationPaused)
			{
				HUD.Instance.DisableNotification(true);
				HUD.Instance.ToggleMenuActive(true);
			}
		}

		#endregion

		public override List<Language> GetAvailableLanguages()
		{
			// Builds a new list on each call, with the base languages first and the
			// Google-exclusive ones after them.
			return Constants.BaseLanguages.Concat(Constants.GoogleExclusiveLanguages).ToList();
		}

		#region (Interface) IPlatformAchievements

		/// <summary>
		/// Loads the achievements from the server.
		/// </summary>
		public void LoadAchievements()
		{
			if (Application.isEditor == false)
			{
				Play.LoadAchievements(AchievementLoadCallback, true);
			}
		}

		/// <summary>
		/// Returns early with a debug message when the list is null or empty.
		/// </summary>
		void AchievementLoadCallback(List<PlayGames.AchievementGPGS> achievements)
		{
			if (achievements == null)
			{
				GameControl.PrintDebug("Achievements is null!", false);

				return;
			}

			if (achievements.Count == 0)
			{
				GameControl.PrintDebug("Achievements is empty!", false);

				return;
			}

			string debugMessage = string.Empty;
			
			for (int i = 0; i < achievements.Count; i++)
			{
				debugMessage = debugMessage + "achievement: " + achievements[i].name + ", state: " + achievements[i].state + "\n";
			}
		}

		/// <summary>
		/// Unlocks the achievement from the server.
		/// </summary>
		public void UnlockAchievement(WandsAchievement achievementType)
		{
			string achievementID = string.Empty;

			// Achievement types without an ID mapping are ignored, and the editor never calls
			// Play.
			if (CanGetAchievementID(out achievementID, achievementType))
			{
				if (Application.isEditor == false)
				{
					Play.UnlockAchievement(achievementID);
				}
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Increments the achievement on the server.
		/// </summary>
		public void IncrementAchievement(WandsAchievement achievementType, int increment)
		{
			string achievementID = string.Empty;

			if (CanGetAchievementID(out achievementID, achievementType))
			{
				if (Application.isEditor == false)
				{
					Play.IncrementAchievement(achievementID, increment);
				}
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Checks if an achievement can be fetched from this platform.
		/// </summary>
		public bool CanGetAchievementID(out string achievementId, WandsAchievement achievementType)
		{
			// Starts empty, so unmapped types leave it empty and the method returns false; only
			// the six cases below return true.
			achievementId = string.Empty;

			switch (achievementType)
			{
				case WandsAchievement.Craftsman:
					achievementId = "ACHIEVEMENT_ID_CRAFTSMAN";
					break;
				case WandsAchievement.Duelist:
					achievementId = "ACHIEVEMENT_ID_DUELIST";
					break;
				case WandsAchievement.Wands:
					achievementId = "ACHIEVEMENT_ID_WANDS";
					break;
				case WandsAchievement.Winner:
					achievementId = "ACHIEVEMENT_ID_WINNER";
					break;
				case WandsAchievement.Addict:
					achievementId = "ACHIEVEMENT_ID_ADDICT";
					break;
				case WandsAchievement.TrainingForDummies:
					achievementId = "ACHIEVEMENT_ID_TRAINING_FOR_DUMMIES";
					break;
			}

			return !string.IsNullOrEmpty(achievementId);
		}

		#endregion

		#region (Interface) IPlatformInput

		/// <summary>
		/// Initializes the activated input type.
		/// </summary>
		/// <returns>The input controller.</returns>
		public override IPlatformInput CreateInputController()
		{
			// The editor uses mouse input unless an InstantPreviewHelper was found in Start;
			// otherwise swipe input is chosen when the control scheme is Swipe or an
			// EulaController instance exists, and point input in all other cases.
			if (Application.isEditor && !UsingInstantPreview)
			{
				m_inputController = new MouseInput();
			}
			else if (
				GameControl.Instance.ControlScheme == WandInput.Swipe ||
				EulaController.Instance != null)
			{
				m_inputController = new DaydreamInputSwipe();
			}
			else
			{
				m_inputController = new DaydreamInputPoint();
			}

			// The chosen controller is also kept in m_inputController.
			return m_inputController;
		}

		#endregion
    }
}
