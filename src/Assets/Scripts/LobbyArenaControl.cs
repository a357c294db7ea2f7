/*
 * Collects the results of an arena match for lobby screens: end state, remaining HP, level and
 * experience, Elo ratings before and after, and badges for both sides. Each scene load that has a
 * SceneControl clears the badge queues, resets Elo start values and subscribes ArenaMatchEnd to
 * the match-end event. At match end, the Elo ratings are computed first, then BadgeUtils reports
 * badges through the two enqueue callbacks. The player's callback adds up experience and grants it
 * when it receives Stop. Readers query badges by name or drain the queues; an empty queue returns
 * Stop.
 */
using System;
using Assets.Scripts.Misc;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.Season;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Assets.Scripts
{
    public class LobbyArenaControl : MonoBehaviour
    {
        public int PlayerHp { get; private set; }
        public int PlayerLevel { get; private set; }
        public int PlayerExperience { get; private set; }
        public int[] PrevEloRatings { get; private set; }
        public int[] UpdatedEloRatings { get; private set; }
        public EndState MatchEndState { get; private set; }
        private int m_totalXpGain;
        /// <summary>
        /// Each badge appears at most once, in the order BadgeUtils reported it.
        /// </summary>
        private readonly Queue<ExperienceType> m_playerEarnedBadges = new Queue<ExperienceType>();
        private readonly Queue<ExperienceType> m_opponentEarnedBadges = new Queue<ExperienceType>();
        private EloHandler m_eloHandler;

        private EloHandler EloHandler
        {
            get { return m_eloHandler ?? (m_eloHandler = new EloHandler()); }
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= SceneLoaded;

            if (SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchEndResult -= ArenaMatchEnd;
            }
        }

        private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            if (SceneControl.Instance != null)
            {
                // The queues are cleared before the new match's SceneControl is subscribed, so
                // results from a previous match never mix in.
                EmptyQueues();
                EloHandler.SetStartValues();
                SceneControl.Instance.OnMatchEndResult += ArenaMatchEnd;
            }
        }

        private void ArenaMatchEnd(EndState endState)
        {
            MatchEndState = endState;
            // Rounds down, so for example 37.8 HP is stored as 37.
            PlayerHp = Mathf.FloorToInt(PlayerManager.Instance.LocalPlayer.Wielder.HP);
            UpdateEloRatings(endState);
            CheckBadgesEarned(endState);
        }

        private void UpdateEloRatings(EndState endState)
        {
            PrevEloRatings = EloHandler.GetPlayerScores(true);
            // While the season is locked, both properties hold the same array, so no rating change
            // appears.
            UpdatedEloRatings = SeasonControl.SeasonLocked ? PrevEloRatings : GetUpdatedRatings(endState);
        }

        private int[] GetUpdatedRatings(EndState endState)
        {
            // Rating changes are computed only when room property "C3" is 1 and "P1" does not
            // contain "unknown" in any letter case.
            if ((int)RoomProperty.GetRoomProperty("C3") != 1 || ((string) RoomProperty.GetRoomProperty("P1")).ToLower().Contains("unknown"))
            {
                // Return previous Elo ratings
                return EloHandler.GetPlayerScores(false);
            }

            return EloHandler.GetUpdatedRatings(endState);
        }

        private void SaveLevelData(PlayerLevelData levelData)
        {
            PlayerLevel = levelData.Level;
            PlayerExperience = levelData.CurrentExperience;
        }

        private void EmptyQueues() 
        {
            m_playerEarnedBadges.Clear();
            m_opponentEarnedBadges.Clear();
        }

        private void CheckBadgesEarned(EndState state)
        {
            // The level and experience are copied before this match's badge experience is added,
            // so they hold the values from before the match.
            SaveLevelData(GameControl.Instance.Player.Data.LevelData);
            // Reset so the total counts only badges from this match.
            m_totalXpGain = 0;
            BadgeUtils.CheckBadgesEarned(state, PlayerManager.Instance.LocalPlayer.Wielder, PlayerManager.Instance.GetOpponentWielder(), EnqueuePlayerBadge, EnqueueOpponentBadge);
        }

        public bool GetBadgeEarned(string name)
        {
            // Enum.TryParse is case-sensitive here; a name that does not parse returns false.
            ExperienceType badge = ExperienceType.Stop;
            if (Enum.TryParse(name, out badge))
            {
                return m_playerEarnedBadges.Contains(badge) || m_opponentEarnedBadges.Contains(badge);
            }

            return false;
        }

        public bool GetPlayerBadgeEarned(string name)
        {
            ExperienceType badge = ExperienceType.Stop;
            if (Enum.TryParse(name, out badge))
            {
                return m_playerEarnedBadges.Contains(badge);
            }

            return false;
        }

        public ExperienceType DequeuePlayerBadge()
        {
            if (m_playerEarnedBadges.IsNullOrEmpty())
            {
                // Stop doubles as the "nothing left" value for callers draining the queue.
                return ExperienceType.Stop;
            }

            return m_playerEarnedBadges.Dequeue();
        }

        public ExperienceType DequeueOpponentBadge()
        {
            if (m_opponentEarnedBadges.IsNullOrEmpty())
            {
                return ExperienceType.Stop;
            }

            return m_opponentEarnedBadges.Dequeue();
        }

        private void EnqueuePlayerBadge(ExperienceType badge)
        {
            if (badge == ExperienceType.Stop)
            {
                // Stop marks the end of the player's badges, and the sum is granted in a single
                // call. For example, badges worth 50 and 100 give AddExperience(150, true).
                GameControl.Instance.Player.AddExperience(m_totalXpGain, true);
                return;
            }

            // Ignoring repeats keeps a badge from adding its experience twice.
            if (m_playerEarnedBadges.Contains(badge))
            {
                return;
            }

            m_playerEarnedBadges.Enqueue(badge);
            m_totalXpGain += BadgeUtils.ExperienceObjects[badge].Value;
        }

        private void EnqueueOpponentBadge(ExperienceType badge)
        {
            // There is no Stop check here, so a Stop passed in is queued like a badge.
            // DequeueOpponentBadge then returns it, which looks the same as an empty queue.
            // Opponent badges grant no experience.
            if (m_opponentEarnedBadges.Contains(badge))
            {
                return;
            }

            m_opponentEarnedBadges.Enqueue(badge);
        }
    }
}
