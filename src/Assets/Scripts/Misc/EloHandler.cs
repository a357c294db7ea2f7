using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Misc
{
    /// <summary>
    /// Elo ratings of a duel: index 0 is the local player, index 1 the opponent.
    /// </summary>
    public class EloHandler
    {
        private const int DefaultRating = 1500;
        /// <summary>
        /// Marks a rating that couldn't be read. It is never used as a real rating.
        /// </summary>
        private const int NoRating = int.MinValue;

        private int[] m_startScores = { DefaultRating, DefaultRating };

        /// <summary>Takes both players' ratings (player property "EL") as the match starts.</summary>
        public void SetStartValues()
        {
            // Unreadable ratings start at 1500.
            m_startScores = ReadScores();
            for (int i = 0; i < m_startScores.Length; i++)
            {
                if (m_startScores[i] == NoRating)
                {
                    m_startScores[i] = DefaultRating;
                }
            }
        }

        /// <summary>The ratings as the match started; with refresh, re-read from the players where they can be.</summary>
        public int[] GetPlayerScores(bool refresh)
        {
            if (refresh)
            {
                int[] current = ReadScores();
                for (int i = 0; i < current.Length; i++)
                {
                    // Values of 0 or below, NoRating included, keep the earlier rating. The
                    // refreshed values then replace the stored start ratings.
                    if (current[i] <= 0)
                    {
                        current[i] = m_startScores[i];
                    }
                }
                m_startScores = current;
            }
            // Returns a copy so callers can't change the stored ratings.
            return (int[])m_startScores.Clone();
        }

        /// <summary>
        /// New ratings after a ranked match ended with endState (seen by the local player), by the Elo formula
        /// with EloUtils' K-factor; the local player's new rating is passed on to be saved.
        /// </summary>
        public int[] GetUpdatedRatings(EndState endState)
        {
            int[] scores = GetPlayerScores(false);

            // Expected score of the local player. For example, 1500 against 1700 gives 1 / (1 +
            // 10^0.5) ≈ 0.24.
            float expectedLocal = 1f / (1f + Mathf.Pow(10f, (scores[1] - scores[0]) / 400f));
            float expectedOpponent = 1f - expectedLocal;

            // Any end state other than Won or Lost counts as a draw, 0.5.
            float resultLocal = 0.5f;
            if (endState == EndState.Won)
            {
                resultLocal = 1f;
            }
            else if (endState == EndState.Lost)
            {
                resultLocal = 0f;
            }
            float resultOpponent = 1f - resultLocal;

            // Continuing the example with a K-factor of 32, a win gives 1500 + 32 × 0.76 ≈ 1524.
            int[] updated =
            {
                Mathf.RoundToInt(scores[0] + EloUtils.GetKFactor(scores[0]) * (resultLocal - expectedLocal)),
                Mathf.RoundToInt(scores[1] + EloUtils.GetKFactor(scores[1]) * (resultOpponent - expectedOpponent))
            };

            // Only the local player's rating is saved, and only when GameControl and its Player
            // exist.
            if (GameControl.Instance != null && GameControl.Instance.Player != null)
            {
                GameControl.Instance.TryUpdatePlayerRating(updated[0]);
            }

            return updated;
        }

        private static int[] ReadScores()
        {
            int[] scores = { NoRating, NoRating };
            if (PhotonNetwork.player != null)
            {
                scores[0] = ReadScore(PhotonNetwork.player);
            }

            // The opponent is the other player who plays ("WI"), not a spectator.
            PhotonPlayer opponent = PhotonNetwork.otherPlayers == null ? null
                : PhotonNetwork.otherPlayers.FirstOrDefault(player => player.customProperties["WI"] is bool && (bool)player.customProperties["WI"]);
            // With no playing opponent, index 1 stays NoRating.
            if (opponent != null)
            {
                scores[1] = ReadScore(opponent);
            }
            return scores;
        }

        private static int ReadScore(PhotonPlayer player)
        {
            object value = PlayerProperty.GetPlayerProperty("EL", player);
            // Any value not stored as an int counts as no rating.
            return value is int ? (int)value : NoRating;
        }
    }
}
