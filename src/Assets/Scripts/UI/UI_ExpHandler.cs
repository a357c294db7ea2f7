/*
 * Shows the local player's level, next level, experience bar, progress text and the reward for the
 * current level, and animates the bar when experience is gained. UpdateUI reads GameControl's
 * player data every time the object is enabled. UpdateExperience starts a coroutine that fills the
 * bar over about two seconds; if the gain passes a full bar it plays a level-up sound and starts
 * again from zero at the next level with the leftover experience. Disabling stops every running
 * coroutine, including the reward highlight pulse.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class UI_ExpHandler : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_level;

        [SerializeField]
        private TextMeshProUGUI m_nextLevel;

        [SerializeField]
        private Image m_xpBar;

        [SerializeField]
        private Image m_xpReward;

        [SerializeField]
        private TextMeshProUGUI m_xpRewardName;

        [SerializeField]
        private LocalizationParamsManager m_levelProgress;

        [SerializeField]
        private Sprite[] m_xpRewardIcons;

        private void OnEnable()
        {
            UpdateUI();
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// A customFillAmount above zero sets the bar directly; the default 0 uses
        /// currentExperience / LevelToXp(level). Example: 150 of 300 xp gives a fill of 0.5.
        /// Nothing is updated while there is no Player.
        /// </summary>
        public void UpdateUI(float customFillAmount = 0f)
        {
            if (GameControl.Instance.Player == null)
            {
                return;
            }

            int level = GameControl.Instance.Player.Data.LevelData.Level;
            if (this.m_level != null)
            {
                this.m_level.text = level.ToString();
            }

            if (this.m_nextLevel != null)
            {
                this.m_nextLevel.text = (level + 1).ToString();
            }

            float currentExperience = GameControl.Instance.Player.Data.LevelData.CurrentExperience;
            int xpForLevel = Utils.PlayerUtils.LevelToXp(level);
            if (this.m_xpBar != null)
            {
                this.m_xpBar.fillAmount = (customFillAmount > 0f) ? customFillAmount : (currentExperience / xpForLevel);
            }

            if (this.m_levelProgress != null)
            {
                // The true argument makes the progress text re-localize right away with the new
                // "current / needed" value.
                this.m_levelProgress.SetParameterValue("LEVEL_PROGRESS", $"{currentExperience} / {xpForLevel}", true);
            }

            // The RewardType's integer value indexes m_xpRewardIcons directly, so the icon order
            // must follow the enum and more than two icons are required.
            if (this.m_xpReward != null && this.m_xpRewardIcons != null && this.m_xpRewardIcons.Length > 2)
            {
                Enums.RewardType type = Utils.PlayerUtils.LevelToReward(level);
                this.m_xpReward.sprite = this.m_xpRewardIcons[(int)type];
                if (this.m_xpRewardName != null)
                {
                    this.m_xpRewardName.text = ScriptLocalization.Get(type.ToString());
                }
            }
        }

        /// <summary>
        /// Example: a level needs 300 xp, currentXp is 250 and gainedXp is 100, so the bar runs
        /// from 250/300 ≈ 0.83 toward 350/300 ≈ 1.17, and the leftover 350 − 300 = 50 is passed on
        /// for the next level. Without a level-up the leftover is negative and goes unused.
        /// </summary>
        public void UpdateExperience(int gainedXp, int currentXp, int playerLevel)
        {
            if (this.m_xpBar == null)
            {
                return;
            }

            float startValue = (float)currentXp / (float)Utils.PlayerUtils.LevelToXp(playerLevel);
            int xpForPlayerLevel = Utils.PlayerUtils.LevelToXp(playerLevel);
            int xpAfterCurrentXp = currentXp + gainedXp;
            int xpAfterLevelUp = xpAfterCurrentXp - xpForPlayerLevel;
            this.StartCoroutine(this.UpdateFillAmount(startValue, (float)xpAfterCurrentXp / (float)xpForPlayerLevel, xpAfterLevelUp, playerLevel));
        }

        /// <summary>
        /// time grows by deltaTime / 2, so the lerp takes about two seconds; the displayed end is
        /// clamped to 1, while the unclamped endValue decides whether a level was crossed.
        /// </summary>
        private IEnumerator UpdateFillAmount(float startValue, float endValue, int gainedXp, int playerLevel)
        {
            float time = 0f;
            float startFill = startValue;
            float endFill = Mathf.Clamp01(endValue);
            while (time < 1f)
            {
                time += Time.deltaTime / 2f;
                this.m_xpBar.fillAmount = Mathf.Lerp(startFill, endFill, time);
                yield return null;
            }

            if (endValue > 1f)
            {
                PunSingleton<SoundManager>.Instance.PlayLocalSound("level_up");
                // Restarting from 0 at playerLevel + 1 with the leftover xp handles gains spanning
                // several levels, one fill animation per level.
                UpdateExperience(gainedXp, 0, playerLevel + 1);
                if (this.m_xpReward != null)
                {
                    // The pulse loops with no exit and stops only through StopAllCoroutines in
                    // OnDisable.
                    StartCoroutine(PingPongColor());
                }
            }
        }

        private IEnumerator PingPongColor()
        {
            while (true)
            {
                // PingPong(Time.time * 2, 1) swings 0 → 1 → 0 once per second between the two
                // radial colors.
                this.m_xpReward.color = Color.Lerp(Colors.RadialDefault, Colors.RadialHighlight, Mathf.PingPong(Time.time * 2f, 1f));
                yield return null;
            }
        }
    }
}
