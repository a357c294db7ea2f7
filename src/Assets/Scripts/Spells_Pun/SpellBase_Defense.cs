/*
 * Serves as the base for shield spells that show a child object carrying a collider. SpellPress
 * checks CanCast and the mana cost, marks casting and calls OnPress. SpellHold forwards to OnHold
 * only while casting, before the shield is up, with no light-range change running and with the
 * wand UI present but hidden. SpellRelease ends casting and calls OnRelease. Subclasses set
 * m_drainMana so Update charges mana each frame while this is the active spell; the collider and
 * shield visibility sync over Photon, and named sounds reach every client through a buffered RPC.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView), typeof(AudioSource))]
public abstract class SpellBase_Defense : SpellBase
{
    [Header("Defense")]
    public float m_activationTime = 0.2f;
    public float m_manaDrainPerSecond = 20f;
    public bool m_reflective;
    public bool m_deflective;
    public AudioSource m_shieldAudioSource;
    public AudioClip[] m_audioClips;
    
    protected GameObject m_effectRenderer;
    protected bool m_instantiated;
    protected bool m_changeLightRange;
    protected bool m_drainMana;
    protected float m_sourceRange;
    protected float m_startRange;
    protected float m_endRange;
    protected double m_startTime;

    private Collider m_col;

    protected Transform ShieldTf
    {
        get
        {
            return Col.transform;
        }
    }
    /// <summary>
    /// Defaults to the first child of this object and is cached; subclasses may override it.
    /// </summary>
    protected virtual GameObject ShieldObj
    {
        get
        {
            if(m_effectRenderer == null)
            {
                m_effectRenderer = transform.GetChild(0).gameObject;
            }
            return m_effectRenderer;
        }
    }
    /// <summary>
    /// The first collider on the shield object or its children, cached after the first lookup.
    /// </summary>
    public Collider Col
    {
        get
        {
            if (m_col == null)
            {
                m_col = ShieldObj.GetComponentInChildren<Collider>();
            }
            return m_col;
        }
    }
    public override string SpellManaCost { get { return string.Format("{0}/s", m_manaDrainPerSecond); } }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        SerializeView(stream, info);
    }
    /// <summary>
    /// Writes collider state first, then visibility; the reader must take them in the same order.
    /// </summary>
    protected virtual void SerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(Col.enabled);
            stream.SendNext(ShieldObj.activeSelf);
        }
        else
        {
            Col.enabled = (bool)stream.ReceiveNext();
            ShieldObj.SetActive((bool)stream.ReceiveNext());
        }
    }

    protected override void Start()
    {
        base.Start();

        // Hides the shield at start without sound or animation.
        if (Wielder != null)
        {
            SetActive(false, false, false);
        }
    }

    protected virtual void Update()
    {
        if (Wand == null || Wand.ActiveSpell != this)
        {
            return;
        }

        if (m_drainMana)
        {
            // The per-frame cost is the rate times the frame time, e.g. 20 per second at 0.05 s
            // costs 1.
            if (Wand.OutOfMana(m_manaDrainPerSecond * Time.deltaTime))
            {
                AbortSpellCasting();
                return;
            }
            Wielder.ChangeMana(-m_manaDrainPerSecond * Time.deltaTime, true);
        }
    }
    
    public override void SpellPress()
    {
        if (!CanCast())
        {
            return;
        }

        if (Wand.OutOfMana(m_manaCost))
        {
            return;
        }

        m_casting = true;
        OnPress();
    }
    public override void SpellHold()
    {
        if (m_changeLightRange || m_instantiated || Wand.UI == null || Wand.UI.IsActive || !m_casting)
        {
            return;
        }

        OnHold();
    }
    public override void SpellRelease()
    {
        // A release with no cast in progress still aborts, which hides the shield if its collider
        // is on.
        if (!m_casting)
        {
            AbortSpellCasting();
            return;
        }

        m_casting = false;

        OnRelease();
    }
    public override void AbortSpellCasting(bool discret = false)
    {
        if (Wielder.m_mode == InputMode.DESKTOP)
        {
            InputManager.Instance.ResetRequired = true;
        }

        m_casting = false;
        m_drainMana = false;
        Wielder.ChangeMana(0);

        // With discret set, the shield is hidden without sound or animation.
        if (Col.enabled)
        {
            SetActive(false, !discret, !discret);
        }
    }

    protected override void OnPress()
    {
        
    }
    protected override void OnHold()
    {
        
    }
    protected override void OnRelease()
    {
        
    }

    public virtual void OnSpellHit(float dmg, Vector3 hitPoint)
    {

    }

    /// <summary>
    /// playSound is not read here; it is passed through for overrides.
    /// </summary>
    protected virtual void SetActive(bool active, bool playSound = true, bool playAnimation = true)
    {
        m_instantiated = active;
        ShieldObj.SetActive(active);

        if (playAnimation)
        {
            Wielder.SetAnimationState("defensive", active);
        }
    }

    public override void OnSpellSelect()
    {
        // Hides the aim display while a defense spell is selected.
        if (m_player != null)
        {
            m_player.Aim.SetActive(false);
        }
    }

    [PunRPC]
    protected void PlayShieldSound(int clipIndex)
    {

        // The index was resolved by the sender, so every client must hold the clips in the same
        // order.
        AudioClip clip = m_audioClips[clipIndex];
        if (clip == null)
        {
            return;
        }

        m_shieldAudioSource.Stop();
        m_shieldAudioSource.clip = clip;
        m_shieldAudioSource.Play();
    }
    protected void PlaySound(string name)
    {
        PlaySound(name, 1f);
    }
    protected void PlaySound(string name, float volume)
    {

        if (m_shieldAudioSource == null)
        {
            return;
        }

        int index = GetClipIndex(name);
        if (index >= 0)
        {
            if (NetworkUtils.ConnectedToGame)
            {
                // Buffered, so clients that join later replay these sound calls.
                photonView.RPC("PlayShieldSound", PhotonTargets.AllBuffered, index);
            }
            else
            {
                PlayShieldSound(index);
            }
        }
    }
    private int GetClipIndex(string name)
    {
        if (m_audioClips == null || m_audioClips.Length == 0)
        {
            return -1;
        }
        // Returns the first clip whose name matches, or -1 when none does.
        for (int i = 0; i < m_audioClips.Length; i++)
        {
            if (m_audioClips[i].name == name)
            {
                return i;
            }
        }
        return -1;
    }
}
