/*
 * A practice target that loses health on hits, shows that health on a basement UI bar chosen by
 * Prio, and plays hit or fall animations and sounds. At zero health it disables its collider,
 * hides the bar, sets the Dead flag, counts toward an achievement and schedules ResetDummy to
 * restore it after five seconds. Animator calls first check that the named parameter exists with
 * the right type.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.UI.Basement;
using UnityEngine;

namespace Assets.Scripts.Player
{
    public class TrainingDummy : Photon.MonoBehaviour
    {
        /// <summary>
        /// Index that picks this dummy's bar in UI_Basement for fill, visibility and Move lookups.
        /// </summary>
        public int Prio { get { return m_prio; } }
        [SerializeField]
        private int m_prio;

        [SerializeField]
        private float m_maxHP = 100f;

        public float CurrentHP { get { return m_currentHP; } }
        private float m_currentHP;

        [SerializeField]
        private CapsuleCollider m_collider;

        [SerializeField]
        private SoundHandler m_soundHandler;

        /// <summary>
        /// False from death until ResetDummy runs; while false, TakeDamage returns false and
        /// DestroyDummy does nothing, so each death is handled once.
        /// </summary>
        private bool m_active = true;

        /// <summary>
        /// Throttles hit reactions: cleared on each animated hit and set again 0.2 seconds later,
        /// so hits in between still lower health but play no animation or sound.
        /// </summary>
        private bool m_animate = true;

        private Move[] m_movers;

        private Animator m_animator;

        private PlayerControl m_player;
        /// <summary>
        /// Found with FindObjectOfType on first use and cached; the search repeats on each access
        /// while the cache is null.
        /// </summary>
        private PlayerControl Player
        {
            get
            {
                if (m_player == null)
                {
                    m_player = FindObjectOfType<PlayerControl>();
                }

                return m_player;
            }
        }

        private void OnDisable()
        {
            // Cancels pending Invoke calls, including a scheduled ResetDummy, so a dummy disabled
            // while dead does not rise from that schedule.
            CancelInvoke();
        }

        private void Start()
        {
            Move selfMove = GetComponent<Move>();
            if (selfMove != null && selfMove.enabled)
            {
                // Fills the movers only when none are set yet, pairing this dummy's Move with the
                // one on its UI bar; PauseMovement and UnPauseMovement need both.
                if (m_movers == null || m_movers.Length == 0)
                {
                    m_movers = new Move[] { selfMove, MonoSingleton<UI_Basement>.Instance.GetBar(Prio).GetComponent<Move>() };
                }
            }

            m_animator = GetComponentInChildren<Animator>();
            ResetDummy(false);
        }

        public bool TakeDamage(float dmg)
        {
            if (!m_active) { return false; }

            m_currentHP -= dmg;

            // Fill ratio, for example 100 max HP after 35 damage gives 65 / 100 = 0.65; an
            // overkill hit can push it below zero.
            MonoSingleton<UI_Basement>.Instance.UpdateFillAmount(Prio, m_currentHP / m_maxHP);

            if (m_currentHP <= 0)
            {
                DestroyDummy();
                m_soundHandler.PlaySound("dummy_fall");
            }
            else if (m_animate)
            {
                m_animate = false;
                Invoke("SetAnimateActive", 0.2f);

                // Integer Random.Range excludes the upper bound, so this picks dummy_hit01 to
                // dummy_hit03.
                string soundClip = string.Format("dummy_hit0{0}", Random.Range(1, 4));
                // Hits over 30 damage fire Hit_Large and all others Hit_Small, so exactly 30
                // counts as Small.
                SetAnimationState("Hit_" + (dmg > 30 ? "Large" : "Small"));
                m_soundHandler.PlaySound(soundClip);
            }

            if (Player != null)
            {
                Player.Aim.HitResponse();
            }

            return true;
        }

        private void DestroyDummy()
        {
            if (!m_active) { return; }

            m_active = false;

            m_collider.enabled = false;
            MonoSingleton<UI_Basement>.Instance.SetBarActive(Prio, false);


            SetAnimationBool("Dead", true);

            // Bring the dummy back after a delay
            Invoke("ResetDummy", 5f);

            GameControl.Instance.IncrementAchievement(WandsAchievement.TrainingForDummies, 1);
        }

        /// <summary>
        /// Parameterless overload so Invoke can call it by name, which also plays the rise sound
        /// and clears Dead.
        /// </summary>
        private void ResetDummy()
        {
            ResetDummy(true);
        }

        private void ResetDummy(bool playSound)
        {
            // Falls back to 100 HP when m_maxHP is zero or negative.
            m_currentHP = m_maxHP > 0 ? m_maxHP : 100;

            MonoSingleton<UI_Basement>.Instance.UpdateFillAmount(Prio, m_currentHP / m_maxHP);
            MonoSingleton<UI_Basement>.Instance.SetBarActive(Prio, true);

            if (playSound)
            {
                m_soundHandler.PlaySound("dummy_rise");
                SetAnimationBool("Dead", false);
            }

            m_collider.enabled = true;
            m_active = true;
        }
        

        private void PauseMovement()
        {
            if (m_movers == null || m_movers.Length < 2) { return; }

            foreach (Move mover in m_movers)
            {
                mover.PauseMovement();
            }
        }

        private void UnPauseMovement()
        {
            if (m_movers == null || m_movers.Length < 2) { return; }

            foreach (Move mover in m_movers)
            {
                mover.UnPauseMovement();
            }
        }


        private void SetAnimateActive()
        {
            m_animate = true;
        }

        public void SetAnimationState(string animation)
        {
            // Without a child Animator, every animation request is ignored.
            if (m_animator == null) { return; }

            // Invalid animation string or the animator doesn't have the specified trigger key
            if (string.IsNullOrEmpty(animation) || !m_animator.HasParameterOfType(animation, AnimatorControllerParameterType.Trigger) ||
                // Or we're already on this animation
                m_animator.GetCurrentAnimatorStateInfo(0).IsName(animation))
            {
                return;
            }

            PlayAnimation(animation);
        }
        public void SetAnimationBool(string animation, bool enable)
        {
            if (m_animator == null) { return; }

            // Invalid animation string or the animator doesn't have the specified bool key
            if (string.IsNullOrEmpty(animation) || !m_animator.HasParameterOfType(animation, AnimatorControllerParameterType.Bool))
            {
                return;
            }

            PlayAnimation(animation, enable);
        }
        private void PlayAnimation(string animation)
        {
            m_animator.SetTrigger(animation);
        }
        private void PlayAnimation(string animation, bool enable)
        {
            m_animator.SetBool(animation, enable);
        }
    }
}
