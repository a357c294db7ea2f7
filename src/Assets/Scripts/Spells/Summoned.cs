using UnityEngine;
using System.Collections;
using Photon;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using Assets.Scripts.Tiles;
using Assets.Scripts.DamageInfo;
using Assets.Scripts.Controllers;

/// <summary>
/// Summoned is a class that represents a deployable defensive unit
/// </summary>
public abstract class Summoned : AreaEffectHandler
{
    [Header("Summoned")]
    public TurretBase m_turret;

    [SerializeField]
    protected Assets.Scripts.Spells.Utils.HpIndicator m_hpIndicator;

    [SerializeField]
    protected Renderer[] m_dissolveRenderers;

    protected float m_startDurability;
    /// <summary>
    /// Once true, further hits are ignored and StoneDemon stops updating.
    /// </summary>
    protected bool m_destroy;

    //Live value for the rigidbody rotation
    protected Rigidbody m_rigidBody;

    //Network rotation variable used by all summoned
    protected Quaternion m_networkTurretRotation;

    [SerializeField]
    protected float m_rotationSpeed = 6f;

    /// <summary>
    /// Length of time to dissolve the head/mask in and out
    /// </summary>
    [SerializeField]
    protected float m_dissolveTime = .5f;

    /// <summary>
    /// How much health this summoned has
    /// </summary>
    public float Durability { get; protected set; }
    /// <summary>
    /// Set through SetPrisonActive; while true, StoneDemon spins in place instead of aiming.
    /// </summary>
    public bool IsPrisonActive { get; protected set; }

    // Events

    public static event System.Action<UnityEngine.MonoBehaviour> DestructableSpawned;

    // Abstract /Virtual Methods

    #region Abstract / Virtual Methods
    /// <summary>
    /// Handles the rotation of this summoned object
    /// </summary>
    protected virtual void Rotate() { }

    /// <summary>
    /// Sends data across the network
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="info"></param>
    protected virtual void SerializeView(PhotonStream stream, PhotonMessageInfo info) { }
    #endregion

    // Operating Methods

    #region MonoBehaviour Callbacks

    protected virtual void Start()
    {
        m_rigidBody = m_turret != null ? m_turret.GetComponent<Rigidbody>() : GetComponentInChildren<Rigidbody>();

		if (m_dissolveRenderers != null)
		{
			// The string form is needed so StopCoroutine("ShowHead") can stop an earlier run
			// before the show-in starts.
			StopCoroutine("ShowHead");
			StartCoroutine("ShowHead", true);
		}
	}

    protected override void OnEnable()
    {
        //Subscribe to the match paused event
        PauseController.OnMatchPaused += OnPause;

        //Invoke creation event
        DestructableSpawned?.Invoke(this);

        //Teardown destructable logic on destruction conditions
        if (SceneControl.Instance != null)
        {
            // A match reset or match end tears the summoned down through ManualDeactivation.
            SceneControl.Instance.OnMatchReset += ManualDeactivation;
            SceneControl.Instance.OnMatchEnd += ManualDeactivation;
        }
    }

