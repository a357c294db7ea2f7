/*
 * Shows the post-match rating change for the player and the opponent in the lobby.
 * CalculateRatings fills the labels with the starting state, and StartTweeners then counts each
 * rating to its new value while the add-on counts the change down to zero. SkipCounters, hooked to
 * LobbyUI.OnSkipPostUiFlow while enabled, stops the counting and jumps to the end state. Index 0
 * of each rating array is the player and index 1 the opponent; the player appears only with
 * ratings unlocked, the opponent only in a full game with a previous rating above zero.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Lobby
{
    public class RatingHandler : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.AudioSource m_ratingTickSource;

        [Header("Player")]
        [SerializeField]
        private TMPro.TextMeshPro m_playerRating;

        [SerializeField]
        private TMPro.TextMeshPro m_playerRatingAddOn;
        
        [SerializeField]
        private TMPro.TextMeshPro m_playerRatingParanthesis;

        [Header("Opponent")]
        [SerializeField]
        private TMPro.TextMeshPro m_opponentRating;

        [SerializeField]
        private TMPro.TextMeshPro m_opponentRatingAddOn;

        [SerializeField]
        private TMPro.TextMeshPro m_opponentRatingParanthesis;
        
        /// <summary>
        /// Seconds before the counters start, and how long each one runs.
        /// </summary>
        private float m_counterDelay = 1f;

        private float m_counterSpeed = 1f;

        private void OnEnable()
        {
            LobbyUI.OnSkipPostUiFlow += SkipCounters;
        }

        private void OnDisable()
        {
            LobbyUI.OnSkipPostUiFlow -= SkipCounters;
        }

        public void CalculateRatings()
        {
            var prevRatings = GameControl.Instance.LobbyArenaControl.PrevEloRatings;
            var newRatings = GameControl.Instance.LobbyArenaControl.UpdatedEloRatings;

            if(GameControl.Instance.Player.HasUnlockedRating)
            {
                // The shown change is capped at ±32: from 1200 to 1250 the label starts at 1200
                // with an add-on of 32.
                var playerDiff = Mathf.Clamp(newRatings[0] - prevRatings[0], -32, 32);
                m_playerRating.text = string.Format("{0}", prevRatings[0]);
                m_playerRatingAddOn.text = string.Format("{0}", playerDiff);
                // The bracketed change stays after the add-on has counted down or been cleared.
                m_playerRatingParanthesis.text = string.Format("({0})", playerDiff);
            }
            else
            {
                EmptyRating();   
            }

            if(PlayerManager.Instance.IsGameFull && prevRatings[1] > 0)
            {
                var opponentDiff = Mathf.Clamp(newRatings[1] - prevRatings[1], -32, 32);
                // The opponent starts from the new rating minus the capped change, which equals
                // the previous rating unless the change exceeds 32; from 1000 to 1050 it starts at
                // 1018.
                m_opponentRating.text = string.Format("{0}", newRatings[1] - opponentDiff);
                m_opponentRatingAddOn.text = string.Format("{0}", opponentDiff);
                m_opponentRatingParanthesis.text = string.Format("({0})", opponentDiff);
            }
            else
            {
                EmptyRating(true);
            }
        }

        public void StartTweeners(int[] prevRatings, int[] ratings)
        {
            if(GameControl.Instance.Player.HasUnlockedRating)
            {
                var playerDiff = Mathf.Clamp(ratings[0] - prevRatings[0], -32, 32);
                // The counter runs to the actual new rating, while the add-on counts down the
                // capped change.
                StartPlayerRatingCounter(prevRatings[0], ratings[0], playerDiff);
            }

            if(PlayerManager.Instance.IsGameFull && prevRatings[1] > 0)
            {
               var opponentDiff = Mathf.Clamp(ratings[1] - prevRatings[1], -32, 32);
               StartOpponentRatingCounter(prevRatings[1], ratings[1], opponentDiff);
            }
        }

        private void EmptyRating(bool opponent = false)
        {
            if(opponent)
            {
                m_opponentRating.text = string.Empty;
                m_opponentRatingAddOn.text = string.Empty;
                m_opponentRatingParanthesis.text = string.Empty;
            }
            else
            {
                m_playerRating.text = string.Empty;
                m_playerRatingAddOn.text = string.Empty;
                m_playerRatingParanthesis.text = string.Empty;
            }
        }

        private void SkipCounters()
        {
            // Stopping every iTween on this object ends all four counters, and the tick sound is
            // stopped here because the cut-short tween does not reach OnRatingTickComplete.
            iTween.Stop(gameObject);
            m_ratingTickSource.Stop();
            // Labels are rebuilt from the starting state first, then the ratings are overwritten
            // with their final values and the add-ons cleared.
            CalculateRatings();
            var prevRatings = GameControl.Instance.LobbyArenaControl.PrevEloRatings;
            var newRatings = GameControl.Instance.LobbyArenaControl.UpdatedEloRatings;
            if(GameControl.Instance.Player.HasUnlockedRating)
            {
                m_playerRating.text = string.Format("{0}", newRatings[0]);
            }
            if(PlayerManager.Instance.IsGameFull && prevRatings[1] > 0)
            {
                m_opponentRating.text = string.Format("{0}", newRatings[1]);
            }
            EmptyAddOns();
        }

        private void EmptyAddOns()
        {
            m_playerRatingAddOn.text = string.Empty;
            m_opponentRatingAddOn.text = string.Empty;
        }

        private void OnRatingTickComplete()
        {
            m_ratingTickSource.Stop();
        }

        private void OnRatingTickStart()
        {
            m_ratingTickSource.Play();
        }

        private void StartPlayerRatingCounter(int startValue, int endValue, int diff)
        {
            // Only the player counter has start and complete callbacks, so the tick sound plays
            // for the player's count alone; iTween calls these callbacks by name on this object.
            iTween.ValueTo(gameObject, iTween.Hash("from", startValue, "to", endValue, "delay", m_counterDelay, "onstart", "OnRatingTickStart", "onstarttarget", gameObject, "onupdate", "TickPlayerRating", "onupdatetarget", gameObject, "oncomplete", "OnRatingTickComplete", "oncompletetarget", gameObject, "time", m_counterSpeed));
            iTween.ValueTo(gameObject, iTween.Hash("from", diff, "to", 0, "delay", m_counterDelay, "onupdate", "TickPlayerAddOn", "onupdatetarget", gameObject, "time", m_counterSpeed));
        }

        private void TickPlayerRating(int value)
        {
            m_playerRating.text = string.Format("{0}", value);
        }

        private void TickPlayerAddOn(int value)
        {
            // Values of zero or below are hidden, so a rating loss shows no add-on once counting
            // starts: from -12 the add-on stays empty until the end.
            m_playerRatingAddOn.text = value <= 0 ? string.Empty : string.Format("{0}", value);
        }

        private void StartOpponentRatingCounter(int startValue, int endValue, int diff)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", startValue, "to", endValue, "delay", m_counterDelay, "onupdate", "TickOpponentRating", "onupdatetarget", gameObject, "time", m_counterSpeed));
            iTween.ValueTo(gameObject, iTween.Hash("from", diff, "to", 0, "delay", m_counterDelay, "onupdate", "TickOpponentAddOn", "onupdatetarget", gameObject, "time", m_counterSpeed));
        }

        private void TickOpponentRating(int value)
        {
            m_opponentRating.text = string.Format("{0}", value);
        }

        private void TickOpponentAddOn(int value)
        {
            m_opponentRatingAddOn.text = value <= 0 ? string.Empty : string.Format("{0}", value);
        }
    }
}
