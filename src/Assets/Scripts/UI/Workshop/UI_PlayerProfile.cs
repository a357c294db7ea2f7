/*
 * Refreshes the workshop profile panel each time it is enabled: rating number, localized rating
 * title, lock icon, matches played and experience display. Values are read from GameControl's
 * player on every enable, so reopening the panel shows current data. Each serialized reference is
 * checked for null before use, so any of them may be left unassigned.
 */
using TMPro;
using UnityEngine;
using I2.Loc;
using I2.Loc.SimpleJSON;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI.Workshop
{
    public class UI_PlayerProfile : MonoBehaviour
    {
        // required references
        [SerializeField]
        private TextMeshProUGUI m_rating;
        [SerializeField]
        private Localize m_ratingTitle;
        [SerializeField]
        private GameObject m_ratingLock;
        // optional connections
        [SerializeField]
        private TextMeshProUGUI m_matchesPlayed;
        [SerializeField]
        private UI_ExpHandler m_expHandler;
        #region behaviour
        private void OnEnable()
        {
            UpdateRating();
            UpdateMatchesPlayed();

            if (m_expHandler != null)
            {
                m_expHandler.UpdateUI();
            }
        }
        #endregion

        /// <summary>
        /// The rating number and title show only once the rating is unlocked, and the lock shows
        /// otherwise. The title term is "Rating/" followed by PlayerUtils' title for the current
        /// rating.
        /// </summary>
        private void UpdateRating()
        {
            if (m_rating != null)
            {
                m_rating.text = GameControl.Instance.Player.HasUnlockedRating ? GameControl.Instance.Player.Rating.ToString() : string.Empty;                
            }

            if (m_ratingTitle != null)
            {
                m_ratingTitle.SetTerm("Rating/" + PlayerUtils.RatingToTitle(GameControl.Instance.Player.Rating));
                m_ratingTitle.gameObject.SetActive(GameControl.Instance.Player.HasUnlockedRating);
            }

            if (m_ratingLock != null)
            {
                m_ratingLock.SetActive(!GameControl.Instance.Player.HasUnlockedRating);
            }
        }

        private void UpdateMatchesPlayed()
        {
            // Does nothing when there is no label or no player yet.
            if (m_matchesPlayed == null || GameControl.Instance.Player == null) return;

            m_matchesPlayed.text = GameControl.Instance.Player.Data.MatchData.MatchesPlayed.ToString();
        }
    }
}
