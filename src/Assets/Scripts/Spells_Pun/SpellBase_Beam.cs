/*
 * Runs a held, channelled beam spell that follows a three-point Bezier curve from the caster
 * toward the aim point and damages whatever the second half of that curve points at. On the first
 * hold frame, OnHold switches the beam on through a buffered RPC. On each later frame it drains
 * mana, computes the curve's middle and end on the caster and sends them to every client, then has
 * every client raycast and redraw the line. HitSomething stores the struck player, dummy, turret
 * or shield in fields that FixedUpdate reads to apply damage each physics step. Only the owner
 * computes the damage ramp; other clients receive m_dmgActual through the serialized view.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer), typeof(BezierCurve))]
public class SpellBase_Beam : SpellBase
{
    public GameObject m_hitEffect;
    /// <summary>
    /// Needs at least three entries: index 0 is the main line, 1 a second line that only gets width
    /// and vertex count in this class, and 2 the deflect line.
    /// </summary>
    public LineRenderer[] m_lineRenderers;
    /// <summary>
    /// Every source starts and stops with the beam; the second one, if present, has its pitch
    /// raised as damage ramps up.
    /// </summary>
    public AudioSource[] m_beamSfxs;
    
    [Header("Beam")]
    public float m_manaDrainPerSecond = 20f;
    public float m_maxDmg = 12;
    public float m_minDmg = 6f;
    public float m_effectiveRange = 12;
    /// <summary>
    /// The inspector value only sizes the lines when the beam switches on; PunDrawMainLine
    /// overwrites it on every redraw with a count between 5 and 30.
    /// </summary>
    public int m_numberOfPoints = 100;
    public float m_beamWidth = 0.5f;
    /// <summary>
    /// PunDrawMainLine sets this to 0.05 on every redraw.
    /// </summary>
    public float Noise = 0.25f;

    /// <summary>
    /// Starts half a unit in front of the object and one unit above it, and points up and forward.
    /// Unity's Ray normalizes the direction, so GetPoint distances are in world units. With range
    /// 12 the direction is up + 12 × forward, about 4.8 degrees above forward.
    /// </summary>
    private Ray BeamRay
    {
        get
        {
            return new Ray(transform.position + transform.forward * 0.5f + Vector3.up, Vector3.up + transform.forward * m_effectiveRange);
        }
    }
    /// <summary>
    /// Seconds the damage takes to climb from m_minDmg to m_maxDmg: 100 divided by the drain rate,
    /// floored, so 20 per second gives 5 seconds.
    /// </summary>
    private float ChargeValue
    {
        get
        {
            return Mathf.Floor(100 / m_manaDrainPerSecond);
        }
    }
    /// <summary>
    /// Shortened slightly so the curve's end sits just in front of the surface the aim hit.
    /// </summary>
    private float AimDistance
    {
        get
        {
            return m_player.Aim.AimDistance - 0.1f;
        }
    }
    private LineRenderer MainLine
    {
        get
        {
            return m_lineRenderers[0];
        }
    }
    private LineRenderer MainLine2
    {
        get
        {
            return m_lineRenderers[1];
        }
    }
    private LineRenderer DeflectLine
    {
        get
        {
            return m_lineRenderers[2];
        }
    }
    private BezierCurve BezCurve
    {
        get
        {
            if (m_bezCurve == null)
            {
                m_bezCurve = GetComponent<BezierCurve>();
            }
            return m_bezCurve;
        }
    }
    public override string SpellManaCost { get { return string.Format("{0}/s", m_manaDrainPerSecond); } }
    public override string SpellDamage { get { return string.Format("{0}/s", m_maxDmg); } }

    private Wielder m_hitWielder;
    private TrainingDummy m_hitDummy;
    private Turret m_hitTurret;
    private Vector3 m_hitNormal;
    private Vector3 m_hitPoint;
    private bool m_beamActive;
    private bool m_deflect;
    private bool m_hitShield;
    /// <summary>
    /// Damage per second on the ramp, held between m_minDmg and m_maxDmg once a step has run.
    /// </summary>
    private float m_currentDmg;
    /// <summary>
    /// Sum of damage applied to players only, not to dummies or turrets; AbortSpellCasting reports
    /// it.
    /// </summary>
    private float m_dmgDealt;
    /// <summary>
    /// Damage for one physics step; the owner computes it and other clients receive it through
    /// OnPhotonSerializeView.
    /// </summary>
    private float m_dmgActual;
    private float m_aimDistance;
    private Vector3[] m_bezPoints;
    private Ray m_receivedRay;
    private BezierCurve m_bezCurve;
    
    /// <summary>
    /// Both sides skip the stream while the beam is off, so m_dmgActual is written by the owner and
    /// read by remote copies only during a cast.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!m_beamActive)
        {
            return;
        }

        if (stream.isWriting)
        {
            stream.SendNext(m_dmgActual);
        }
        else
        {
            m_dmgActual = (float)stream.ReceiveNext();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
    }

    public override void OnSpellSelect()
    {
        base.OnSpellSelect();

        // The aim probe radius matches half the beam width, 0.25 with the default width.
        m_player.Aim.SetAimRadius(m_beamWidth / 2);
        // The Shield bit is added arithmetically and OnSpellChange subtracts it, so each selection
        // must be paired with exactly one change or the mask ends up with other bits.
        m_player.Aim.m_aimHitMask += 1 << LayerMask.NameToLayer("Shield");
    }

    public override void OnSpellChange()
    {
        base.OnSpellChange();

        m_player.Aim.m_aimHitMask -= 1 << LayerMask.NameToLayer("Shield");
    }

    protected override void Start()
    {
        base.Start();
        
        MainLine.SetWidth(m_beamWidth, m_beamWidth);
        MainLine2.SetWidth(m_beamWidth, m_beamWidth);
        DeflectLine.SetWidth(m_beamWidth, m_beamWidth);

        // Buffer for the curve's three control points, reused; PunSetBezierPoints overwrites all
        // three on each update.
        m_bezPoints = new Vector3[]
        {
            BeamRay.origin, //start
            Vector3.zero,   //middle
            Vector3.zero    //end
        };

        if (m_hitEffect != null)
        {
            m_hitEffect.SetActive(false);
        }
    }
    private void FixedUpdate()
    {
        if (m_beamActive)
        {
            // Runs on every client where the beam is on, because PunSetBeamActive reaches all of
            // them.
            BeamHoldEffect();
        }
    }

    protected override void OnPress()
    {
        m_currentDmg = 0;
        m_dmgDealt = 0;
    }
    protected override void OnHold()
    {
        // The first hold frame only turns the beam on; mana drain and curve updates start on the
        // next frame.
        if (!m_beamActive)
        {
            if (NetworkUtils.ConnectedToGame)
            {
                // Buffered, so clients that join during a cast also see the beam on.
                photonView.RPC("PunSetBeamActive", PhotonTargets.AllBuffered, true);
            }
            else
            {
                PunSetBeamActive(true);
            }
        }
        else
        {
            // The per-frame cost is the rate times the frame time, e.g. 20 per second at 0.016 s
            // costs 0.32.
            if (Wand.OutOfMana(m_manaDrainPerSecond * Time.deltaTime))
            {
                AbortSpellCasting();
                return;
            }
            Wielder.ChangeMana(-m_manaDrainPerSecond * Time.deltaTime, true);

            UpdateBezierCurve();
            UpdateMainLine();
        }
    }
    protected override void OnRelease()
    {
        AbortSpellCasting();            
    }

    public override void AbortSpellCasting(bool discret = false)
    {
        if (m_beamActive)
        {
            // The end sound plays only if a beam was actually running.
            SoundManager.Instance.PlaySoundAtPoint("beam_end", BeamRay.origin);
        }
        if (NetworkUtils.ConnectedToGame)
        {
            photonView.RPC("PunSetBeamActive", PhotonTargets.AllBuffered, false);
        }
        else
        {
            PunSetBeamActive(false);
        }

        if (m_dmgDealt > 0)
        {
            // Truncated to int, so 5.9 accumulated damage is reported as 5.
            AddTotalDamage((int)m_dmgDealt);
        }

        m_casting = false;
        m_currentDmg = 0;
        m_dmgDealt = 0;
        m_dmgActual = 0;

        DeflectLine.gameObject.SetActive(false);
        Wielder.ChangeMana(0);

        if (m_hitEffect != null && m_hitEffect.activeSelf)
        {
            m_hitEffect.SetActive(false);
        }
    }
    public override bool CanCast()
    {
        return !m_casting;
    }

    protected virtual void BeamHoldEffect()
    {
        if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
        {
            // With the defaults the ramp rises (12 - 6) / 5 = 1.2 per second; from 0 the first
            // step clamps up to 6, so damage starts at the minimum and reaches 12 after about five
            // seconds.
            m_currentDmg += Time.deltaTime * (m_maxDmg - m_minDmg) / ChargeValue;
            m_currentDmg = Mathf.Clamp(m_currentDmg, m_minDmg, m_maxDmg);
            // Inside FixedUpdate, Time.deltaTime is the fixed timestep, so at 0.02 s and 6 per
            // second this step deals 0.12.
            m_dmgActual = m_currentDmg * Time.deltaTime;
        }

        if (m_beamSfxs != null && m_beamSfxs.Length > 1)
        {
            // Pitch goes from 1.5 at 6 damage to 2 at 12 with the defaults.
            m_beamSfxs[1].pitch = Mathf.Lerp(1f, 2f, m_currentDmg / m_maxDmg);
        }
        
        if (m_hitWielder != null)
        {
            // An armored player takes no damage and adds nothing to m_dmgDealt; only their wand is
            // told of the armor hit.
            if (m_hitWielder.IsArmorActive)
            {
                if (m_hitWielder.Player != null)
                {
                    m_hitWielder.Player.Wand.OnArmorHit();
                }
            }
            else
            {
                m_hitWielder.TakeDamage(DamageTypes.Continuous, m_dmgActual, m_hitNormal);
                m_dmgDealt += m_dmgActual;
            }
        }
        else if (m_hitDummy != null)
        {
            m_hitDummy.TakeDamage(m_dmgActual);
        }
        else if (m_hitTurret != null)
        {
            m_hitTurret.OnHit(m_dmgActual);
        }
    }
    [PunRPC]
    protected virtual void PunSetBeamActive(bool enable)
    {
        // Runs on every client: enabling gives the lines m_numberOfPoints vertices, disabling
        // drops them to zero and hides the deflect line and hit effect.
        m_beamActive = enable;

        MainLine.SetVertexCount(enable ? m_numberOfPoints : 0);
        MainLine2.SetVertexCount(enable ? m_numberOfPoints : 0);

        if (enable)
        {
            // Snaps to the wielder's head rotation here; PunSetBezierPoints then eases toward it
            // on each update.
            transform.rotation = Wielder.m_dummyHeadRot;
        }
        else
        {
            DeflectLine.gameObject.SetActive(false);
            
            if (m_hitEffect != null)
            {
                m_hitEffect.SetActive(false);
            }
            m_hitWielder = null;
            m_hitDummy = null;
        }

        foreach (AudioSource aSource in m_beamSfxs)
        {
            if (enable)
            {
                aSource.Play();
            }
            else
            {
                aSource.Stop();
                // Pitch is reset so the next cast starts at normal pitch.
                aSource.pitch = 1f;
            }
        }
    }

    private void UpdateMainLine()
    {
        if (NetworkUtils.ConnectedToGame)
        {
            // Sent unbuffered to all clients on every hold frame, so each client runs its own hit
            // test against its copy of the curve.
            photonView.RPC("PunUpdateMainLine", PhotonTargets.All);
        }
        else
        {
            PunUpdateMainLine();
        }
    }
    [PunRPC]
    private void PunUpdateMainLine()
    {
        RaycastHit hit;
        if (HitSomething(out hit))
        {
            // Deflection means a shield was struck: the hit effect moves to the hit point and the
            // deflect line is shown.
            if (m_deflect)
            {
                if (m_hitEffect != null)
                {
                    m_hitEffect.transform.position = m_hitPoint;
                    if (!m_hitEffect.activeSelf)
                    {
                        m_hitEffect.SetActive(true);
                    }
                }

                if (!DeflectLine.gameObject.activeSelf)
                {
                    DeflectLine.gameObject.SetActive(true);
                }
            }
            else if (DeflectLine.gameObject.activeSelf)
            {
                DeflectLine.gameObject.SetActive(false);

                if (m_hitEffect != null && m_hitEffect.activeSelf)
                {
                    m_hitEffect.SetActive(false);
                }
            }

            PunDrawMainLine(m_deflect, hit.point);
        }
        else
        {
            // With no hit, Vector3.zero is passed, so the vertex count follows the distance from
            // the beam origin to the world origin, and the last vertex comes from the curve.
            PunDrawMainLine(m_deflect, Vector3.zero);
        }
    }
    [PunRPC]
    private void PunDrawMainLine(bool deflect, Vector3 lastPoint)
    {
        float distance = (lastPoint - BeamRay.origin).magnitude;

        // About three vertices per unit, kept between 5 and 30: 4.7 units truncates to 4 and gives
        // 12; 11 units would give 33 and is capped at 30.
        m_numberOfPoints = Mathf.Clamp((int)distance * 3, 5, 30);
        Vector3[] points = new Vector3[m_numberOfPoints];

        MainLine.SetVertexCount(m_numberOfPoints);

        Noise = 0.05f;

        for (int i = 0; i < m_numberOfPoints; i++)
        {
            if (i == 0)
            {
                points[i] = BeamRay.origin;
            }
            else if (m_deflect && i == m_numberOfPoints - 1)
            {
                // Uses the m_deflect field set by the last hit test, so the final vertex lands on
                // the shield hit point.
                points[i] = lastPoint;
            }
            else
            {
                // Random.Range with int arguments excludes the maximum, so each factor is -1 or 0;
                // each axis moves by nothing or by minus Noise times that component of up, and of
                // right on the next line.
                Vector3 noiseVector = new Vector3(Random.Range(-1, 1) * Noise * transform.up.x, Random.Range(-1, 1) * Noise * transform.up.y, Random.Range(-1, 1) * Noise * transform.up.z);
                Vector3 noiseVector2 = new Vector3(Random.Range(-1, 1) * Noise * transform.right.x, Random.Range(-1, 1) * Noise * transform.right.y, Random.Range(-1, 1) * Noise * transform.right.z);
                // Samples the curve at t = i / n, so the last sample is at (n - 1) / n and short
                // of the end; with 12 vertices it is at about 0.917.
                points[i] = BezCurve.GetCleanPoint(1f / m_numberOfPoints * i) + noiseVector + noiseVector2;
            }
        }

        MainLine.SetPositions(points);
    }
    [PunRPC]
    private void PunDrawDeflectLine(Vector3 hitPoint, Vector3 forward, float length)
    {
        DrawDeflectLine(hitPoint, forward, length);
    }
    private void DrawDeflectLine(Vector3 hitPoint, Vector3 forward, float length)
    {
        // A negative length leaves the deflect line's previous positions in place.
        if (length < 0)
        {
            return;
        }

        RaycastHit _hit;
        Ray _ray = new Ray(hitPoint, forward);
        DeflectLine.SetPosition(0, hitPoint);

        // This overload resets m_deflect and the stored targets, so the deflect ray's result
        // replaces the main beam's hit state.
        if (HitSomething(out _hit, _ray, length))
        {
            DeflectLine.SetPosition(1, (_hit.point - hitPoint).magnitude < length ? _hit.point : _ray.GetPoint(length));
        }
        else
        {
            DeflectLine.SetPosition(1, _ray.origin + _ray.direction * length);
        }
    }
    
    private void UpdateBezierCurve()
    {
        // The middle control point lies halfway to the aim distance along BeamRay, kept between
        // 0.05 and half the range. An aim distance of 8.1 gives AimDistance 8 and a middle 4 units
        // out; beyond 12 it stays at 6.
        Vector3 middlePoint = BeamRay.GetPoint(Mathf.Clamp(AimDistance / 2, 0.05f, m_effectiveRange / 2));
        // Using the value itself as the upper bound means this clamp only raises y, to at least
        // half a unit above the player's position.
        middlePoint.y = Mathf.Clamp(middlePoint.y, m_player.transform.position.y + 0.5f, middlePoint.y);

        // The end follows the aim ray up to the effective range: 8 units in the example above, 12
        // at most.
        Vector3 endPoint = m_player.Aim.AimRay.GetPoint(Mathf.Clamp(AimDistance, 0.1f, m_effectiveRange));

        if (NetworkUtils.ConnectedToGame)
        {
            // Computed only on the caster and broadcast, so every client builds its curve from the
            // caster's aim.
            photonView.RPC("PunSetBezierPoints", PhotonTargets.All, middlePoint, endPoint);
        }
        else
        {
            PunSetBezierPoints(middlePoint, endPoint);
        }
    }
    [PunRPC]
    private void PunSetBezierPoints(Vector3 middlePoint, Vector3 endPoint)
    {
        // Each call moves the rotation 5 × deltaTime of the way toward the head rotation; BeamRay
        // depends on this rotation, so the start point below uses the updated value.
        transform.rotation = Quaternion.Lerp(transform.rotation, Wielder.m_dummyHeadRot, Time.deltaTime * 5f);

        m_bezPoints[0] = BeamRay.origin;
        m_bezPoints[1] = middlePoint;
        m_bezPoints[2] = endPoint;

        BezCurve.SetPoints(m_bezPoints);
    }

    public bool HitSomething(out RaycastHit hit)
    {
        // Casts from the curve's t = 0.5 point toward its t = 1 point, straight and up to
        // m_effectiveRange, so only the second half of the beam and what lies past it can be hit.
        Vector3 midPoint = BezCurve.GetCleanPoint(0.5f);
        return HitSomething(out hit, new Ray(midPoint, (BezCurve.GetCleanPoint(1f) - midPoint).normalized), m_effectiveRange);
    }
    public bool HitSomething(out RaycastHit hit, Ray ray, float range)
    {
        // Reset on every call, so these flags describe only the latest ray.
        m_deflect = false;
        m_hitShield = false;

        if (Physics.Raycast(ray, out hit, range, Wand.m_hitMask))
        {
            switch (hit.collider.tag)
            {
                case "Player":
                    if (m_hitDummy != null)
                    {
                        m_hitDummy = null;
                    }

                    // Looks for the controller on a parent; if none is found, the previously
                    // stored player is kept.
                    PlayerControl pControl = hit.collider.GetComponentInParent<PlayerControl>();

                    if (pControl != null)
                    {
                        m_hitWielder = pControl.Wielder;
                    }
                    break;
                case "Dummy":
                    if (m_hitWielder != null)
                    {
                        m_hitWielder = null;
                    }
                    // Null when the collider itself carries no TrainingDummy.
                    m_hitDummy = hit.collider.GetComponent<TrainingDummy>();
                    break;
                case "Shield":
                    if (m_hitWielder != null || m_hitDummy != null || m_hitTurret != null)
                    {
                        m_hitWielder = null;
                        m_hitDummy = null;
                        m_hitTurret = null;
                    }

                    // A shield clears every target, so nothing behind it is damaged, and turns
                    // deflection on.
                    m_deflect = true;

                    // m_hitShield was cleared at the top of this call, so the shield is notified
                    // on every hit test that strikes it, with the per-second m_currentDmg rather
                    // than the per-step amount.
                    if (!m_hitShield)
                    {
                        SpellBase_Defense shield = hit.collider.GetComponentInParent<SpellBase_Defense>();
                        if (shield != null)
                        {
                            m_hitShield = true;
                            shield.OnSpellHit(m_currentDmg, hit.point);
                        }
                    }
                    break;
                case "Destructable":
                    if (m_hitWielder != null || m_hitDummy != null)
                    {
                        m_hitWielder = null;
                        m_hitDummy = null;
                    }

                    // Null if the destructable object has no Turret on the collider.
                    m_hitTurret = hit.collider.GetComponent<Turret>();
                    break;
                default:
                    // Any other tag blocks the beam and drops every target.
                    if (m_hitWielder != null || m_hitDummy != null || m_hitTurret != null)
                    {
                        m_hitWielder = null;
                        m_hitDummy = null;
                        m_hitTurret = null;
                    }
                    break;
            }

            m_hitNormal = hit.normal;
            m_hitPoint = hit.point;
            return true;
        }

        // A miss clears every target, so damage stops as soon as the ray leaves its target.
        m_hitWielder = null;
        m_hitDummy = null;
        m_hitTurret = null;
        return false;
    }
}
