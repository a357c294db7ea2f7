using UnityEngine;

/// <summary>
/// Handles the Movement and animations of the Training Dummy
/// Then damage from the <see cref="SpellForce"/>
/// </summary>
public class TrainingDummy : Photon.MonoBehaviour
{
#region CLASS_FIELDS & ENUMS

    /// <summary>
    /// The maximum HP the Training Dummy has
    /// </summary>
    public float m_maxHP = 100f;

    /// <summary>
    /// The HP Bar priority this Training Dummy uses
    /// </summary>
    public int m_prio;

    /// <summary>
    /// The Collider for this Training Dummy
    /// </summary>
    public CapsuleCollider m_collider;

    /// <summary>
    /// The Sound Handler used by this Training Dummy
    /// </summary>
    public SoundHandler m_soundHandler;

    private Move[] m_movers;

    private bool m_active = true;
    private bool m_animate = true;

    private float m_currentHP;

    // Properties
    private Animator m_animator;                    // The Animator being used here

    /// <summary>
    /// The Local Player <see cref="PlayerControl"/>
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
    private PlayerControl m_player;                 // Local Player's Instance of PlayerControl

#endregion

#region TSMB

    // Use this for initialization
    void Start()
    {
        Move basementMove = GetComponent<Move>();

        // Movers exist only with an enabled Move. The second one moves the HP bar, so the bar
        // travels and pauses with the dummy.
        if (basementMove != null && basementMove.enabled)
        {
            // An array already filled in the inspector is kept.
            if (m_movers == null || m_movers.Length == 0)
            {
                m_movers = new Move[]
                {
                    basementMove,
                    MonoSingleton<UI_Basement>.Instance.GetBar(m_prio).GetComponent<Move>()
                };
            }
        }

        m_animator = GetComponentInChildren<Animator>();

        // The first spawn skips the rise sound and animation.
        ResetDummy(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (m_movers == null)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Element 0 is the dummy's own mover and decides whether Space pauses or resumes.
            if (m_movers[0].IsMoving)
            {
                PauseMovement();
            }
            else
            {
                UnPauseMovement();
            }
        }
    }

#endregion

#region CALLBACKS

    /// <summary>
    /// Returns True if the Training Dummy is Active<para />
    /// and remaining HP is > 0
    /// </summary>
    public bool TakeDamage(float dmg)
    {
        // Dummy is Dead
        if (!m_active)
        {
            return false;
        }

        // HP can go below zero. Example: max 100, HP 20, hit of 40 gives HP -20 and a fill of
        // -0.2.
        m_currentHP -= dmg;
        MonoSingleton<UI_Basement>.Instance.UpdateFillAmount(m_prio, (m_currentHP / m_maxHP));

        // Should we be destroyed?
        if (m_currentHP <= 0)
        {
            DestroyDummy();
            m_soundHandler.PlaySound("dummy_fall");
        }
        else
        {
            // Play the small hit animation?
            if (m_animate)
            {
                // Hit reactions are throttled to one per 0.2 s; hits in between still take HP.
                m_animate = false;
                Invoke("SetAnimateActive", 0.2f);

                // Random.Range with ints excludes the max, so this picks dummy_hit01 to
                // dummy_hit03.
                string sfx = string.Format("dummy_hit0{0}", Random.Range(1, 4));

                // Hits above 30 damage play the large reaction.
                SetAnimationState(string.Format("Hit_{0}", (dmg > 30f) ? "Large" : "Small"));

                // Play Sound for Dummy Hit
                m_soundHandler.PlaySound(sfx);
            }
        }

        // The aim hit response fires on every accepted hit, including the killing one.
        if (Player != null)
        {
            Player.Aim.HitResponse();
        }

        return true;
    }
    /// <summary>
    /// Destroys the Dummy and starts the Destroy Timer
    /// </summary>
    private void DestroyDummy()
    {
        // Do nothing if already destroyed
        if (!m_active)
        {
            return;
        }

        m_active = false;
        m_collider.enabled = false;

        MonoSingleton<UI_Basement>.Instance.SetBarActive(m_prio, false);

        SetAnimationBool("Dead", true);

        // Invoke can only call methods without parameters, which is why a parameterless ResetDummy
        // overload exists.
        Invoke("ResetDummy", 5f);

        GameControl.Instance.Achievements.IncrementAchievement(WandsAchievements.WandsAchievement.ACH_TRAINING_FOR_DUMMIES, 1);
    }
    /// <summary>
    /// Resets the Dummy to its original state
    /// </summary>
    private void ResetDummy()
    {
        ResetDummy(true);
    }

    private void ResetDummy(bool playSound)
    {
        // Set the Current HP to the Max specified HTP
        m_currentHP = (m_maxHP > 0) ? m_maxHP : 100;

        // Full HP Widget
        MonoSingleton<UI_Basement>.Instance.UpdateFillAmount(m_prio, (m_currentHP / m_maxHP));
        MonoSingleton<UI_Basement>.Instance.SetBarActive(m_prio, true);

        // Play Sound and Animation for Dummy Rising
        if (playSound)
        {
            m_soundHandler.PlaySound("dummy_rise");
            // Dead is cleared only on the sound path, which is the respawn after death.
            SetAnimationBool("Dead", false);
        }

        // Enable Collider and set to active
        m_collider.enabled = true;
        m_active = true;
    }

    private void PauseMovement()
    {
        if (m_movers == null || m_movers.Length < 2)
            return;

        foreach (Move mover in m_movers)
            mover.PauseMovement();
    }

    private void UnPauseMovement()
    {
        if (m_movers == null || m_movers.Length < 2)
            return;

        foreach (Move mover in m_movers)
            mover.UnPauseMovement();
    }

    /// <summary>
    /// A Short delay before allowed to Animate the Hit Animation again
    /// </summary>
    private void SetAnimateActive()
    {
        m_animate = true;
    }

    /// <summary>
    /// Set the Animation state for the Dummy<para />
    /// Animations:<para />
    /// 'Idle'<para />
    /// 'Hit_Small'<para />
    /// 'Hit_Large'<para />
    /// 'Rise'<para />
    /// 'Fall_Out'
    /// </summary>
    ///
    /// <param name="animation">The triggered Animation</param>
    public void SetAnimationState(string animation)
    {
        if (m_animator == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(animation) || !m_animator.HasParameterOfType(animation, AnimatorControllerParameterType.Trigger))
        {
            return;
        }

        // Don't set the Animation if it will be the same
        if (m_animator.GetCurrentAnimatorStateInfo(0).IsName(animation))
        {
            return;
        }

        PlayAnimation(animation);
    }

    /// <summary>
    /// Sets animation on or off.<para />
    /// Animations:<para />
    /// 'Dead'
    /// </summary>
    ///
    /// <param name="animation"></param>
    /// <param name="enable"></param>
    public void SetAnimationBool(string animation, bool enable)
    {
        if (m_animator == null)
        {
            return;
        }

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

#endregion
}
