/*
 * A stone turret spell summoned through an AreaEffectHandler. It bobs in place, picks a target,
 * turns toward it and fires projectiles. Start resolves the handler and start position, sets the
 * fire timer, dissolves the head in and starts a sight check that runs every 0.1 s. Each Update
 * animates the turret. The owner, or an offline game, picks a target and fires once the turret
 * faces the target with a clear line of sight. Damage lowers durability until the turret dissolves
 * and its handler is destroyed. Photon RPCs share the target and durability, and the second
 * renderer's dissolve value is streamed.
 */
using UnityEngine;
using Photon;

public class Turret : SpellBase_Projectile, IDestructableObject
{
    /// <summary>
    /// Shader float driven on the dissolve renderers. The first renderer fades in and out, and the
    /// second shows charging.
    /// </summary>
    private const string DISSOLVE_PROPERTY = "_DissolvePower";

    #region Variables: Inspector

    [Header("Turret")]
    public float m_durability;
    public float m_disolveTime      = 1f;
    public float m_rotationSpeed;
    public float m_animSpeed        = 0.2f;

    public LayerMask m_sightMask;
    public Rigidbody m_rigidBody;
    public Transform m_firePosTf;
    public Renderer[] m_dissolveRenderers;
    #endregion // Variables: Inspector

    #region Variables: Non-Inspector

    private Transform m_targetTf;
    private AreaEffectHandler m_handler;
    private Vector3 m_localStartPos;

    private float m_fireRateActual;
    private float m_nextFireTime;
    private float m_currentChargeTime;
    private bool m_destroy;

    private RaycastHit m_sightHit;
    private Ray m_turretRay;
    private bool m_sightClear;
    #endregion // Variables: Non-Inspector

    #region Properties

    /// <summary>
    /// Aims 1.5 units above the target's pivot. Firing and sight rays use the same height.
    /// </summary>
    private Vector3 TargetPoint { get{ return m_targetTf.position + Vector3.up * 1.5f; } }

    protected override string Path
    {
        // Resolves to "VFX/<relic type>/<projectile prefab name>".
        get { return string.Format("VFX/{0}/{1}", m_relicType, m_projectilePrefab.name); }
    }

    public override Spells Type
    {
        get { return Spells.Spell_StoneDemon; }
    }

    #endregion // Properties

    ////////////////////////////////////////
    // PUN Functions                      //
    ////////////////////////////////////////

