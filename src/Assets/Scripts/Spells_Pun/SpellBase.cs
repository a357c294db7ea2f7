/*
 * Base for networked spells parented under a player object. Photon instantiation attaches the
 * spell to the view whose ID is stored in the instantiation data. The input hooks SpellPress,
 * SpellHold and SpellRelease gate on m_casting and m_cooldownActive, then forward to the subclass
 * hooks OnPress, OnHold and OnRelease. A positive m_castTime starts a coroutine that marks the
 * spell ready after the delay and, with m_autoFire, releases it automatically. Effects follow one
 * pattern: an RPC to all clients when connected, or a direct call offline. Damage totals, pick
 * counts and the spell type derived from the object's name are kept here too.
 */
using System;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PhotonView))]
public abstract class SpellBase : Photon.PunBehaviour
{
    [Header("General")] 
    public PlayerControl m_player; // Local player reference.
    public Relic.RelicTypes m_relicType;
    public AudioClip m_selectSound;
    public int m_manaCost;

    [Header("Initialization")]
    public CastEffectorBase m_castEffector; // Particle line for charging life steal (visual tell).
    public AudioSource m_initAudioSource; // Used for charging and initiation.
    public float m_castTime = 0.0f; // Waiting period between button down to spell start.
    public bool m_blockUntilCharged = false; // Require a full charge before instantiation spell.
    public bool m_autoFire = false;
    protected bool m_casting; // Spell in use or not.
    protected bool m_locked; // Any cooling down, casting, or anything else that returns as true.
    protected bool m_cooldownActive; // Initiated cooldown process.
    protected bool m_readyToFire; // Done charging - fire on button release if possible.

    private string m_cleanName;
    private string m_cleanDesc;
    private WandController m_wand; // Controller that's casting this spell.
    private Spells m_type;
    protected Coroutine m_prepFireCoroutine;
    private WaitForSeconds m_prepWait;

    protected virtual string Path
    {
        // Builds a resource path from the relic type and the name with spaces removed, e.g. a name
        // "Fire Ball" becomes "VFX/<relic>/FireBall".
        get { return string.Format("VFX/{0}/{1}", m_relicType, Name.Replace(" ", string.Empty)); }
    }
    protected virtual float ManaCost { get { return m_manaCost; }}
    public bool ShowAim { get; private set; }
    public int TimesPicked { get; private set; }
    public int TimesUsed { get; private set; }
    public int TotalDamageDealt { get; private set; }

