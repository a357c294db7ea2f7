/*
 * Drives a continuous, mana-draining beam spell. On the first hold tick, OnHold switches the beam
 * on through PunSetBeamActive. On later ticks it drains mana, rebuilds a three-point Bezier curve
 * from the caster toward the aim point, and redraws the jittered line along it. FixedUpdate
 * applies damage each physics step while the beam is active, ramping the per-second damage from
 * m_minDmg toward m_maxDmg. HitSomething raycasts along the curve's second half and caches the
 * struck target that BeamHoldEffect damages. Each visual step goes out as a Photon RPC when
 * connected, or is called directly offline.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Wand;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Scripts.Spells
{
	/// <summary>
	/// BezierCurve supplies the beam's path for both drawing and hit tests. m_lineRenderers must
	/// hold at least three entries, read by MainLine, MainLine2 and DeflectLine.
	/// </summary>
	[RequireComponent(typeof (LineRenderer), typeof (BezierCurve))]
	public class SpellBase_Beam : SpellBase
	{
	  #region Inspector Fields
	  [Header("Beam")]
	  public float m_manaDrainPerSecond = 20f;
	  public GameObject m_hitEffect;
	  public float m_maxDmg = 12f;
	  public float m_minDmg = 6f;
	  public float m_effectiveRange = 12f;
	  /// <summary>
	  /// Point count used when the beam is switched on. PunDrawMainLine overwrites it on every
	  /// redraw with a length-based count between 5 and 30.
	  /// </summary>
	  public int m_numberOfPoints = 100;
	  public float m_beamWidth = 0.5f;
	  /// <summary>
	  /// Jitter amplitude for the intermediate line points. PunDrawMainLine sets it to 0.05 before
	  /// every draw, so the inspector value does not carry through once drawing starts.
	  /// </summary>
	  public float Noise = 0.25f;
	  public LineRenderer[] m_lineRenderers;
	  public AudioSource[] m_beamSfxs;
	  #endregion

	  #region PUN Stuffs
	  private Wielder m_hitWielder;
	  private TrainingDummy m_hitDummy;
	  private TurretDemon m_hitTurret;
	  private Vector3 m_hitNormal;
	  private Vector3 m_hitPoint;
	  private bool m_beamActive;
	  private bool m_deflect;
	  private bool m_hitShield;
	  /// <summary>
	  /// Ramped damage per second, held within m_minDmg to m_maxDmg by BeamHoldEffect on the owning
	  /// client.
	  /// </summary>
	  private float m_currentDmg;
	  /// <summary>
	  /// Damage applied to players during this cast. It is reported through AddTotalDamage when
	  /// casting ends.
	  /// </summary>
	  private float m_dmgDealt;
	  /// <summary>
	  /// Damage for one physics step. OnPhotonSerializeView syncs it from the owner to the other
	  /// clients.
	  /// </summary>
	  private float m_dmgActual;
	  private float m_aimDistance;
	  private Vector3[] m_bezPoints;
	  private Ray m_receivedRay;
	  private BezierCurve m_bezCurve;
	  /// <summary>
	  /// The origin sits half a unit ahead of and one unit above the transform. The direction adds
	  /// Vector3.up to forward scaled by the effective range, so with range 12 the beam tilts only
	  /// slightly upward; Ray normalizes it.
	  /// </summary>
	  private Ray BeamRay
	  {
		get { return new Ray(transform.position + transform.forward * 0.5f + Vector3.up, Vector3.up + transform.forward * m_effectiveRange); }
	  }

	  /// <summary>
	  /// Seconds the damage ramp takes, floored: 100 / 20 = 5 with the defaults.
	  /// </summary>
	  private float ChargeValue
	  {
		get { return Mathf.Floor(100f / m_manaDrainPerSecond); }
	  }

	  /// <summary>
	  /// Stops 0.1 short of the aim hit distance, so the curve's end point lands just in front of
	  /// the surface.
	  /// </summary>
	  private float AimDistance
	  {
		get { return m_player.Aim.AimDistance - 0.1f; }
	  }

	  private LineRenderer MainLine
	  {
		get { return m_lineRenderers[0]; }
	  }

	  private LineRenderer MainLine2
	  {
		get { return m_lineRenderers[1]; }
	  }

	  private LineRenderer DeflectLine
	  {
		get { return m_lineRenderers[2]; }
	  }

	  private BezierCurve BezCurve
	  {
		get
		{
		  if (!m_bezCurve)
			m_bezCurve = GetComponent<BezierCurve>();
		  return m_bezCurve;
		}
	  }

	  public override string CastCost
	  {
		get { return string.Format("{0}/s", m_manaDrainPerSecond); }
	  }

	  public override string SpellDamage
	  {
		get { return string.Format("{0}/s", m_maxDmg); }
	  }

	  #endregion
	  
	  
	  /// <summary>
	  /// Runs only while the beam is active. The owner writes the per-step damage and other clients
	  /// read it, so their BeamHoldEffect applies the owner's value rather than a ramp of their
	  /// own.
	  /// </summary>
	  public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	  {
		if (!m_beamActive)
		  return;
		if (stream.isWriting)
		  stream.SendNext(m_dmgActual);
		else
		  m_dmgActual = (float) stream.ReceiveNext();
	  }

	  protected override void OnDisable()
	  {
		base.OnDisable();
		CancelInvoke();
	  }

	  public override void OnSpellSelect()
	  {
		base.OnSpellSelect();
		var aim = m_player.Aim;
		// Adds the Shield layer bit so aiming stops on shields while this spell is selected.
		// OnSpellChange subtracts the same bit, so the two calls must alternate for the mask to
		// stay correct.
		aim.m_aimHitMask = aim.m_aimHitMask + (1 << LayerMask.NameToLayer("Shield"));
	  }

	  public override void OnSpellChange()
	  {
		base.OnSpellChange();
		var aim = m_player.Aim;
		aim.m_aimHitMask = aim.m_aimHitMask - (1 << LayerMask.NameToLayer("Shield"));
	  }

	  protected override void Start()
	  {
		base.Start();
		MainLine.startWidth = m_beamWidth;
		MainLine.endWidth = m_beamWidth;
		MainLine2.startWidth = m_beamWidth;
		MainLine2.endWidth = m_beamWidth;
		DeflectLine.startWidth = m_beamWidth;
		DeflectLine.endWidth = m_beamWidth;
		// The three control points are start, middle and end. PunSetBezierPoints fills the last
		// two during the hold.
		m_bezPoints = new[]
		{
		  BeamRay.origin,
		  Vector3.zero,
		  Vector3.zero
		};
		if (m_hitEffect != null)
		  m_hitEffect.SetActive(false);
	  }

	  private void FixedUpdate()
	  {
		if (!m_beamActive)
		  return;
		BeamHoldEffect();
	  }

	  
	  protected override void OnPress()
	  {
		// Resets the damage ramp and the dealt total at the start of each press.
		m_currentDmg = 0.0f;
		m_dmgDealt = 0.0f;
	  }

	  protected override void OnHold()
	  {
		// The first hold tick only switches the beam on, buffered so that players joining later
		// also see it. Draining and drawing start on the next tick.
		if (!m_beamActive)
		{
		  if (NetworkUtils.ConnectedToGame)
			photonView.RPC("PunSetBeamActive", PhotonTargets.AllBuffered, true);
		  else
			PunSetBeamActive(true);
		}
		else
		{
		  // Drain is scaled per frame, e.g. 20 × 0.016 s = 0.32 mana at 60 fps. Casting aborts as
		  // soon as the wand reports it is out of energy for one frame's cost.
		  if (Wand.OutOfEnergy(m_manaDrainPerSecond * Time.deltaTime, m_costType))
		  {
			AbortSpellCasting();
		  }
		  else
		  {
			Wielder.ChangeMana(-m_manaDrainPerSecond * Time.deltaTime, true);
			// The curve is updated before the line, so drawing and hit tests use this frame's
			// control points.
			UpdateBezierCurve();
			UpdateMainLine();
		  }
		}
	  }

	  protected override void OnRelease(bool forceRelease = false)
	  {
		AbortSpellCasting();
	  }

	  public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
	  {
		// The end sound plays only if the beam was actually on. The disable call is buffered after
		// the earlier enable, so late joiners end up with the beam off.
		if (m_beamActive)
		  PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("beam_end", BeamRay.origin);
		if (NetworkUtils.ConnectedToGame)
		  photonView.RPC("PunSetBeamActive", PhotonTargets.AllBuffered, false);
		else
		  PunSetBeamActive(false);
		// Only damage dealt to players is reported, truncated to an integer, e.g. 37.8 becomes 37.
		// All damage state is then reset for the next press.
		if (m_dmgDealt > 0)
		  AddTotalDamage((int)m_dmgDealt);
		m_casting = false;
		m_currentDmg = 0.0f;
		m_dmgDealt = 0.0f;
		m_dmgActual = 0.0f;
		DeflectLine.gameObject.SetActive(false);
		DrainEnergy(0);
		if (m_hitEffect != null && m_hitEffect.activeSelf)
		  m_hitEffect.SetActive(false);
	  }

	  public override bool CanCast()
	  {
		return !m_casting;
	  }

	  protected virtual void BeamHoldEffect()
	  {
		if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
		{
		  // The ramp raises per-second damage by (max - min) / ChargeValue each second, 6 / 5 =
		  // 1.2 with the defaults. The clamp lifts the initial 0 straight to m_minDmg, so the
		  // maximum is reached after about five seconds. Only the owner, or an offline game,
		  // computes this; other clients use the synced m_dmgActual.
		  m_currentDmg += Time.deltaTime*(m_maxDmg - m_minDmg)/ChargeValue;
		  m_currentDmg = Mathf.Clamp(m_currentDmg, m_minDmg, m_maxDmg);
		  // Converts to a per-step amount. Inside FixedUpdate, Time.deltaTime is the fixed step,
		  // e.g. 6 × 0.02 = 0.12.
		  m_dmgActual = m_currentDmg*Time.deltaTime;
		}
		if (m_beamSfxs != null && m_beamSfxs.Length > 1)
		  m_beamSfxs[1].pitch = Mathf.Lerp(1f, 2f, m_currentDmg/m_maxDmg);
		// At most one cached target is hit per step, checked in the order wielder, dummy, turret.
		// Active armor absorbs the hit and only signals the struck player's wand. Only damage to
		// wielders counts toward m_dmgDealt.
		if (m_hitWielder != null)
		{
		  if (m_hitWielder.IsArmorActive)
		  {
			if (m_hitWielder.Player != null)
			  m_hitWielder.Player.Wand.OnArmorHit();
		  }
		  else
		  {
			m_hitWielder.TakeDamage(DamageType.Continuous, m_dmgActual, m_hitNormal);
			m_dmgDealt += m_dmgActual;
		  }
		}
		else if (m_hitDummy != null)
		{
		  m_hitDummy.TakeDamage(m_dmgActual);
		}
		else
		{
		  if (!(m_hitTurret != null))
			return;
		  m_hitTurret.OnHit(m_dmgActual);
		}
	  }

	  #region PUN
	  
	  [PunRPC]
	  protected virtual void PunSetBeamActive(bool enable)
	  {
		m_beamActive = enable;
		MainLine.positionCount = enable ? m_numberOfPoints : 0;
		MainLine2.positionCount = enable ? m_numberOfPoints : 0;
		if (!enable)
		{
		  DeflectLine.gameObject.SetActive(false);
		  if (m_hitEffect != null)
			m_hitEffect.SetActive(false);
		  m_hitWielder = null;
		  m_hitDummy = null;
		}
		foreach (var t in m_beamSfxs)
		{
		  if (enable)
		  {
			t.Play();
		  }
		  else
		  {
			t.Stop();
			t.pitch = 1f;
		  }
		}
	  }

	  private void UpdateMainLine()
	  {
		// The redraw goes to every client unbuffered, since each frame replaces the last.
		if (NetworkUtils.ConnectedToGame)
		{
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
		RaycastHit raycastHit;
		if (HitSomething(out raycastHit))
		{
		  if (m_deflect)
		  {
			if (m_hitEffect != null)
			{
			  m_hitEffect.transform.position = m_hitPoint;
			  if (!m_hitEffect.activeSelf)
				m_hitEffect.SetActive(true);
			}
			if (!DeflectLine.gameObject.activeSelf)
			  DeflectLine.gameObject.SetActive(true);
		  }
		  else if (DeflectLine.gameObject.activeSelf)
		  {
			DeflectLine.gameObject.SetActive(false);
			if (m_hitEffect != null && m_hitEffect.activeSelf)
			  m_hitEffect.SetActive(false);
		  }
		  PunDrawMainLine(m_deflect, raycastHit.point);
		}
		else
		{
		  PunDrawMainLine(m_deflect, Vector3.zero);
		}
	  }

	  [PunRPC]
	  private void PunDrawMainLine(bool deflect, Vector3 lastPoint)
	  {
		// The point count follows the line length. The cast truncates the length before
		// multiplying, so 4.7 units gives 4 × 3 = 12 points, kept within 5 to 30.
		float lineLength = (lastPoint - BeamRay.origin).magnitude;
		m_numberOfPoints = Mathf.Clamp((int) lineLength * 3, 5, 30);
		var positions = new Vector3[m_numberOfPoints];
		MainLine.positionCount = m_numberOfPoints;
		Noise = 0.05f;
		// The first point is pinned to the beam origin and, when deflecting, the last to the
		// shield hit. The rest sample the Bezier curve evenly at t = i / count and are offset
		// along the transform's up and right axes.
		for (var i = 0; i < m_numberOfPoints; ++i)
		{
		  if (i == 0)
		  {
			positions[i] = BeamRay.origin;
		  }
		  else if (m_deflect && i == m_numberOfPoints - 1)
		  {
			positions[i] = lastPoint;
		  }
		  else
		  {
			var vector3_1 = new Vector3(Random.Range(-1, 1) * Noise * transform.up.x, Random.Range(-1, 1) * Noise * transform.up.y, Random.Range(-1, 1) * Noise * transform.up.z);
			var vector3_2 = new Vector3(Random.Range(-1, 1) * Noise * transform.right.x, Random.Range(-1, 1) * Noise * transform.right.y, Random.Range(-1, 1) * Noise * transform.right.z);
			positions[i] = BezCurve.GetCleanPoint(1f/m_numberOfPoints*i) + vector3_1 + vector3_2;
		  }
		}
		MainLine.SetPositions(positions);
	  }

	  [PunRPC]
	  private void PunDrawDeflectLine(Vector3 hitPoint, Vector3 forward, float length)
	  {
		DrawDeflectLine(hitPoint, forward, length);
	  }
	  
	  /// <summary>
	  /// Draws a two-point segment from the hit point along forward. It ends at the first obstacle
	  /// if that is closer than length, otherwise at the full length; a negative length draws
	  /// nothing.
	  /// </summary>
	  private void DrawDeflectLine (Vector3 hitPoint, Vector3 forward, float length)
	  {
		if (length < 0)
		  return;
		RaycastHit hit;
		var ray = new Ray(hitPoint, forward);
		DeflectLine.SetPosition(0, hitPoint);
		// This HitSomething call also resets m_deflect and the target caches from the deflected
		// ray's result.
		if (HitSomething(out hit, ray, length))
		{
		  DeflectLine.SetPosition(1, (hit.point - hitPoint).magnitude < length ? hit.point : ray.GetPoint(length));
		}
		else
		{
		  DeflectLine.SetPosition(1, ray.origin + ray.direction * length);
		}
	  }

	  private void UpdateBezierCurve()
	  {
		// The middle point lies on BeamRay at half the aim distance, clamped from 0.05 to half the
		// range, and never lower than half a unit above the player. The end point lies on the aim
		// ray at the aim distance, clamped from 0.1 to the range. With an aim hit at 8.1,
		// AimDistance is 8, giving the middle at 4 and the end at 8.
		var beamRay = BeamRay;
		var point1 = beamRay.GetPoint(Mathf.Clamp(AimDistance/2f, 0.05f, m_effectiveRange/2f));
		point1.y = Mathf.Clamp(point1.y, m_player.transform.position.y + 0.5f, point1.y);
		var point2 = m_player.Aim.AimRay.GetPoint(Mathf.Clamp(AimDistance, 0.1f, m_effectiveRange));
		if (NetworkUtils.ConnectedToGame)
		{
		  photonView.RPC("PunSetBezierPoints", PhotonTargets.All, point1, point2);
		}
		else
		{
		  PunSetBezierPoints(point1, point2);
		}
	  }

	  [PunRPC]
	  private void PunSetBezierPoints(Vector3 middlePoint, Vector3 endPoint)
	  {
		// Each client recomputes the start from its own transform, so only the middle and end
		// points travel in the RPC.
		m_bezPoints[0] = BeamRay.origin;
		m_bezPoints[1] = middlePoint;
		m_bezPoints[2] = endPoint;
		BezCurve.SetPoints(m_bezPoints);
	  }
	  #endregion

	  #region Utility

	  /// <summary>
	  /// Casts from the curve's midpoint toward its end over the full effective range, so the first
	  /// half of the curve is not tested.
	  /// </summary>
	  public bool HitSomething(out RaycastHit hit)
	  {
		var cleanPoint1 = BezCurve.GetCleanPoint(0.5f);
		var direction = (BezCurve.GetCleanPoint(1f) - cleanPoint1).normalized;
		return HitSomething(out hit, new Ray(cleanPoint1, direction), m_effectiveRange);
	  }

	  /// <summary>
	  /// The flags are reset on each call, so every call that strikes a shield notifies it again.
	  /// Player and Dummy hits clear each other's cache, Shield and other tags clear all three, and
	  /// Destructable clears the wielder and dummy. A miss clears all three caches.
	  /// </summary>
	  public bool HitSomething(out RaycastHit hit, Ray ray, float range)
	  {
		m_deflect = false;
		m_hitShield = false;
		if (Physics.Raycast(ray, out hit, range, Wand.m_hitMask))
		{
		  switch (hit.collider.tag)
		  {
			case "Player":
			  if (m_hitDummy != null)
				m_hitDummy = null;
			  var playerControl = hit.collider.GetComponentInParent<PlayerControl>();
			  if (playerControl != null)
				m_hitWielder = playerControl.Wielder;
			  break;
			case "Dummy":
			  if (m_hitWielder != null)
				m_hitWielder = null;
			  m_hitDummy = hit.collider.GetComponent<TrainingDummy>();
			  break;
			case "Shield":
			  if (m_hitWielder != null || m_hitDummy != null || m_hitTurret != null)
			  {
				m_hitWielder = null;
				m_hitDummy = null;
				m_hitTurret = null;
			  }
			  m_deflect = true;
			  if (!m_hitShield)
			  {
				var shield = hit.collider.GetComponentInParent<SpellBase_Defense>();
				if(shield != null)
				{
				  m_hitShield = true;
				  // The shield receives the current per-second damage, not the per-step amount.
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
			  m_hitTurret = hit.collider.GetComponent<TurretDemon>();
			  break;
			default:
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
		m_hitWielder = null;
		m_hitDummy = null;
		m_hitTurret = null;
		return false;
	  }

	  #endregion
	}
}