    #region PUN Functions

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The reader consumes a value only under the same condition the writer sends one, so
            // both sides must agree on the renderer count or the stream misaligns.
            if (m_dissolveRenderers != null && m_dissolveRenderers.Length > 1)
            {
                stream.SendNext(m_dissolveRenderers[1].material.GetFloat(DISSOLVE_PROPERTY));
            }
        }
        else
        {
            if (m_dissolveRenderers != null && m_dissolveRenderers.Length > 1)
            {
                m_dissolveRenderers[1].material.SetFloat(DISSOLVE_PROPERTY, (float)stream.ReceiveNext());
            }
        }
    }

    #endregion // PUN Functions

    ////////////////////////////////////////
    // MonoBehaviour Functions            //
    ////////////////////////////////////////

    #region MonoBehaviour Functions

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stopping by name works because UpdateRaycasts was started with the string overload.
        StopCoroutine("UpdateRaycasts");
    }

    #endregion // MonoBehavioour Functions

    ////////////////////////////////////////
    // Public Functions                   //
    ////////////////////////////////////////

    #region Public Functions

    public void SetHandler(AreaEffectHandler handler)
    {
        m_handler = handler;
        // A null handler is stored, and the start position is left unchanged.
        if (m_handler == null) { return; }

        Tile tile = null;
        // Beta Version
        if (m_handler.m_affectedTile != null)
        {
            tile = m_handler.m_affectedTile;
        }
        // PUN Version
        else if (NetworkUtils.ConnectedToGame &&
            m_handler.photonView.instantiationData != null)
        {
            PhotonView photonView = PhotonView.Find(
                (int)m_handler.photonView.instantiationData[1]);
            if (photonView != null)
            {
                tile = photonView.GetComponent<Tile>();
            }
        }

        // On an elevator tile the bob is relative to the local position, so the turret moves with
        // the tile. Otherwise the world position is used, because Rigidbody.MovePosition takes
        // world coordinates.
        m_localStartPos = (tile != null && tile.IsElevatorTile) ?
            transform.localPosition : transform.position;
    }

    protected override void Start()
    {
        if (m_handler == null)
        {
            // The handler comes from the direct parent if there is one. Otherwise it is searched
            // for among the ancestors.
            if (transform != null && transform.parent != null)
            {
                SetHandler(transform.parent.GetComponent<AreaEffectHandler>());
            }
            else
            {
                SetHandler(GetComponentInParent<AreaEffectHandler>());
            }

            // Without a handler, Start exits before any timers or coroutines are set up.
            if (m_handler == null) { return; }
        }

        m_spellDmg = 12;
        if (m_rigidBody == null || m_handler.m_affectedTile != null)
        {
            // This recomputes the start position that SetHandler chose. Local space is used when
            // there is no rigidbody, matching Animate, which then writes transform.localPosition.
            m_localStartPos = (m_rigidBody == null || m_handler.m_affectedTile.IsElevatorTile) ?
                transform.localPosition : transform.position;
        }

        // The timer only advances while the turret is aimed. With m_fireRate 3, a shot needs 2 s
        // of aimed time, and the first shot needs only 1 s because the timer starts at half.
        m_fireRateActual    = m_fireRate - 1f;
        m_nextFireTime      = m_fireRateActual / 2f;

        if (m_dissolveRenderers == null || m_dissolveRenderers.Length < 2)
        {
            // Thrown after the timers are set but before any coroutine starts, so the turret
            // neither appears nor runs sight checks.
            throw new System.Exception("Stone Demon Turret Start: Anim renderers is null!");
        }

        // Stopping first prevents two ShowHead coroutines from writing the same material.
        StopCoroutine("ShowHead");
        StartCoroutine("ShowHead", true);

        StartCoroutine("UpdateRaycasts");
    }

    private void Update()
    {
        // The bob runs even after destruction starts, so the turret keeps moving while it
        // dissolves.
        Animate();
        if (m_destroy) { return; }

        if (m_targetTf == null)
        {
            UpdateTarget();
        }
        else
        {
            RotateTowardTarget();

            // Only the owner, or an offline game, decides when to fire. Other clients only rotate
            // toward the shared target.
            if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
            {
                Vector3 targetPos = m_targetTf.position;
                targetPos.y = transform.position.y;
                Vector3 dir = Vector3.Normalize(targetPos - transform.position);
                // Both vectors are flat, so a dot product above 0.95 means the target is within
                // about 18 degrees of forward horizontally.
                float dot   = Vector3.Dot(transform.forward, dir);
                if (dot > 0.95f && m_sightClear)
                {
                    var point = m_targetTf.position + Vector3.up * 1.5f;
                    WaitForFire(point);
                    // The timer counts only frames spent aimed with a clear sight. WaitForFire
                    // resets it to zero when a shot starts.
                    m_nextFireTime += Time.deltaTime;
                }
            }
        }
    }

    public void UpdateTarget()
    {
        // Remote copies never choose targets. They receive one through PunUpdateTarget.
        if (m_destroy || (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal)) { return; }

        if (GameControl.InBasement)
        {
            // In the basement, a random TrainingDummy is targeted locally and no RPC is sent.
            TrainingDummy[] dummies = FindObjectsOfType<TrainingDummy>();
            if (dummies != null && dummies.Length > 0)
            {
                m_targetTf = dummies[Random.Range(0, dummies.Length)].transform;
            }
            return;
        }

        Dummy[] players = FindObjectsOfType<Dummy>();
        int id = 0;
        if (players == null || players.Length == 0)
        {
            // With no Dummy in the scene, the caster is targeted only when the spell's
            // m_targetCaster flag is set.
            if (m_handler == null || m_handler.Spell == null) { return; }
            if (!(m_handler.Spell as Spell_StoneDemon).m_targetCaster) { return; }

            id = m_handler.Spell.Wielder.ViewID;
        }
        else if (players.Length == 1)
        {
            // A duplicate is identified by its own view, and any other Dummy by its wielder's
            // view.
            id = players[0].m_isDuplicate ?
                 players[0].photonView.viewID :
                 players[0].m_wielder.ViewID;
        }
        else
        {
            // Only players within 2D distance 100 who can see the turret are considered. The
            // closest one wins.
            float closestDist = 100;
            foreach (var player in players)
            {
                if (player == null) { continue; }

                var dist = MathUtils.Distance2D(transform.position,
                    player.transform.position);
                // The ray runs from the player's chest height toward the fire point. It is clear
                // only if the turret is the first thing it hits.
                Ray ray = new Ray(player.transform.position + Vector3.up * 1.5f,
                   (m_firePosTf.position -
                   (player.transform.position + Vector3.up * 1.5f)).normalized);

                if (!SightClear(ray)) { continue; }

                if (dist < closestDist)
                {
                    closestDist = dist;
                    id = player.m_isDuplicate ? player.photonView.viewID : player.m_wielder.ViewID;
                }
            }
        }

        // An id of zero means no candidate qualified, so the current target is kept.
        if (id == 0) { return; }

        if (NetworkUtils.ConnectedToGame)
        {
            // Buffered through the server so every client, including late joiners, applies the
            // same target.
            photonView.RPC("PunUpdateTarget", PhotonTargets.AllBufferedViaServer, id);
        }
        else
        {
            // Offline, the first Dummy is used rather than the one chosen above. With no Dummy
            // present, no target is set.
            if (players.Length > 0)
            {
                m_targetTf = players[0].transform;
            }
        }
    }

    [PunRPC]
    private void PunUpdateTarget(int viewID)
    {
        PhotonView target = PhotonView.Find(viewID);
        if (target == null) { return; }

        m_targetTf = target.transform;
    }
    #endregion // Public Functions

    ////////////////////////////////////////
    // Private Functions                  //
    ////////////////////////////////////////

    #region Private Functions

    private System.Collections.IEnumerator ShowHead(bool show)
    {
        // Lerps from the current value, so a hide that starts mid-show continues from where the
        // show stopped.
        float startValue    = m_dissolveRenderers[0].material.GetFloat(DISSOLVE_PROPERTY);
        float endValue      = (show) ? 1f : -0.15f;

        float currentTime   = 0f;
        float t             = 0f;

        while (t < 1f)
        {
            currentTime += Time.deltaTime;
            // The fade takes m_disolveTime seconds. t can pass 1 on the last frame, but Mathf.Lerp
            // clamps it.
            t           = currentTime / m_disolveTime;

            if (m_dissolveRenderers == null || m_dissolveRenderers.Length == 0) { yield break; }

            // Showing fades only the first renderer. Hiding fades every non-null renderer toward
            // -0.15.
            if (show)
            {
                m_dissolveRenderers[0].material.SetFloat(DISSOLVE_PROPERTY,
                    Mathf.Lerp(startValue, endValue, t));
            }
            else
            {
                foreach (var renderer in m_dissolveRenderers)
                {
                    if (renderer == null) { continue; }
                    renderer.material.SetFloat(DISSOLVE_PROPERTY,
                        Mathf.Lerp(startValue, endValue, t));
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Damage dealt by the turret's projectiles is credited to the spell that created it.
    /// </summary>
    public override void AddTotalDamage(int value)
    {
        if (m_handler != null && m_handler.Spell != null)
        {
            m_handler.Spell.AddTotalDamage(value);
        }
    }
    
    private void RotateTowardTarget()
    {
        Vector3 dir = m_targetTf.position - transform.position;
        dir.y = 0f;
        // The rigidbody is rotated unless there is none or the tile is an elevator. This is the
        // same choice Animate makes for position. The turn is limited to m_rotationSpeed degrees
        // per second.
        if (m_rigidBody != null && (m_handler.m_affectedTile == null || !m_handler.m_affectedTile.IsElevatorTile))
        {
            m_rigidBody.rotation = Quaternion.RotateTowards(m_rigidBody.rotation,
            Quaternion.LookRotation(dir, Vector3.up), Time.deltaTime * m_rotationSpeed);
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation,
                Quaternion.LookRotation(dir, Vector3.up), Time.deltaTime * m_rotationSpeed);
        }
    }

    private void WaitForFire(Vector3 targetPoint)
    {
        // Restarting by name ensures only one Fire sequence runs.
        if (m_nextFireTime < m_fireRateActual) { return; }

        m_nextFireTime = 0f;
        StopCoroutine("Fire");
        StartCoroutine("Fire", targetPoint);
    }

    private System.Collections.IEnumerator Fire(Vector3 targetPoint)
    {
        m_currentChargeTime = 0;
        var t = 0f;
        while (t < 1)
        {
            m_currentChargeTime += Time.deltaTime;
            // The charge lasts one second, with the second renderer's dissolve rising from 0 to 1.
            t                   = m_currentChargeTime / 1f;

            if (m_dissolveRenderers != null &&
                m_dissolveRenderers.Length > 1 &&
                m_dissolveRenderers[1] != null)
            {
                m_dissolveRenderers[1].material.SetFloat(DISSOLVE_PROPERTY, Mathf.Lerp(0, 1, t));
            }
            yield return null;
        }

        m_handler.PlaySound("stone_demon_shoot");
        Vector3 firePos = (m_firePosTf != null) ? m_firePosTf.position : transform.position;
        // The path is three collinear points (start, midpoint, target), so the shot travels in a
        // straight line.
        FireStraight(-1, new Vector3[]{ firePos, MathUtils.GetMidPoint(firePos, targetPoint), targetPoint });

        // The target is chosen again after every shot, so the turret can switch to a closer
        // visible player.
        UpdateTarget();
        if (m_dissolveRenderers == null || m_dissolveRenderers.Length < 2) { yield break; }
        m_currentChargeTime = 0f;
        t                   = 0f;
        while (t < 1)
        {
            m_currentChargeTime += Time.deltaTime;
            float animTime = 0.25f;
            // After the shot, the charge glow fades back to 0 over 0.25 s.
            t = m_currentChargeTime / animTime;
            if (m_dissolveRenderers[1] != null)
            {
                m_dissolveRenderers[1].material.SetFloat(DISSOLVE_PROPERTY, Mathf.Lerp(1, 0, t));
            }
            yield return null;
        }
    }
    #endregion // Private Functions

    ////////////////////////////////////////
    // Interface: IDestructableObject     //
    ////////////////////////////////////////

    #region Interface: IDestructableObject

    public void OnHit(float damage)
    {
        if (m_destroy) { return; }

        // Damage is applied locally first. A non-owner then sends its lowered value to the others,
        // so the owner decides about destruction.
        m_durability -= damage;
        if (NetworkUtils.ConnectedToGame && !photonView.isMine)
        {
            photonView.RPC("PunTurretHit", PhotonTargets.OthersBuffered, m_durability);
        }
        else
        {
            CheckDestroyCondition();
        }
    }

    [PunRPC]
    private void PunTurretHit(float durability)
    {
        if (!photonView.isMine) { return; }

        // Only a lower durability is accepted. If the owner holds 40 and receives 25, it drops to
        // 25. A later 30 is ignored.
        if (durability < m_durability)
        {
            m_durability = durability;
            CheckDestroyCondition();
        }
    }

    private void CheckDestroyCondition()
    {
        // Runs once: m_destroy blocks repeat calls, and it triggers only at zero or below.
        if (m_destroy || m_durability > 0) { return; }

        m_destroy = true;
        SoundManager.Instance.PlaySoundAtPoint("stone_demon_remove", 1f, transform.position, 2);

        // This also stops Fire and UpdateRaycasts before the dissolve and removal coroutines
        // start.
        StopAllCoroutines();
        StartCoroutine("ShowHead", false);
        StartCoroutine("DestroyStatue");
    }

    private System.Collections.IEnumerator DestroyStatue()
    {
        // Waits the same time ShowHead takes to fade out, then removes the handler or, without
        // one, the parent object.
        yield return new WaitForSeconds(m_disolveTime);
        if (m_handler != null)
        {
            m_handler.ManualDestroy();
        }
        else
        {
            Destroy(transform.parent.gameObject);
        }
    }

    private void Animate()
    {
        // Bobs 0.05 units up and down. With m_animSpeed 0.2, one cycle takes 2π/0.2 ≈ 31.4 s.
        var offset = Mathf.Sin(Time.time * m_animSpeed) * 0.05f;

        if (m_rigidBody != null && (m_handler.m_affectedTile == null || !m_handler.m_affectedTile.IsElevatorTile))
        {
            m_rigidBody.MovePosition(m_localStartPos + new Vector3(0f, offset, 0f));
        }
        else
        {
            transform.localPosition = m_localStartPos + new Vector3(0f, offset, 0f);
        }
    }

    private System.Collections.IEnumerator UpdateRaycasts()
    {
        while(true)
        {
            // With a target, the ray runs from the target's chest height toward the fire point.
            // Without one, the forward ray is built but the result is always false.
            m_turretRay         = (m_targetTf != null) ?
                new Ray(TargetPoint, (m_firePosTf.position - TargetPoint).normalized) :
                new Ray(transform.position, transform.forward);
            m_sightClear        = SightClear();
            yield return new WaitForSeconds(0.1f);
        }
    }

    private bool SightClear()
    {
        if (m_targetTf == null) { return false; }
        // Counts as clear only if the first hit within 50 units on m_sightMask is the turret
        // itself.
        if (Physics.Raycast(m_turretRay, out m_sightHit, 50f, (int)m_sightMask) &&
            m_sightHit.transform == transform)
        {
            return true;
        }
        return false;
    }

    private bool SightClear(Ray ray)
    {
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 50f, (int)m_sightMask) && hit.transform == transform)
        {
            return true;
        }
        return false;
    }
    #endregion // Interface: IDestructableObject
}