    public WandController Wand
    {
        get
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null. The
            // getter then returns null instead of searching the hierarchy of a destroyed object.
            if (this == null) return null;
            
            if (m_wand == null)
            {
                m_wand = GetComponentInParent<WandController>();
            }
            return m_wand;
        }
    }
    public Wielder Wielder
    {
        get { return Wand != null ? Wand.Wielder : null; }
    }
    public virtual bool IsActive
    {
        get { return m_casting; }
    }
    public virtual bool TapHold
    {
        get { return true; }
    }

    #region Name Description

    public string Name { get { return SpellInfo.GetName(Type.ToString()); } }
    public string Description { get { return SpellInfo.GetDescription(Type.ToString()); } }

    public virtual string SpellManaCost
    {
        get { return ManaCost.ToString(); }
    }

    public virtual string SpellDamage
    {
        get { return "N/A"; }
    }

    #endregion
    #region Enums

    public virtual Spells Type
    {
        get
        {
            // Parsed lazily from the GameObject name with "(Clone)" stripped, and 0 is treated as
            // not yet parsed. A name that is not a Spells member makes Enum.Parse throw.
            if (m_type == 0)
            {
                m_type = (Spells)Enum.Parse(typeof(Spells), name.Replace("(Clone)", string.Empty));
            }
            return m_type;
        }
    }
    #endregion

    #region Raycast Info

    public LayerMask HitMask
    {
        // Falls back to a fixed mask of the environment, default, shield and player layers when
        // the spell has no parent wand.
        get { return Wand != null ? Wand.m_hitMask : GetManualHitMask(); }
    }

    private LayerMask GetManualHitMask()
    {
        int mask = (1 << LayerMask.NameToLayer("Environment")) |
                   (1 << LayerMask.NameToLayer("Default")) |
                   (1 << LayerMask.NameToLayer("Shield")) |
                   (1 << LayerMask.NameToLayer("Player")) |
                   (1 << LayerMask.NameToLayer("Player1")) |
                   (1 << LayerMask.NameToLayer("Player2"));
        return mask;
    }

    #endregion

    protected virtual void OnEnable()
    {
    }
    protected virtual void OnDisable()
    {
        CancelInvoke();
    }
    protected virtual void OnDestroy()
    {
        CancelInvoke();

        // Only the owner removes this view's buffered RPCs, so clients joining later do not replay
        // calls for a destroyed spell.
        if (NetworkUtils.ConnectedToGame &&
            photonView != null &&
            photonView.isMine)
        {
            PhotonNetwork.RemoveRPCs(photonView);
        }
    }

    #region INITIALIZATION CHAIN

    /// <summary>
    /// instantiationData[0] holds the parent's view ID and [1] the index passed to Initialize. A
    /// parent that cannot be found destroys the spell rather than leaving it unattached.
    /// </summary>
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Get the parent transform (player).
        PhotonView parentView = PhotonView.Find((int)photonView.instantiationData[0]);
        if (parentView == null)
        {
            Destroy(gameObject);
            return;
        }

        // Remain attached to player after instantiation.
        transform.SetParent(PhotonView.Find((int)photonView.instantiationData[0]).transform);
        transform.localPosition = Vector3.zero;

        Initialize((int)photonView.instantiationData[1]);

        TimesPicked++;
    }
    public void Initialize(int index)
    {
        // m_player comes through the wand's wielder, so it stays null until the spell is parented
        // under a wand. Defense spells hide the aim.
        m_player = Wielder != null ? Wielder.Player : null;
        if (m_player != null)
        {
            ShowAim = !(this is SpellBase_Defense);
        }
    }

    protected virtual void Start()
    {
        if (m_castEffector != null)
        {
            m_castEffector.Wand = Wand;
        }
    }

	#endregion

	#region AUDIO
	/// <summary>
	/// Plays the spell's sound effect, on all clients when connected to a game.
	/// </summary>
	public void PlaySfx()
	{
		PlaySfx(Vector3.zero);
	}

	protected void PlaySfx(Vector3 position, bool playUnique = false)
    {
        // With playUnique set, a sound that is already playing is left alone. Vector3.zero means
        // the source is reset to the spell's local origin; any other value is a world position.
        if (playUnique && m_initAudioSource.isPlaying) return;

        if (NetworkUtils.ConnectedToGame)
        {
            photonView.RPC("PunPlaySfx", PhotonTargets.All, position);
        }
        else
        {
            PunPlaySfx(position);
        }
    }

    [PunRPC]
    protected void PunPlaySfx(Vector3 position)
    {
        if (m_initAudioSource != null && m_initAudioSource.clip != null)
        {
            m_initAudioSource.Stop();

            if (position == Vector3.zero)
            {
                m_initAudioSource.transform.localPosition = position;
            }
            else
            {
                m_initAudioSource.transform.position = position;
            }
            m_initAudioSource.Play();
        }
    }

    #endregion

    protected void SetHoldEffectActive(bool enable)
    {
        if (m_castEffector != null && m_castEffector.gameObject.activeSelf != enable)
        {
            m_castEffector.SetActive(enable, m_castTime);
        }
    }

    protected virtual void SetHoldEffectPosition()
    {
        if (m_castEffector != null)
        {
            m_castEffector.UpdatePosition(m_castTime);
        }
    }

    #region BUTTON HOOKS
    /// <summary>
    /// Called when the spell's button is first pressed.
    /// </summary>
    public virtual void SpellPress()
    {
	    // A failed check aborts instead of starting. A positive cast time restarts any pending
	    // delay coroutine. OnPress runs before PrepareFire, so subclasses reset their state before
	    // the spell is marked ready.
	    if (!CanCast() || Wand.OutOfMana(ManaCost))
	    {
		    AbortSpellCasting();
		    return;
	    }

	    m_casting = true;

	    if (m_castTime > 0.0f)
	    {
		    if (m_prepFireCoroutine != null)
		    {
			    StopCoroutine(m_prepFireCoroutine);
		    }
		    m_prepFireCoroutine = StartCoroutine(PrepareFireDelayed());
	    }


	    OnPress();

	    if (m_castTime <= 0.0f)
	    {
		    PrepareFire();
	    }
    }

    /// <summary>
    /// Called when the spell's button is being held down.
    /// </summary>
    public virtual void SpellHold()
    {
        if (!m_casting || m_cooldownActive) return;

        SetHoldEffectPosition();
        OnHold();
    }

    /// <summary>
    /// Called when the spell's button is released.
    /// </summary>
    public virtual void SpellRelease()
    {
        // With m_blockUntilCharged, releasing before the delay finishes aborts the cast. Otherwise
        // the pending coroutine is stopped so it cannot mark the spell ready after release.
        if (!m_casting || m_cooldownActive) return;

        if (m_castTime > 0.0f)
        {
            if (m_blockUntilCharged && !m_readyToFire)
            {
                AbortSpellCasting();
                return;
            }

            if (m_prepFireCoroutine != null)
            {
                StopCoroutine(m_prepFireCoroutine);
            }
        }

        m_readyToFire = false;
        OnRelease();
    }
    #endregion


    public virtual bool CanCast()
    {
        return !m_casting;
    }

    #region MANA HOOKS
    public virtual bool DrainMana()
    {
        return false;
    }
    #endregion

    #region SPECIAL (OMIT PHOTON RPC)

    public virtual void OnSpellSelect()
    {
        if (m_player != null)
        {
            m_player.Aim.SetActive(ShowAim);
        }
    }
    public virtual void OnSpellChange()
    {

    }

    #endregion

    public abstract void AbortSpellCasting(bool discret = false);

    #region ABSTRACT FUNCTIONS

    protected abstract void OnPress();
    protected abstract void OnHold();
    protected abstract void OnRelease();
    #endregion

    protected IEnumerator PrepareFireDelayed()
    {
        if (!m_casting) yield break;

        // The wait is cached with the cast time at first use, so later changes to m_castTime do
        // not change the delay.
        if (m_prepWait == null)
        {
            m_prepWait = new WaitForSeconds(m_castTime);
        }
        yield return m_prepWait;

        // Rechecked after the wait because the cast may have been aborted meanwhile.
        if (!m_casting) yield break;

        PrepareFire();
        m_prepFireCoroutine = null;
    }

    private void PrepareFire()
    {
        if (!m_casting) return;

        m_readyToFire = true;

        // Auto-fire sets InputManager's ResetRequired flag and releases the spell itself as soon
        // as it is ready.
        if (m_autoFire)
        {
            InputManager.Instance.ResetRequired = true;
            SpellRelease();
        }
    }

    public void SetTotalDamage(int value)
    {
        TotalDamageDealt = value;
    }

    public virtual void AddTotalDamage(int value)
    {
        // Does not add on the owning client while connected; it adds offline or on clients that do
        // not own the spell.
        if (NetworkUtils.ConnectedToGame &&
            photonView.owner.isLocal)
        {
            return;
        }
        TotalDamageDealt += value;
    }
}
