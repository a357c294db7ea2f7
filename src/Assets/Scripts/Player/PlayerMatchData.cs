/*
 * Stores a player's match statistics: the number of matches played and won, the dates of the last
 * match and last win, and a labelled text dump of all four.
 */
using System;

namespace Assets.Scripts.Player
{
    public class PlayerMatchData
    {
        public DateTime LastMatchDate { get; set; }
        public DateTime LastWinDate { get; set; }
        public int MatchesPlayed { get; set; }
        public int MatchesWon { get; set; }

        public override string ToString()
        {
            return "[PlayerMatchData] LastMatchDate: " + LastMatchDate + " | LastWinDate: " + LastWinDate + " | MatchesPlayed: " + MatchesPlayed + " | MatchesWon: " + MatchesWon;
        }
    }
}
