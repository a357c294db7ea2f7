/*
 * A networked homing fireball that first flies a Bezier arc, then steers toward a target while its
 * damage and core size ramp up. OnPhotonInstantiate unpacks the spawn data into the base
 * Initialize, Start sets the starting damage, and each frame Move either advances along the arc
 * while m_boost is set or hands over to FollowTarget. When FollowTarget finds the target close
 * ahead, FlamingAttack lays a new arc straight to it and switches boost back on. The owner writes
 * m_syncPosition and m_syncRotation, OnPhotonSerializeView exchanges them, and other clients
 * interpolate toward them.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using Assets.Scripts.Tiles;
using Assets.Plugins;
using Assets.Scripts.Projection;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Spells
{
    public class FlamingPhoenix : ProjectileMover
    {
        public GameObject m_disintegrateEffect;
        public AudioSource m_boostAudioSource, m_growAudioSource;

        [Header("Phoenix")]
        public float m_boostMovementSpeed = 0.5f;

        private Transform m_core;
        /// <summary>
        /// m_tempDmg holds fractional damage while it grows, because m_spellDmg is an int and would
        /// lose increments smaller than one.
        /// </summary>
        private float m_currentTime, m_tempDmg, m_maxDmg, m_maxVolume = 0.6f;
        private Vector3 m_startSize, m_maxSize, m_syncPosition;
        private Quaternion m_syncRotation;
        /// <summary>
        /// m_boost starts true, so a new phoenix always flies its initial arc before it begins
        /// homing.
        /// </summary>
        private bool m_boostPersistant, m_boost = true;

        public int InitialRunwayLength
        {
            get;
            set;
        }

        /// <summary>
        /// Aims 1.6 units above the target's origin; with no target it falls back to the world
        /// origin.
        /// </summary>
        Vector3 TargetPosition { get { return m_targetTf != null ? m_targetTf.position + Vector3.up * 1.6f : Vector3.zero; } }

        /// <summary>
        /// Only rotation and position are sent, in that order, and the reading side must receive
        /// them in the same order.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(m_syncRotation);
                stream.SendNext(m_syncPosition);
            }
            else
            {
                m_syncRotation = (Quaternion)stream.ReceiveNext();
                m_syncPosition = (Vector3)stream.ReceiveNext();
            }
        }

        public override void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            // A copy that is not locally owned asks to move ownership to the local player's
            // wielder owner.
            if (!photonView.owner.isLocal && PlayerManager.Instance.LocalPlayer != null)
                photonView.TransferOwnership(PlayerManager.Instance.LocalPlayer.Wielder.Owner);

            object[] instantiationData = photonView.instantiationData;
            // Spawn data layout: 0 spell view ID, 1 arc points, 2 speed, 3 damage, 4 opponent ID,
            // 5 time offset, 6 runway length.
            InitialRunwayLength = (int)instantiationData[6];

            base.Initialize(
                PhotonView.Find((int)instantiationData[0]).GetComponent<SpellBase_Projectile>(),
                (Vector3[])instantiationData[1],
                (float)instantiationData[2],
                (int)instantiationData[3],
                (int)instantiationData[4],
                (float)instantiationData[5]
                );
        }

        protected override void Start()
        {
            base.Start();

            // The cast to object makes this a plain reference check rather than Unity's
            // destroyed-object check. Detaching the effect lets it outlive this object so
            // OnDestroy can still show it.
            if ((object)m_disintegrateEffect != null)
                m_disintegrateEffect.transform.SetParent(null);

            m_core = transform.RetrieveChild("Core", false, false);
            if (m_core != null)
            {
                m_startSize = m_core.localScale;
                m_maxSize = Vector3.one * 1.2f;
            }

            if (m_spell != null)
            {
                m_maxDmg = (float)m_spell.m_spellDmg;
                // Damage starts at a quarter of the spell's damage, e.g. 40 gives 10, and
                // Decelerate raises it. Without a spell both stay 0.
                m_tempDmg = m_maxDmg / 4.0f;
                m_minSplashDamage = m_tempDmg;
            }

            m_spellDmg = (int)(m_tempDmg);
            m_decreaseSpeed = true;
        }

        void OnDestroy()
        {
            ActivateDisintegrateEffect();
        }

        protected override void SetProjectileActive(int opponentID)
        {
            base.SetProjectileActive(opponentID);

            //Setting target transform for phoenix to follow
            var opponent = PhotonView.Find(opponentID);
            if (opponent != null)
            {
                m_targetTf = opponent.transform;
            }
            else
            {
                // With no opponent found, the first wielder other than the caster is used. With
                // one wielder or no spell, a temporary target is placed on start tile 1 and
                // destroyed after 1.5 lifespans.
                if (PlayerManager.Instance.WielderCount > 1 && m_spell != null)
                {
                    for (int i = 0; i < PlayerManager.Instance.WielderCount; i++)
                    {
                        var wielder = PlayerManager.Instance.AllWielders[i];
                        if (wielder != m_spell.Wielder)
                        {
                            m_targetTf = wielder.transform;
                            break;
                        }
                    }
                }
                else
                {
                    //Creating temporary target if there is no opponent to fly to
                    var tempGO = new GameObject("_TempTarget");
                    Destroy(tempGO, m_lifeSpan * 1.5f);
                    tempGO.transform.position = TileManager.Instance?.GetStartTile(1).transform.position ?? Vector3.zero;
                    m_targetTf = tempGO.transform;
                }
            }

            var glow = transform.RetrieveChild("Glow", true, false);
            if (glow != null)
            {
                var main = glow.GetComponent<ParticleSystem>().main;
                // Glow particles are sized to 4/3 of the first child's x scale.
                main.startSize = 1.3333334f * base.transform.GetChild(0).localScale.x;
                glow.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Grows damage by 5 per second, e.g. from 10 to 40 in 6 s. At 25 of 40 the ratio is 0.625,
        /// giving volume 0.1 + 0.5 × 0.625 = 0.4125. Once the maximum is reached, damage and scale
        /// snap to their limits and m_decreaseSpeed is cleared.
        /// </summary>
        protected override void Decelerate()
        {
            if (m_spellDmg < m_maxDmg)
            {
                m_tempDmg += Time.deltaTime * 5.0f;
                m_spellDmg = (int)m_tempDmg;

                float ratio = m_tempDmg / m_maxDmg;

                if (m_growAudioSource != null)
                    m_growAudioSource.volume = Mathf.Lerp(0.1f, m_maxVolume, ratio);

                if (m_core != null)
                    m_core.transform.localScale = Vector3.Lerp(m_startSize, m_maxSize, ratio);

                return;
            }

            if (m_spell != null)
                m_spellDmg = (int)m_maxDmg;

            if (m_core != null)
                m_core.transform.localScale = m_maxSize;

            m_decreaseSpeed = false;
        }

        protected override void Move()
        {
            if (m_targetTf == null || m_boost)
            {
                // Progress per frame is deltaTime / speed / (length × 0.1); length 20 at speed 0.5
                // crosses the arc in 1 s. When returning, the divisor turns negative, so time runs
                // back toward P0.
                m_bezierFollowTime += Time.deltaTime / m_boostMovementSpeed / (BezierLength * (m_returnToSender ? -0.1f : 0.1f));
                m_bezierFollowTime = Mathf.Clamp01(m_bezierFollowTime);

                transform.LookAt(transform.position + GetDirection(transform.position, m_bezierFollowTime));
                m_syncRotation = transform.rotation;

                Vector3 pos = Bezier.GetPoint(P0, P1, P2, m_bezierFollowTime);
                transform.position = pos;
                m_syncPosition = transform.position;

                // At the arc's end, collision is checked, a new curve starts along the current
                // heading and time restarts at 0. Boost ends here only if it is not persistent.
                if (Vector3.Distance(transform.position, m_returnToSender ? P0 : P2) < 0.01f)
                {
                    if (!m_boostPersistant)
                        m_boost = false;
                    m_returnToSender = false;
                    m_followPath = false;
                    DetectCollision();
                    ResetBezierCurve(transform.forward);
                    m_bezierFollowTime = 0.0f;
                    m_followPath = true;
                }
            }
            else
            {
                FollowTarget();
            }
        }

        void FlamingAttack(int length, bool persistant = false)
        {
            if (m_boost)
                return;

            // The boost sound is detached so it keeps playing for 2 s even if the phoenix is
            // destroyed.
            if (persistant)
            {
                m_boostAudioSource.transform.SetParent(null);
                m_boostAudioSource.gameObject.SetActive(true);
                Destroy(m_boostAudioSource.gameObject, 2.0f);
            }

            Vector3[] archPositions = new Vector3[3];

            archPositions[0] = transform.position;
            archPositions[2] = TargetPosition;
            // With the middle point at the midpoint, the new arc is a straight line to the target.
            archPositions[1] = MathUtils.GetMidPoint(archPositions[0], archPositions[2]);

            SetBezierPointsAndLength(archPositions);

            m_boostMovementSpeed = 0.95f;
            // Because m_boostPersistant is now set, later arc ends in Move leave m_boost on, so
            // FollowTarget is not called again.
            m_boostPersistant = true;
            m_boost = true;
        }

        public override void FollowTarget()
        {
            if (m_targetTf == null)
            {
                m_followPath = false;
                return;
            }

            if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
            {
                if ((Vector3.Distance(transform.position, TargetPosition) < 5.0f))
                {
                    // A dot product above 0.9 means the target lies within about 26 degrees of the
                    // heading.
                    if (Vector3.Dot(transform.forward, (TargetPosition - transform.position).normalized) > 0.9f)
                    {
                        FlamingAttack(10, true);
                        return;
                    }
                }

                m_syncRotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(TargetPosition - transform.position), Time.deltaTime * m_turnSpeed);
                transform.rotation = m_syncRotation;
                m_syncPosition = transform.position + transform.forward * Time.deltaTime * MoveSpeed;
                transform.position = m_syncPosition;

            }

            else
            {
                // Non-owners ease toward the last received pose at a rate of 6 per second instead
                // of simulating.
                transform.rotation = Quaternion.Lerp(transform.rotation, m_syncRotation, Time.deltaTime * 6.0f);
                transform.position = Vector3.Lerp(transform.position, m_syncPosition, Time.deltaTime * 6.0f);
            }
        }

        /// <summary>
        /// The empty override keeps the base return behaviour from running for this projectile.
        /// </summary>
        protected override void ReturnToSender()
        {
        }

        void ActivateDisintegrateEffect()
        {
            if (m_disintegrateEffect == null)
                return;

            // m_syncPosition is used because it is kept current on both the owning and remote
            // clients.
            m_disintegrateEffect.transform.position = m_syncPosition;
            m_disintegrateEffect.SetActive(true);
            Destroy(m_disintegrateEffect, 3.0f);
        }

        protected override IEnumerator DestroyAfterTime(float waitTime, bool explode)
        {
            var wait = new WaitForSeconds(waitTime);
            yield return wait;

            // A networked owner destroys through the network; any other copy is only destroyed
            // locally.
            if (NetworkUtils.ConnectedToGame && photonView.owner != null && photonView.owner.isLocal)
                NetworkUtils.DestroyObject(photonView);

            else
                Destroy(gameObject);
        }
    }
}
