/*
 * Spawns spell projectiles along a three-point path (start at the wand tip, a middle control
 * point, an end at the aimed hit point), following the selected behaviour. OnPress, OnHold and
 * OnRelease fill m_spellArcPoints; release, or the self-restarting threaded coroutine, then calls
 * CreateProjectile either as a buffered Photon RPC to all clients or as a local call.
 * CreateProjectile starts FireProjectile, which waits when connected until shared room time
 * reaches the scheduled fire time, drains mana and spawns the prefab. The spawned object's
 * ProjectileMover receives the points, speed, scaled damage and a latency offset. Release sets a
 * cooldown that an Invoke clears after m_fireRate seconds.
 */
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class SpellBase_Projectile : SpellBase
{
    /// <summary>
    /// Picks the branch taken in each press, hold and release switch; Straight and Instant share
    /// one release path, and only Homing passes a target view ID instead of -1.
    /// </summary>
    public enum ProjectileBehaviours
    {
        Arching, Straight, Threaded, Homing, Scatter, Instant,
    };

    #region Variables

    [Header("Projectile")]
    public ProjectileBehaviours m_projectileBehaviour;
    public DamageTypes m_dmgType;
    public GameObject m_projectilePrefab;
    /// <summary>
    /// Damage sent with each projectile; FireProjectile multiplies it by Wand.DmgMp when a wand is
    /// present.
    /// </summary>
    public int m_spellDmg = 40;
    public float m_moveSpeed = 1f;
    /// <summary>
    /// Awake resets any value of zero or below to 0.025.
    /// </summary>
    public float m_collisionRadius = .025f;
    /// <summary>
    /// Seconds after a release until DisableCooldown clears m_cooldownActive and CanCast can
    /// succeed again.
    /// </summary>
    public float m_fireRate = 0.2f;

    [Header("Bounce")]
    public bool m_bounceActive;
    public bool m_destroyOnPlayerHit;
    public int m_maxBounces;

    [Header("Scatter")]
    public int m_scatterShots = 5;
    /// <summary>
    /// While held, the scatter spread shrinks from this value toward m_minOffset over m_castTime
    /// seconds.
    /// </summary>
    public float m_maxOffset = 2f;
    /// <summary>
    /// Lower bound of the shrinking spread, and also the fixed boundary between the left-leaning
    /// and right-leaning sideways ranges in FireScatteredShot.
    /// </summary>
    public float m_minOffset = 0.75f;

    // internals
    protected Vector3[] m_spellArcPoints = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero };
    /// <summary>
    /// Delay added to the current room time so that every client spawns the projectile at the same
    /// shared moment.
    /// </summary>
    protected float m_fireHoldTime = 0.15f;
    /// <summary>
    /// Current scatter spread, reset to m_maxOffset on press and narrowed while the button is held.
    /// </summary>
    protected float m_scatterOffset = 2f;

    // internals threaded
    protected float m_threadedFireTime = .55f;
    /// <summary>
    /// Counts threaded shots since the press; a higher count shortens the wait before the next
    /// shot.
    /// </summary>
    protected int m_threadCount;
    /// <summary>
    /// Hit point captured at press; later threaded shots land at random offsets around it.
    /// </summary>
    protected Vector3 m_threadedHitPoint = Vector3.zero;

    // internals tap'n'hold
    protected bool m_tapHold;
    protected float m_currentHoldTime;
    /// <summary>
    /// When set with exactly three points, an Arching release fires along these points instead of
    /// the aimed ones; it is cleared after every Arching release.
    /// </summary>
    private Vector3[] m_overrideArcPoints;

    #endregion Variables

    #region Properties

    /// <summary>
    /// True only on a hold frame that began while m_readyToFire was false; for Arching, Straight
    /// and Scatter the hold then sets m_readyToFire, so the following frames read false.
    /// </summary>
    public override bool TapHold
    {
        get { return m_tapHold; }
    }

    /// <summary>
    /// How many seconds the should be fired after. Should syncronize fires in multiplayer.
    /// </summary>
    public float FireTime
    {
        // Example: at room time 100.00 this returns 100.15, and FireProjectile waits until that
        // moment on every client.
        get
        {
            return SceneControl.Instance.CurrentRoomTime + m_fireHoldTime;
        }
    }

    public override string SpellDamage
    {
        get { return m_spellDmg.ToString(); }
    }

    #endregion Properties

    #region Startup

    void Awake()
    {
        // Loads the prefab from Path when none is assigned, spawns one throwaway instance with all
        // its children activated, then destroys it.
        InstantiatePrefab();
        if (m_collisionRadius <= 0)
            m_collisionRadius = 0.025f;
    }

    protected virtual void InstantiatePrefab()
    {
        if (m_projectilePrefab == null)
        {
            m_projectilePrefab = Resources.Load(Path) as GameObject;
            // With no prefab in Resources either, nothing is spawned here; FireProjectile tries
            // the load again when it fires.
            if (m_projectilePrefab == null)
                return;
        }

        Transform visual = Instantiate(m_projectilePrefab).transform;
        for (int i = 0; i < visual.childCount; i++)
            visual.GetChild(i).gameObject.SetActive(true);

        Destroy(visual.gameObject);
    }

    protected override void Start()
    {
        base.Start();

        SetHoldEffectActive(false);
    }

    #endregion Startup

    #region Tap'n'Hold

    protected override void OnPress()
    {
        // Replaces the array with a new one of zeros, so the zero checks at release can tell which
        // points the hold never set.
        ResetArcPoints();

        switch (m_projectileBehaviour)
        {
            case ProjectileBehaviours.Arching:
                // For Arching the end point is fixed at press; the hold then updates only the
                // start and the middle point.
                m_spellArcPoints[2] = Wand.GetCurrentHitPoint();
                PlaySfx();
                break;
            case ProjectileBehaviours.Straight:
                break;
            case ProjectileBehaviours.Threaded:
                m_threadCount = 0;
                m_spellArcPoints[0] = Wand.TipPos;
                m_spellArcPoints[2] = Wand.GetCurrentHitPoint();
                m_threadedHitPoint = m_spellArcPoints[2];
                // Threaded fires at once on press; the coroutine keeps re-arming itself until mana
                // runs out or casting stops.
                StartCoroutine(FireThreadedProjectile(m_threadedFireTime, true));
                break;
            case ProjectileBehaviours.Scatter:
                m_currentHoldTime = 0;
                // Restarts the spread at its widest for a new hold.
                m_scatterOffset = m_maxOffset;
                break;
            case ProjectileBehaviours.Homing:
                break;
            case ProjectileBehaviours.Instant:
                break;
        }
    }

    protected override void OnHold()
    {
        m_tapHold = !m_readyToFire;

        SetHoldEffectActive(true);

        switch (m_projectileBehaviour)
        {
            case ProjectileBehaviours.Arching:
                // Arching recomputes the wand's curve every hold frame, from the tip through the
                // current hit point to the end point fixed at press.
                m_readyToFire = true;
                m_spellArcPoints[0] = Wand.TipPos;
                m_spellArcPoints[1] = Wand.GetCurrentHitPoint();
                Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive);
                break;
            case ProjectileBehaviours.Straight:
                m_readyToFire = true;
                break;
            case ProjectileBehaviours.Scatter:
                m_readyToFire = true;
                m_currentHoldTime += Time.deltaTime;
                // Example: with m_castTime 1 and a 0.5 second hold, the offset lerps from 2 to
                // 0.75 at 0.5, giving 1.375; Mathf.Lerp clamps, so holding longer stays at
                // m_minOffset.
                float normalizedTime = m_currentHoldTime / m_castTime;
                m_scatterOffset = Mathf.Lerp(m_maxOffset, m_minOffset, normalizedTime);
                break;
            case ProjectileBehaviours.Threaded:
            case ProjectileBehaviours.Homing:
            case ProjectileBehaviours.Instant:
                break;
        }

        // Hook called every hold frame; empty here, so subclasses can override it.
        IncreaseStat();
    }

    protected override void OnRelease()
    {
        // Clearing m_casting here makes a running threaded coroutine stop at its next check.
        m_cooldownActive = true;
        m_casting = false;
        Invoke("DisableCooldown", m_fireRate);

        Wielder.SetAnimationState("cast_spell_small", true);

        switch (m_projectileBehaviour)
        {
            case ProjectileBehaviours.Arching:
                Wand.HideDots();
                // Override points win; otherwise, if the hold never set the start or the middle
                // point (for example a release without any hold frame), they are filled from the
                // wand now.
                if (m_overrideArcPoints != null && m_overrideArcPoints.Length == 3)
                    m_spellArcPoints = m_overrideArcPoints;
                else if (m_spellArcPoints[0] == Vector3.zero || m_spellArcPoints[1] == Vector3.zero)
                {
                    m_spellArcPoints[0] = Wand.TipPos;
                    m_spellArcPoints[1] = Wand.GetCurrentHitPoint();
                }

                // A buffered RPC via the server reaches all clients, the sender included, and
                // clients that join later also receive it; FireTime schedules the spawn.
                if (NetworkUtils.ConnectedToGame)
                    photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
                else
                    CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
                SetOverrideArcPoints(null);
                break;
            case ProjectileBehaviours.Straight:
            case ProjectileBehaviours.Instant:
                FireStraight(-1);
                break;
            case ProjectileBehaviours.Threaded:
                break;
            case ProjectileBehaviours.Homing:
                Wielder targetWielder = null;
                // Homing targets the opponent's view ID when one is found; otherwise it picks a
                // random TrainingDummy; with no dummies it falls back to -1, meaning no target.
                if (SceneControl.Instance.CanGetOpponent(out targetWielder, Wand.Wielder, true))
                    FireStraight(targetWielder.photonView.viewID);
                else
                {
                    TrainingDummy[] dummies = FindObjectsOfType<TrainingDummy>();
                    dummies.OrderByDescending(x => x.m_prio);
                    PhotonView dummy = null;
                    if (dummies.Length > 0) dummy = dummies[UnityEngine.Random.Range(0, dummies.Length)].GetComponent<PhotonView>();
                    FireStraight(dummy != null ? dummy.viewID : -1);
                }
                break;
            case ProjectileBehaviours.Scatter:
                FireScatteredShot();
                break;
        }

        SetHoldEffectActive(false);
        Wand.Wielder.SetAnimationState("CastSpell", false);
    }

    protected virtual void FireStraight(int opponentWielderID)
    {
        // A straight shot is still a three-point path: the tip, the exact midpoint and the hit
        // point, so the middle point lies on the line.
        FireStraight(opponentWielderID, Wand.TipPos, MathUtils.GetMidPoint(Wand.TipPos, Wand.GetCurrentHitPoint()),
            Wand.GetCurrentHitPoint());
    }

    protected virtual void FireStraight(int opponentWielderID, params Vector3[] points)
    {
        // Copies the points into the existing three-element array, so callers pass at most three
        // points.
        for (int i = 0; i < points.Length; i++)
            m_spellArcPoints[i] = points[i];

        if (NetworkUtils.ConnectedToGame)
            photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer,
                m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentWielderID);
        else
            CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentWielderID);
    }

    #endregion Tap'n'Hold

    #region Spell Interface

    public override void AbortSpellCasting(bool discret = false)
    {
        // In Wizard mode the input must be reset before the next cast.
        if (Wielder.m_mode == PawnMode.Wizard)
            InputManager.Instance.ResetRequired = true;
        m_casting = false;
        Wand.HideDots();
        // Clears the wand's stored arc positions along with the hidden dots, and stops any
        // prepare-fire coroutine.
        Wand.m_archPositions.Clear();
        if (m_prepFireCoroutine != null)
            StopCoroutine(m_prepFireCoroutine);

        SetHoldEffectActive(false);
    }

    public override void OnSpellSelect()
    {
        base.OnSpellSelect();
    }

    public override void OnSpellChange()
    {
    }

    #endregion Spell Interface

    #region Interface

    protected virtual void IncreaseStat()
    {
    }

    public override bool CanCast()
    {
        // Blocks a new cast while one is in progress or during the m_fireRate cooldown.
        return !m_casting && !m_cooldownActive;
    }

    protected void DisableCooldown()
    {
        m_cooldownActive = false;
    }

    public virtual bool DrainMana()
    {
        if (Wand != null)
            if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
            {
                // Example: with a cost of 50 and 5 scatter shots, each Spell_ElectricFist
                // projectile drains 10.
                Wand.Wielder.ChangeMana(Type == Spells.Spell_ElectricFist ? -(m_manaCost / m_scatterShots) : -m_manaCost, false);
                return true;
            }

        return false;
    }

    public void SetOverrideArcPoints(params Vector3[] points)
    {
        m_overrideArcPoints = points;
    }

    #endregion Interface

    #region Internals

    [PunRPC]
    protected void CreateProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
    {
        // prevent lazy firing of projectiles in a deathmatch
        if (NetworkUtils.ConnectedToGame && photonView.removedFromLocalViewList)
            return;

        StartCoroutine(FireProjectile(archPositions, moveSpeed, dmg, fireTime, opponentId));
    }

    protected virtual IEnumerator FireProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
    {
        if (NetworkUtils.ConnectedToGame)
        {
            // Waits frame by frame until shared room time reaches the scheduled fire time.
            while (SceneControl.Instance.CurrentRoomTime < fireTime)
                yield return null;
        }

        // Spell_BloodArrow skips the mana drain here.
        if (!(this is Spell_BloodArrow))
            DrainMana();

        GameObject go = null;
        if (m_projectilePrefab == null)
        {
            m_projectilePrefab = Resources.Load(Path) as GameObject;
            // The projectile starts at the first point and faces toward the middle point.
            go = Instantiate(Resources.Load(Path), archPositions[0], Quaternion.LookRotation((archPositions[1] - archPositions[0]).normalized)) as GameObject;
        }
        else
            go = Instantiate(m_projectilePrefab, archPositions[0], Quaternion.LookRotation((archPositions[1] - archPositions[0]).normalized)) as GameObject;
        if (Wand != null)
            Wand.SetRealTimeLight(go.GetComponent<Light>());


        // The last argument is how far room time has moved past the scheduled fire time; when
        // connected it is zero or more after the wait above.
        go.GetComponent<ProjectileMover>().
            Initialize(this, archPositions,
            moveSpeed,
            dmg * (Wand != null ? Wand.DmgMp : 1),
            opponentId, SceneControl.Instance.CurrentRoomTime - fireTime); // Time offset due to latency.;
    }

    protected virtual IEnumerator FireThreadedProjectile(float waitTime, bool first)
    {
        // The first shot requires three times the cost; when mana is short or casting has stopped,
        // SpellRelease runs and the chain ends here.
        if (Wand.OutOfMana(m_manaCost * (first ? 3 : 1)) || !m_casting)
        {
            SpellRelease();
            yield break;
        }

        DrainMana();

        // The first shot uses the exact midpoint; later shots use a randomly offset midpoint,
        // which bends each thread differently.
        m_spellArcPoints[1] = first ? MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]) :
            GetOffsettedMidpoint(m_spellArcPoints[0], m_spellArcPoints[2], 4);

        if (!first)
        {
            // Each later shot moves the end either sideways along the camera's right by up to
            // 0.65, or vertically by up to 0.35, around the hit point captured at press.
            float xOffset = UnityEngine.Random.Range(-.65f, .65f);
            if (UnityEngine.Random.Range(0, 2) == 0)
                m_spellArcPoints[2] = m_threadedHitPoint + m_player.CameraRig.right * xOffset;
            else
            {
                xOffset = UnityEngine.Random.Range(-.35f, .35f);
                m_spellArcPoints[2] = m_threadedHitPoint + Vector3.up * xOffset;
            }
        }

        Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive);

        if (NetworkUtils.ConnectedToGame)
            photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer,
                m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
        else
            CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);

        m_threadCount++;
        // Example: after shot 1 the delay is 0.55 / 1.25 = 0.44 s, after shot 2 about 0.367 s, and
        // after shot 4 it is 0.275 s.
        float delay = m_threadedFireTime / (1f + m_threadCount * 0.25f);

        var wait = new WaitForSeconds(waitTime);
        // This wait uses the delay computed by the previous call (0.55 s for the first), and the
        // delay computed above is handed to the next call.
        yield return wait;

        StartCoroutine(FireThreadedProjectile(delay, false));
    }

    protected Vector3 GetOffsettedMidpoint(Vector3 startPoint, Vector3 endPoint, int maxValue)
    {
        // Offsets the midpoint of the current array's start and end points; the integer overload
        // of Random.Range excludes its maximum, so with 4 the sideways shift is -4 to 3 and the
        // upward shift is -2 to 3.
        Vector3 offset = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]);

        float xOffset = UnityEngine.Random.Range(-maxValue, maxValue);
        offset += m_player.CameraRig.right * xOffset;

        xOffset = UnityEngine.Random.Range(-2, maxValue);
        offset += Vector3.up * xOffset;

        return offset;
    }

    private void FireScatteredShot()
    {
        PlaySfx();
        m_spellArcPoints[0] = Wand.TipPos;
        // Spread scales with aim distance; the player's aim is used when a player exists,
        // otherwise the bot's.
        float distance = m_player != null ? m_player.Aim.AimDistance : (Wielder as BotAIController).AimDistance;
        Vector3 lockOnHitPoint = Wand.GetCurrentHitPoint();
        Transform forwarder = m_player != null ? m_player.CameraRig : (Wielder as BotAIController).m_head;
        // Even-indexed shots shift sideways between -m_scatterOffset and m_minOffset, and odd ones
        // between m_minOffset and m_scatterOffset, so they alternate sides; example: at distance
        // 20 the factor is 0.7, so a spread of 2 gives up to 1.4 units.
        for (int i = 0; i < m_scatterShots; i++)
        {
            // always shoot the first projectile on the current hit point
            if (i == 0)
                m_spellArcPoints[2] = lockOnHitPoint;
            else // shoot other projectiles on offsetted points
                m_spellArcPoints[2] = lockOnHitPoint +
                    (forwarder.right * (((i % 2 == 0) ? UnityEngine.Random.Range(-m_scatterOffset, m_minOffset) :
                    UnityEngine.Random.Range(m_minOffset, m_scatterOffset)) *
                    distance * 0.035f) +
                    forwarder.up * (UnityEngine.Random.Range(-m_scatterOffset, m_scatterOffset) * distance * 0.035f));

            m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]);

            // Each projectile's speed is randomized between 0.55 and 1.25 times m_moveSpeed, so
            // the shots arrive staggered.
            if (NetworkUtils.ConnectedToGame)
                photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints,
                    m_moveSpeed * UnityEngine.Random.Range(.55f, 1.25f), m_spellDmg, FireTime, -1);
            else
                CreateProjectile(m_spellArcPoints, m_moveSpeed * UnityEngine.Random.Range(.55f, 1.25f), m_spellDmg, FireTime, -1);
        }
    }

    private void ResetArcPoints()
    {
        // A fresh array rather than zeroing in place, so an array already handed to a previous
        // shot is not changed.
        m_spellArcPoints = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero };
    }

    #endregion Internals
}
