/*
 * Computes end-of-match relic dust rewards and shows them in TypogenicText labels. CalculateScore
 * builds two parallel strings through AddScore: labels go in scores[0] and "N rd" amounts in
 * scores[1]. While m_awardPoints is set, AddScore also sums the amounts into m_scoreTotal[0].
 * Single-player awards only a flat win bonus. Online play combines base, daily, win-condition,
 * damage and first-blood bonuses from ScoreValues. The total is added to GameControl.RelicDust,
 * capped at the maximum, and a save is scheduled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScoreTracker : MonoBehaviour {
	public const string
	BASE = "Base",
	PLAY_FIRST = "First match of the day",
	WIN_FIRST = "First win of the day",
	WIN_FLAWLESS = "Flawless win",
	WIN_NO_PICKUP = "Win without pickups",
	FIRST_BLOOD = "First blood",
	HIGHEST_DMG = "Dealt most damage";


	/// <summary>
	/// The keys double as the label text shown on screen.
	/// </summary>
	public Dictionary<string, int> ScoreValues = new Dictionary<string, int> ()
	{
		{ BASE, 100 },
		{ PLAY_FIRST, 50 },
		{ WIN_FIRST, 20 },
		{ WIN_FLAWLESS, 20 },
		{ WIN_NO_PICKUP, 20 },
		{ FIRST_BLOOD, 10 },
		{ HIGHEST_DMG, 10 }
	};


	[SerializeField] private TypogenicText[] m_scoresTotal;
	[SerializeField] private TypogenicText[] m_scoresInfo;
	[SerializeField] private TypogenicText[] m_scores;
	private int[] m_scoreTotal;
	private bool m_awardPoints;


	public void ResetScore ()
	{
		// WriteScore only clears the totals when m_awardPoints is false. After an online match the
		// flag stays true, so this rewrites the total instead.
		WriteScore (new string[] { string.Empty, string.Empty }, true);
	}


	public void CalculateScore (bool dealtMostDamage)
	{
		// The total is reset on each call. Without a local player, nothing is written.
		m_scoreTotal = new int[2];

		if (SceneControl.Instance.LocalPlayer == null) {
 			return;
		}

		string[] scores = new string[] { string.Empty, string.Empty };

		if (GameControl.IsSinglePlayer) {
			m_awardPoints = true;
			if (SceneControl.Instance.Winner == SceneControl.Instance.LocalPlayer.Wielder) {
				// A single-player win is a flat 20, not taken from ScoreValues.
				AddScore (ref scores, "Win", 20);
				GameControl.RelicDust += m_scoreTotal[0];
				if (GameControl.RelicDust > Constants.Rules.DEFAULT_RELIC_DUST_MAX) {
					GameControl.RelicDust = Constants.Rules.DEFAULT_RELIC_DUST_MAX;
				}
			}
			// This line is still added while awarding is on. After awarding turns off, later lines
			// add labels only and their values are ignored.
			AddScore (ref scores, "Total Relic dust", GameControl.RelicDust);
			m_awardPoints = false;
			AddScore (ref scores, "___________________________", 0);
			AddScore (ref scores, "Play online to increase your\nRelic Dust earnings.", 0);
			WriteScore (scores);
			GameControl.Instance.WaitThenSave(0.001f);
			return;
		}

		m_awardPoints = true;
		Wielder localWielder 	= SceneControl.Instance.LocalPlayer.Wielder;
		bool win 				= SceneControl.Instance.Winner == localWielder;

		if (m_awardPoints) {
            // The base is 100 on a win and 100/5 = 20 on a loss.
            AddScore(ref scores, BASE, win ? ScoreValues[BASE] : ScoreValues[BASE] / 5);
        }

        if (m_awardPoints) {
            // DateTime.Equals compares full ticks, so the stored date must be a midnight value
            // such as DateTime.Today to count as today.
            if (!DateTime.Equals(GameControl.LastSaveDate, DateTime.Now.Date)) {
                AddScore(ref scores, PLAY_FIRST, ScoreValues[PLAY_FIRST]);
                GameControl.LastSaveDate = DateTime.Today;
            }
        }

        if (win) {
		    if (m_awardPoints) {
		        if (!DateTime.Equals(GameControl.LastSaveDateWin, DateTime.Now.Date)) {
		            AddScore(ref scores, WIN_FIRST, ScoreValues[WIN_FIRST]);
		            GameControl.LastSaveDateWin = DateTime.Today;
		        }
		    }

		    // Only exactly 100 HP counts as flawless.
		    if (localWielder.HP == 100f) {
		        AddScore(ref scores, WIN_FLAWLESS, ScoreValues[WIN_FLAWLESS]);
		    }

		    // The bonus applies when the owner's "G4" player property reads 0.
		    if ((int)PlayerProperty.GetPlayerProperty("G4", localWielder.Owner) == 0) {
		        AddScore(ref scores, WIN_NO_PICKUP, ScoreValues[WIN_NO_PICKUP]);
		    }
		}

        if (dealtMostDamage) {
            AddScore(ref scores, HIGHEST_DMG, ScoreValues[HIGHEST_DMG]);
        }

        int firstBlood 	= (int)RoomProperty.GetRoomProperty("G0");
        int local 		= localWielder.ViewID;
        // The bonus is added when room property "G0" holds a positive ID different from the local
        // wielder's ViewID.
        if (firstBlood > 0 && firstBlood != local) {
            AddScore(ref scores, FIRST_BLOOD, ScoreValues[FIRST_BLOOD]);
        }

        // "G0" is set to -1 so the next match does not see this match's value.
        RoomProperty.SetRoomProperty("G0", -1);

        if (m_awardPoints && localWielder.Owner.isLocal) {
		    GameControl.RelicDust += m_scoreTotal[0];
		    if (GameControl.RelicDust > Constants.Rules.DEFAULT_RELIC_DUST_MAX) {
		        GameControl.RelicDust = Constants.Rules.DEFAULT_RELIC_DUST_MAX;
		    }
		}

        GameControl.Instance.WaitThenSave(0.001f);
        WriteScore(scores);
	}


	private void AddScore (ref string[] score, string addOn, int value)
	{
		// Entries after the first are separated by a newline. When awarding is off, the label gets
		// an extra newline and no amount is added.
		score[0] += string.Format ("{0}{1}", string.IsNullOrEmpty (score[0]) ? string.Empty : "\n", addOn);
		if (!m_awardPoints) {
			score[0] += "\n";
		}
		else if (value >= 0) {
			m_scoreTotal[0] += value;
			score[1] += string.Format ("{0}{1} rd", string.IsNullOrEmpty (score[1]) ? string.Empty : "\n", value);
		}
	}


	private void WriteScore (string[] score, bool clearTotals = false)
	{
		for (int i = 0; i < 2; i ++) {
			TypogenicText denotation = m_scoresTotal[i];
			if (denotation != null) {
				if (m_awardPoints) {
					// Only index 0 shows the total, with "(Maxed)" appended when it equals the
					// cap.
					m_scoresTotal[i].Text = i == 0 ? string.Format ("Total: {0} rd {1}", GameControl.RelicDust, 
						GameControl.RelicDust == Constants.Rules.DEFAULT_RELIC_DUST_MAX ? "(Maxed)" : string.Empty) : string.Empty;
				} else if (clearTotals) {
					m_scoresTotal[i].Text = string.Empty;
				}
			}
			m_scoresInfo[i].Text 	= i == 0 ? score[i] : string.Empty;
			// Index 0 of m_scores receives the amount column, score[1]. Both index-1 labels are
			// cleared.
			m_scores[i].Text 		= i == 0 ? score[i + 1] : string.Empty;
		}
	}
}