    protected override void OnDisable()
    {
        //Unsubscribe from the match paused event
        PauseController.OnMatchPaused -= OnPause;

        //Stop all spell routines
        StopAllCoroutines();

        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.OnMatchReset -= ManualDeactivation;
            SceneControl.Instance.OnMatchEnd -= ManualDeactivation;
        }
    }
    
    protected override void OnDestroy()
    {
        //Call base's on destroy form AreaEffectHandler.cs
        base.OnDestroy();

        //Clear the tiles occupation once this summoned is destroyed
        if (m_affectedTile != null && m_affectedTile.Occupant == photonView)
        TileManager.Instance?.OccupyTile(m_affectedTile, false);
    }
    #endregion

    #region Network Communications

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // Write and read order must match: rotation, then HP fill, then dissolve power. Each
            // optional field needs the same condition on both sides, or later values are read into
            // the wrong slot.
            stream.SendNext(m_networkTurretRotation);

            if (m_hpIndicator != null && m_hpIndicator.enabled)
                stream.SendNext(m_hpIndicator.FillAmount);

            if (m_dissolveRenderers != null && m_dissolveRenderers.Length > 1)
                stream.SendNext(m_dissolveRenderers[1].material.GetFloat("_DissolvePower"));
        }
        else
        {
            m_networkTurretRotation = (Quaternion)stream.ReceiveNext();

            if (m_hpIndicator != null && m_hpIndicator.enabled)
                m_hpIndicator.UpdateFillAmount((float)stream.ReceiveNext());

            if (m_dissolveRenderers != null && m_dissolveRenderers.Length > 1)
                m_dissolveRenderers[1].material.SetFloat("_DissolvePower", (float)stream.ReceiveNext());
        }

        // Subclass data always follows the base fields in the stream.
        SerializeView(stream, info);
    }
    #endregion

    #region AreaEffect Logic
    /// <summary>
    /// Once our duration has expired, free the tile and destroy this area effect
    /// </summary>
    /// <param name="waitTime"></param>
    /// <returns></returns>
    protected override IEnumerator DestroyAfterTime(float waitTime, bool immediate)
    {
        yield return new CustomWaitForSeconds(waitTime);

        m_affectedTile?.SetEffectOccupied(false, this);

        DestroyAreaEffect();
    }

    /// <summary>
    /// Activates this area effect after custom amount of time
    /// </summary>
    /// <param name="enable">If we're enabling or disabling the effect object</param>
    /// <returns>Waits for seconds</returns>
    protected override IEnumerator SetEffectActive(Tile_AreaEffect creator, bool enable)
    {
        yield return new CustomWaitForSeconds(creator.m_effectActivationDelay);

        if (m_effectObject != null)
            m_effectObject.SetActive(enable);

        if (m_turret != null)
            m_turret.FreeFire = true;
    }
    #endregion

    #region Summoned Destruction

    /// <summary>
    ///Handles destruction of turrets and activation/de-activation of turrets components
    /// </summary>
    /// <param name="damage"></param>
    public virtual void OnHit(float damage)
    {
        if (!NetworkUtils.ConnectedToGame)
            PunSummonedHit(damage);
        else if (photonView != null)
            photonView.RPC("PunSummonedHit", PhotonTargets.AllBuffered, damage);
    }

    /// <summary>
    /// Update client with hit details
    /// </summary>
    /// <param name="damage"></param>
    [PunRPC]
    protected void PunSummonedHit(float damage)
    {
        // Hits arriving after destruction has begun are ignored.
        if (m_destroy)
            return;

        //Only apply if we're the network owner of this summoned
        if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
        {
            // Durability only drops on the owning client (or offline), so that client alone
            // decides destruction.
            Durability -= damage;

            CheckDestroyCondition();

            if (m_hpIndicator != null)
                m_hpIndicator.UpdateFillAmount(Durability / m_startDurability);
        }
    }

    /// <summary>
    /// Called when we're destroying this object, this should only be called on the client where it started the destruction
    /// </summary>
    private void CheckDestroyCondition()
    {
        // Exactly 0 durability counts as destroyed; only positive values survive.
        if (m_destroy || Durability > 0)
            return;

        if (m_hpIndicator != null)
            m_hpIndicator.gameObject.SetActive(false);

        m_destroy = true;

        //Play the sound locally so the other clients don't hear it
        SoundManager.Instance.PlaySoundAtPoint("stone_demon_remove", 1, transform.position, 2);
        // Stopping coroutines first keeps a running show-in from fighting the dissolve-out started
        // next.
        StopAllCoroutines();
        m_turret.StopAllCoroutines();

        //Disable the head and everything else
        StartCoroutine("ShowHead", false);

        // The 1 second delay lets the dissolve play out first (0.5s with the default dissolve
        // time).
        LatentDestroyHandler(1f);
    }
    #endregion

    /// <summary>
    /// Sets the prison effect to active, this will deactivate the summoned from shooting and rotating
    /// </summary>
    /// <param name="enable">If prison effect is active or not</param>
    public virtual void SetPrisonActive(bool enable)
    {
        IsPrisonActive = enable;
    }

    /// <summary>
    /// Dissolves the head or the "mask" of the demon over a specified amount of time
    /// </summary>
    /// <param name="show">If we're making the mask appear or disappearing</param>
    /// <returns>Yield for x frames or seconds</returns>
    protected virtual IEnumerator ShowHead(bool show)
    {
        if (m_dissolveRenderers == null || m_dissolveRenderers.Length == 0)
            yield break;

        float startValue = show ? -0.5f : 1f;
        float endValue = show ? 1f : -0.5f;

        float currentTime = 0f,
            t = 0f;

        while (t < 1f)
        {
            currentTime += Time.deltaTime;
            t = currentTime / m_dissolveTime;

            //Animate all renderers
            foreach (Renderer renderer in m_dissolveRenderers)
            {
                if (renderer == null)
                    continue;

                renderer.material.SetFloat("_DissolvePower", Mathf.Lerp(startValue, endValue, t));
            }

            yield return null;
        }
    }

    /// <summary>
    /// Sets the summons dissolve shader variables, this is used to animate it from alive to death.
    /// This is called by the animation event in the stone demon animation
    /// </summary>
    /// <param name="index">Which material we're setting</param>
    /// <param name="value">The value we're setting it to</param>
    public void SetDissolveRenderer(int index, float value)
    {
        // An index at or beyond the array length is ignored.
        if (m_dissolveRenderers == null || m_dissolveRenderers.Length <= index)
            return;

        m_dissolveRenderers[index].material.SetFloat("_DissolvePower", value);
    }
}
