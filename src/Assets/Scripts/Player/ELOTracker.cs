using UnityEngine;
using Oculus.Platform;
using Oculus.Platform.Models;

public class ELOTracker : MonoBehaviour { 
	#region Variables
	private const int DefaultELORating = 1500;
	/// <summary>
	/// Index 0 holds the local player's value and index 1 the remote player's.
	/// </summary>
	private int[] m_playerScores = null;
	private int[] m_playerPlatforms = null;
	private int m_newRating = 0;
	#endregion
	#region Properties
	/// <summary>
	/// Built on first read, so this never returns null.
	/// </summary>
	public int[] PlayerScores {
		get {
			if( m_playerScores == null ) {
				OnReset();
			}
			return m_playerScores;
		}
	}
	#endregion
	#region Unity Methods
	private void OnEnable() {
		SceneControl.onReset += OnReset;
	}

	private void OnDisable() {
		SceneControl.onReset -= OnReset;
	}
	#endregion

	#region Elo Methods
	// Set both players' elo ratings
	private void OnReset() {
		m_playerScores = new int[2]{ DefaultELORating, DefaultELORating };
		m_playerPlatforms = new int[2];

		// Spectators keep the default ratings and platforms.
		if( SceneControl.Instance.LocalSpectator != null ) {
			return;
		}

		foreach( Wielder wielder in SceneControl.sm_allWielders ) {
			// Each wielder lands in slot 0 or 1 by locality, so if there are more than two, a
			// later one overwrites an earlier one.
			m_playerScores[wielder.Owner.isLocal ? 0 : 1] = (int)PlayerProperty.GetPlayerProperty("EL", wielder.Owner);
			m_playerPlatforms[wielder.Owner.isLocal ? 0 : 1] = (int)PlayerProperty.GetPlayerProperty("PF", wielder.Owner);
		}
	}

	// Local only scores for methods outside the SceneControl
	public int[] GetUpdatedRatings( HUD.EndStates endState ) {
		if (SceneControl.Instance.LocalSpectator != null) {
			return null;
		}
		if( m_playerScores == null || m_playerScores.Length == 0 ) {
			OnReset();
		}
		return GetUpdatedRating( endState, m_playerScores );
	}

	// For fetching scores in network mode
	public int[] GetUpdatedRating( HUD.EndStates endState, int[] eloRatings ) {
		if (SceneControl.Instance.LocalSpectator != null) {
			return null;
		}
		// Don't update the elo value if the player data failed to properly load 
		if( ( int )RoomProperty.GetRoomProperty( "R1" ) == 0 ) {
			// Returns the stored scores unchanged, with no calculation and no server update.
			return m_playerScores;
		}
		// Invalid amount of players
		if( eloRatings.Length != 2 ) {
			// -1 in both slots marks a player count other than two.
			return new int[2]{ -1, -1 };
		}
		return CalculateAndReturnELO (endState, eloRatings);
	}

	// Perform the elo calculation based on the provided end state
	private int[] CalculateAndReturnELO( HUD.EndStates endState, int[] eloRatings ) {
		int playerOneScore = eloRatings [0];
		int playerTwoScore = eloRatings [1];

		// Standard Elo expectation. For 1500 vs 1500, both deltas are equal, so each expected
		// score is 0.5.
		float deltaOne = Mathf.Pow (10, (playerOneScore / 400f));
		float deltaTwo = Mathf.Pow (10, (playerTwoScore / 400f));

		float oScoreOne = (deltaOne / (deltaOne + deltaTwo)); // Power levels for the players
		float oScoreTwo = (deltaTwo / (deltaOne + deltaTwo));

		// Any end state other than Won or Lost counts as a draw.
		float winOne = 0.5f;
		float winTwo = 0.5f;
		switch (endState) {
			case HUD.EndStates.Won :
				winOne = 1f;
				winTwo = 0f;
				break;
			case HUD.EndStates.Lost :
				winOne = 0f;
				winTwo = 1f;
				break;
		}

		// K-factor 32. Winning at 1500 vs 1500 gives 1500 + 32 * 0.5 = 1516, and the loser gets
		// 1484.
		playerOneScore = Mathf.RoundToInt (playerOneScore + 32f * (winOne - oScoreOne));
		playerTwoScore = Mathf.RoundToInt (playerTwoScore + 32f * (winTwo - oScoreTwo));
		// If on an unrated device
		if( m_playerPlatforms[0] == 1 ) {
			playerOneScore = DefaultELORating;
		}
		if( m_playerPlatforms[1] == 1 ) {
			playerTwoScore = DefaultELORating;
		}
		// Only the local player's new rating is sent to the server.
		TryUpdatePlayerRating (playerOneScore);
		return new int[2]{ playerOneScore, playerTwoScore };
	}

	// Set the new server rating after the verifying the user
	private void TryUpdatePlayerRating( int newRating ) {
		// Stored because the GearVR path reads it later, in the nonce callback.
		m_newRating = newRating;
		// Platforms other than GearVR and Daydream send no update.
		switch (GameControl.Platform.Type) {
			case PlatformTypes.GearVR :
				(GameControl.Platform as OculusBridge).GetUserNonce (UpdatePlayerRating);
				break;
			case PlatformTypes.Daydream :
				GameControl.Instance.UpdateELO( newRating );
				break;
		}
	}

	// Update the location of the rating in the server on verification success
	private void UpdatePlayerRating( Message<UserProof> msg ) {
		if (!msg.IsError) {
			GameControl.Instance.UpdateELO (m_newRating, true);
		} else {
			Error error = msg.GetError ();
			ELODebug("Couldn't confirm player credentials: " + error.Message);
		}
	}

	private void ELODebug( string msg ) {
		if (SceneControl.Instance == null || SceneControl.Instance.LocalPlayer == null) {
			return;
		}
		SceneControl.Instance.LocalPlayer.Wielder.WriteDebug( msg );
	}
	#endregion
}
