/*
 * Animates the lobby XP bar after a match, replaying queued experience entries from
 * LobbyArenaControl one at a time and revealing badges as they are awarded.
 * CalculateExperienceGain seeds level and XP from the arena control; ShowExperienceGain then
 * dequeues one entry and tweens the gain bar, calling itself again on completion. When a gain
 * reaches the level threshold it tweens to full and hands off to LevelUp, which carries the
 * overflow into the next level and may repeat itself. The chain ends on ExperienceType.Stop, or
 * when SkipTweening kills the running tween and snaps the HUD to the stored level data; both paths
 * set m_hasCompletedCalculations and notify LobbyUI.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Tweeners;
using Assets.Scripts.Enums;
using TMPro;

namespace Assets.Scripts.UI.Lobby {
    public class ExperienceHandler : MonoBehaviour {
        [SerializeField]
        private Renderer m_currentXpBar;
        [SerializeField]
        private Renderer m_gainXpBar;
        [SerializeField]
        private Image m_xpReward;
        [SerializeField]
        private Sprite[] m_rewards;
        [SerializeField]
        private AudioSource m_audioSource;
        [SerializeField]
        private GameObject m_badgeParent;
        [SerializeField]
        private WandsTweener[] m_badges;
        [SerializeField]
        private TextMeshPro m_levelText;
        [SerializeField]
        private TextMeshPro m_nextLevelText;
        [SerializeField]
        private Color m_inactiveColor;
        [SerializeField]
        private Color m_activeColor;
        [SerializeField]
        private float m_speed = 1;
        [SerializeField]
        private float m_delay = 1;

        /// <summary>
        /// Level and XP being animated. During the chain these run ahead of the arena control's
        /// pre-match values.
        /// </summary>
        private int m_level;
        private int m_currentXp;
        /// <summary>
        /// XP left past the current level's threshold, consumed by LevelUp.
        /// </summary>
        private int m_diff;
        /// <summary>
        /// Once true, every step of the chain, SkipTweening and CalculateExperienceGain return
        /// early; nothing here sets it back to false.
        /// </summary>
        private bool m_hasCompletedCalculations;
        /// <summary>
        /// Makes the badge reset-and-reveal pass run once.
        /// </summary>
        private bool m_hasUpdatedEarnedBadges;
        /// <summary>
        /// Name of the entry being animated, matched against badge GameObject names when its tween
        /// starts.
        /// </summary>
        private string m_pendingBagdeName;
        private LobbyArenaControl m_arenaControl;
        /// <summary>
        /// The single running tween, kept so SkipTweening can kill it.
        /// </summary>
        private Tweener m_activeTweener;

        /// <summary>
        /// Raised with the new level each time the animation crosses a level.
        /// </summary>
        public static System.Action<int> PlayerLevelUp;

        private void OnEnable() {
            LobbyUI.OnSkipPostUiFlow += SkipTweening;
        }

        private void OnDisable() {
            LobbyUI.OnSkipPostUiFlow -= SkipTweening;
        }

        private void Awake() {
            ResetExperienceHUD();
        }

        private void SetPlayerStatsActual() {
            int level = GameControl.Instance.Player.Data.LevelData.Level;
            SetPlayerLevels(level);
            // Fills the current-XP bar from the player's stored level data rather than the arena
            // control's values.
            m_currentXpBar.material.SetFloat("_MaxValue", GameControl.Instance.Player.Data.LevelData.CurrentExperience / (float)PlayerUtils.LevelToXp(level));
        }

        public void SkipTweening() {
            if (m_hasCompletedCalculations) {
                return;
            }
            m_hasCompletedCalculations = true;
            if (m_activeTweener == null) {
            } else {
                m_activeTweener.Kill();
            }

            // Stops the tick sound, shows every earned badge, and sets the labels and gain bar
            // from stored data; e.g. 300 XP against a 1000 threshold gives a fill of 0.3.
            m_audioSource.Stop();
            UpdateAvailableBadges();
            ShowAllEarnedBadges();
            int level = GameControl.Instance.Player.Data.LevelData.Level;
            SetPlayerLevels(level);
            m_gainXpBar.material.SetFloat("_MaxValue", GameControl.Instance.Player.Data.LevelData.CurrentExperience / (float)PlayerUtils.LevelToXp(level));
            LobbyUI.Instance?.PostFlowCompleted();
        }

        /// <summary>
        /// Called from Awake. It reads the arena control's pre-match level and XP, hides the
        /// badges, and sets both bars to the same fill; e.g. 250 of 1000 gives 0.25 everywhere, so
        /// no gain segment shows.
        /// </summary>
        public void ResetExperienceHUD() {
            m_arenaControl = GameControl.Instance.LobbyArenaControl;
            m_badgeParent.SetActive(false);
            SetPlayerLevels(m_arenaControl.PlayerLevel);
            float xpFill = m_arenaControl.PlayerExperience / (float)PlayerUtils.LevelToXp(m_arenaControl.PlayerLevel);
            SetCurrentXp(xpFill);
            SetGainedXp(xpFill);
        }

        private void SetCurrentXp(float xpFill) {
            m_currentXpBar.material.SetFloat("_MaxValue", xpFill);
        }

        private void SetGainedXp(float xpFill) {
            // Equal low and max values give the gain segment zero width.
            m_gainXpBar.material.SetFloat("_LowValue", xpFill);
            m_gainXpBar.material.SetFloat("_MaxValue", xpFill);
        }

        /// <summary>
        /// Needs m_arenaControl from ResetExperienceHUD, which Awake provides. m_rewards is indexed
        /// by the int value of LevelToReward, so it must cover every value that can return.
        /// </summary>
        public void CalculateExperienceGain() {
            if (m_hasCompletedCalculations) {
                return;
            }
            UpdateAvailableBadges();
            m_level = m_arenaControl.PlayerLevel;
            m_currentXp = m_arenaControl.PlayerExperience;
            // Only _MaxValue is set here, so the gain segment starts at the pre-match fill left in
            // _LowValue.
            m_gainXpBar.material.SetFloat("_MaxValue", m_currentXp / (float)PlayerUtils.LevelToXp(m_level));
            m_xpReward.sprite = m_rewards[(int)PlayerUtils.LevelToReward(m_level)];
            ShowExperienceGain();
        }

        private void ShowExperienceGain() {
            if (m_hasCompletedCalculations) {
                return;
            }

            // Stops the previous step's sound before the next entry is chosen.
            m_audioSource.Stop();
            ExperienceType returnType = m_arenaControl.DequeuePlayerBadge();
            if (returnType == ExperienceType.Stop) {
                m_hasCompletedCalculations = true;
                LobbyUI.Instance?.PostFlowCompleted();
                return;
            }

            m_pendingBagdeName = returnType.ToString();
            int lvlUpXp = PlayerUtils.LevelToXp(m_level);
            int val = BadgeUtils.ExperienceObjects[returnType].Value;
            int newVal = m_currentXp + val;
            int xpDiff = newVal - lvlUpXp;

            // Example with a threshold of 1000, 800 current XP and a 150 entry: newVal 950, xpDiff
            // -50, tween to 0.95, m_currentXp 950. A 300 entry gives xpDiff 100, a tween to 1,
            // m_diff 100, then LevelUp. An exact hit (xpDiff 0) also goes to LevelUp.
            if (xpDiff < 0) {
                m_diff = 0;
                float amount = newVal / (float)lvlUpXp;
                m_activeTweener = m_gainXpBar.material.DOFloat(amount, "_MaxValue", m_speed).SetDelay(m_delay).OnStart(delegate {
                    OnTweenStart();
                }).OnComplete(ShowExperienceGain).SetEase(Ease.Linear);
                m_currentXp += val;
            } else {
                m_diff = xpDiff;
                // Duration scales with the part of the bar left: at 0.8 fill and speed 1 it runs
                // 0.2 s, matching the pace of a full-bar tween. This branch has no delay.
                m_activeTweener = m_gainXpBar.material.DOFloat(1, "_MaxValue", m_speed * (1 - m_gainXpBar.material.GetFloat("_MaxValue"))).OnStart(delegate { OnTweenStart(); }).OnComplete(LevelUp).SetEase(Ease.Linear);
            }
        }

        /// <summary>
        /// Runs when the tween actually begins, after any delay, so the badge and sound line up
        /// with the bar's motion.
        /// </summary>
        private void OnTweenStart() {
            UpdateEarnedBadges(m_pendingBagdeName);
            PlayAudioSource();
        }

        private void PlayAudioSource() {
            m_audioSource.Play();
        }

        /// <summary>
        /// Empties both bars, advances the level, fires PlayerLevelUp, then places m_diff into the
        /// new level. Example: overflow 100 against a next threshold of 1200 tweens to about 0.083
        /// and resumes ShowExperienceGain. An overflow of at least the threshold tweens to full and
        /// repeats LevelUp. Here OnStart only plays audio, so no badge is shown again.
        /// </summary>
        private void LevelUp() {
            if (m_hasCompletedCalculations) {
                return;
            }

            m_audioSource.Stop();
            SetCurrentXp(0);
            SetGainedXp(0);
            m_level++;
            SetPlayerLevels(m_level);
            PlayerLevelUp?.Invoke(m_level);
            m_currentXp = 0;
            int lvlUpXp = PlayerUtils.LevelToXp(m_level);
            int val = m_diff;
            int newVal = m_currentXp + val;
            int xpDiff = newVal - lvlUpXp;

            if (xpDiff < 0) {
                m_diff = 0;
                float amount = newVal / (float)lvlUpXp;
                m_activeTweener = m_gainXpBar.material.DOFloat(amount, "_MaxValue", m_speed).SetDelay(m_delay).OnStart(PlayAudioSource).OnComplete(ShowExperienceGain).SetEase(Ease.Linear);
                m_currentXp += val;
            } else {
                m_diff = xpDiff;
                m_activeTweener = m_gainXpBar.material.DOFloat(1, "_MaxValue", m_speed).SetDelay(m_delay).OnStart(PlayAudioSource).OnComplete(LevelUp).SetEase(Ease.Linear);
            }
        }

        private void ShowAllEarnedBadges() {
            // Shows, without sound, each badge the arena control reports through
            // GetPlayerBadgeEarned; used only when skipping.
            if (m_badges.IsNullOrEmpty()) {
                return;
            }
            foreach (WandsTweener badge in m_badges) {
                if (m_arenaControl.GetPlayerBadgeEarned(badge.name)) {
                    badge.Initiate(null);
                }
            }
        }

        /// <summary>
        /// Resets every badge's tween, leaves active only those GetBadgeEarned reports, then
        /// reveals the parent.
        /// </summary>
        private void UpdateAvailableBadges() {
            if (m_hasUpdatedEarnedBadges || m_badges.IsNullOrEmpty()) {
                return;
            }

            foreach (WandsTweener badge in m_badges) {
                badge.ResetTween();
                badge.gameObject.SetActive(m_arenaControl.GetBadgeEarned(badge.name));
            }
            m_hasUpdatedEarnedBadges = true;
            m_badgeParent.SetActive(true);
        }

        private void UpdateEarnedBadges(string badgeName) {
            // Stops at the first badge whose GameObject name matches; entry types with no matching
            // badge show nothing.
            if (m_badges.IsNullOrEmpty() || string.IsNullOrEmpty(m_pendingBagdeName)) {
                return;
            }
            foreach (WandsTweener badge in m_badges) {
                if (badge.gameObject.name.Equals(badgeName)) {
                    ShowBadge(badge);
                    break;
                }
            }
        }

        private void ShowBadge(WandsTweener badge) {
            SoundManager.Instance.PlayLocalSoundAtPoint("ui_badge", 1, badge.transform.position, 1);
            badge.Initiate(null);
        }

        private void SetPlayerLevels(int currentLevel) {
            // The second label always shows the level after the current one.
            m_levelText.text = string.Format("{0}", currentLevel);
            m_nextLevelText.text = string.Format("{0}", currentLevel + 1);
        }
    }
}
