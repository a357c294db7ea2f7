/*
 * Drives a continuous flame spell that runs while the cast button is held and drains mana every
 * hold frame. OnPress places the endpoint tracer, OnHold turns the flame on and then drains mana,
 * and OnRelease or running out of energy ends it through AbortSpellCasting. Each FixedUpdate moves
 * the tracer to the aim hit point, and DrawFlame aims the flame effect at it, which also sets the
 * length used to scale damage. On/off state travels by buffered RPC. Damage and the flame pose are
 * streamed in OnPhotonSerializeView so remote copies can ease toward them.
 */
using UnityEngine;
using Assets.Scripts.Enums;
using Assets.Scripts.Spells.Utils;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Spells
{
    /// <summary>
    /// Fire type spell
    /// </summary>
    public class SpellBase_Cone : SpellBase
    {
        #region Inspector Assigned
        [SerializeField]
        private float m_manaDrainPerSecond = 5f;
        [SerializeField]
        private float m_fireLengthMax = 15f;
        [SerializeField]
        private float m_dmgMin = 25f;
        [SerializeField]
        private float m_dmgMax = 40f;
        [SerializeField]
        private float m_tracerSpeed = 7.5f;
        [SerializeField]
        private float m_collisionRadius = 0.025f;
        [SerializeField]
        private float m_rayCollisionRadius = 0.2f;
        [Header("General")]
        [SerializeField]
        private AudioSource m_flameEffect;
        [SerializeField]
        [Range(0f, 1f)]
        protected float m_wandOriginOffset;

        [Header("Collision")]
        [SerializeField]
        private EndPointCollisionTracker m_endPointTracer;
        #endregion

        #region Private Declarations
        /// <summary>
        /// Distance from the wand tip to the tracer, set in DrawFlame; DealDamage uses it to scale
        /// damage and OnPress resets it to 2.5.
        /// </summary>
        private float m_fireLength = 0f;
        private float m_dmgDealt = 0f;
        /// <summary>
        /// Starts true so that the AbortSpellCasting call in Start gets past the equality check in
        /// SetFlameActive and really switches the flame off.
        /// </summary>
        private bool m_flameActive = true;
        private float m_dmg = 0;
        /// <summary>
        /// Pose the owner writes each DrawFlame; on remote copies it holds the last received pose
        /// that the flame eases toward.
        /// </summary>
        private Vector3 m_networkPosition;
        private Quaternion m_networkRotation;
        [SerializeField]
        private LayerMask m_hitMask;
        private LayerMask m_aimMask;   //stores the aim hitmask, for restoration when switching spells
        /// <summary>
        /// Set when the flame turns on and cleared once sent, so only the first stream packet after
        /// activation carries the extra flag.
        /// </summary>
        private bool m_justActivated;
        #endregion

        #region Properties
        /// <summary>
        /// Return the cost of each cast of this spell.
        /// </summary>
        public override string CastCost
        {
            get
            {
                return string.Format("{0}/s", m_manaDrainPerSecond);
            }
        }

        /// <summary>
        /// Return the damage range dealt per second.
        /// </summary>
        public override string SpellDamage
        {
            get
            {
                return string.Format("{0}-{1}/s", m_dmgMin, m_dmgMax);
            }
        }
        #endregion

        #region Networking methods
        /// <summary>
        /// Nothing is written or read while the flame is off, on either side. Each packet holds
        /// damage, position and rotation, with a leading true before them on the first packet after
        /// activation.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
			if( !m_flameActive )
				return;
			if (stream.isWriting) {
				if (m_justActivated)
				{
					stream.SendNext (true);
					m_justActivated = false;
				}
				stream.SendNext (m_dmg);
				stream.SendNext (m_networkPosition);
				stream.SendNext (m_networkRotation);
			} else {
				// Peeking tells the two layouts apart: a float first means a normal packet;
				// anything else is the activation flag.
				object data = stream.PeekNext ();
				if (data is float) {
					m_dmg = (float)stream.ReceiveNext ();
					m_networkPosition = (Vector3)stream.ReceiveNext ();
					m_networkRotation = (Quaternion)stream.ReceiveNext ();
				} else {
					// Activation packet: the flag is thrown away and the flame is snapped to the
					// received pose, not eased, so it does not sweep in from its last place.
					data = stream.ReceiveNext ();
					m_dmg = (float)stream.ReceiveNext ();
					m_flameEffect.transform.position = m_networkPosition = (Vector3)stream.ReceiveNext ();
					m_flameEffect.transform.rotation = m_networkRotation = (Quaternion)stream.ReceiveNext ();
				}
			}

        }
        #endregion

        #region Events 
        /// <summary>
        /// Swaps the aim hit mask for the spell's custom hit mask
        /// </summary>
        public override void OnSpellSelect()
        {
            base.OnSpellSelect();

            //save the original aim mask, and addupt to the custom hit mask
            m_aimMask = Wielder.Player.Aim.m_aimHitMask;
            Wielder.Player.Aim.m_aimHitMask = m_hitMask;
        }

        /// <summary>
        /// Restores aim hitmask
        /// </summary>
        public override void OnSpellChange()
        {
            base.OnSpellChange();

            //restore original aim mask
            m_hitMask = Wielder.Player.Aim.m_aimHitMask;
            Wielder.Player.Aim.m_aimHitMask = m_aimMask;
        }

        /// <summary>
        /// Initializes the trace and the aim hit mask
        /// </summary>
        protected override void Start()
        {
            base.Start();

            //set the custom hit mask to the wand's mask, except my own player's layer
            m_hitMask = Wand.m_hitMask;
            // Subtracts the bit of the layer named "Player" plus the wielder index from the mask
            // copied from the wand, so the flame's aim is meant to pass through the caster's own
            // layer.
            m_hitMask = m_hitMask - (1 << LayerMask.NameToLayer("Player" + Wielder.GetIndex()));

            m_endPointTracer.Init(this, m_tracerSpeed, Vector3.one * m_collisionRadius);

            AbortSpellCasting();

            if (m_wandChargeEffect != null)
                m_wandChargeEffect.DisableEmitters(m_wandChargeEffect.gameObject, false);
        }
        #endregion
        void FixedUpdate()
        {
			if( !m_flameActive )
				return;
            //draw it each fixed update, where the trail moves less. Post update this weird stuff happens
            if (Wielder.Player != null)
            {
                // Only the local player's copy has a Player, so only it moves the tracer; remote
                // copies keep the tracer where it is and ease the flame in DrawFlame.
                m_endPointTracer.SetPosition(Wielder.Player.Aim.GetHitPointOrClosest(m_fireLengthMax, m_rayCollisionRadius), true);
            }
            DrawFlame();
        }

        #region Custom methods
        /// <summary>
        /// Sets the spell's state to active or not. Invokes the flame's active state over the network.
        /// </summary>
        /// <param name="enable"></param>
        private void SetFlameActive(bool enable)
        {
            // Repeated calls with the same state do nothing, so OnHold can call this every frame.
            if (m_flameActive == enable)
                return;
            
            // Set before the energy check, so it stays set even when activation stops there for
            // lack of mana.
            m_justActivated = enable;

            if (enable)
            {
                //if you're out of mana, abort spell casting
                if (Wand.OutOfEnergy(GetCastCost(), m_costType))
                    return;

                DrainEnergy();
            }

            SetWandChargeEffectActive(enable);

			Wielder.SetAnimationState(AnimationType.CastCharge, enable, 0f);

            DrawFlame();

            // AllBuffered also replays the latest on/off call to players who join later; offline
            // the same method runs directly.
            if (NetworkUtils.ConnectedToGame)
                photonView.RPC("PunSetFlameActive", PhotonTargets.AllBuffered, enable);
			else
				PunSetFlameActive( enable );
        }

        [PunRPC]
        protected void PunSetFlameActive(bool enable)
        {
            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("dragons_breath_" + (enable ? "cast" : "end"), 1f, transform.position);

            // Clears the tracer's hit objects when the flame turns on and when it turns off.
            m_endPointTracer.ClearHitObjects(true);
            if (m_initAudioSource != null)
                m_initAudioSource.gameObject.SetActive(enable);

			m_flameActive = enable;
            m_endPointTracer.SetCollisionActive(enable);
            
            if (m_flameEffect != null)
            {
                m_flameEffect.transform.position = Wand.GetTipPosition(m_wandOriginOffset);
                SetEmittersActive(enable, m_flameEffect.gameObject);

                if (enable)
                    m_flameEffect.Play();
                else
                    m_flameEffect.Stop();
            }
        }

        private void DrawFlame()
        {
            if (m_flameEffect != null)
            {
                //set position and rotation of the flame to match wand end point
                if (Wielder.Player != null)
                {
                    // Local copy: the flame starts at an offset along the wand tip and points at
                    // the tracer. Length and direction are measured from the tip with offset 0.
                    m_flameEffect.transform.position = m_networkPosition = Wand.GetTipPosition(m_wandOriginOffset);
                    //the direction is from the target to the wand direction
                    var dist = m_endPointTracer.transform.position - Wand.GetTipPosition(0f);
                    m_fireLength = dist.magnitude;
                    m_networkRotation = Quaternion.LookRotation(dist.normalized);
                    m_flameEffect.transform.rotation = m_networkRotation;
                }
                else
                {
                    //roam towards the network position
                    m_flameEffect.transform.position = Vector3.Lerp(m_flameEffect.transform.position, m_networkPosition, Time.deltaTime * 6f);
                    m_flameEffect.transform.rotation = Quaternion.Lerp(m_flameEffect.transform.rotation, m_networkRotation, Time.deltaTime * 6f);
                }
            }
        }

        /// <summary>
        /// Tries to start or stop particle emitters in the given parent obj.
        /// </summary>
        /// <param name="active">stops or starts emitters</param>
        /// <param name="parentObj">the emitter components are found in the children of this object</param>
        protected void SetEmittersActive(bool active, GameObject parentObj)
        {
            if (parentObj == null)
                return;

            var emitters = parentObj.GetComponentsInChildren<ParticleSystem>();
            // An object with no particle systems is simply shown or hidden; otherwise each system
            // is played or stopped along with its children, and the object stays active.
            if (emitters == null || emitters.Length == 0)
                parentObj.SetActive(active);
            else
            {
                for (int i = 0; i < emitters.Length; i++)
                {
                    if (active)
                        emitters[i].Play(true);
                    else
                        emitters[i].Stop(true);
                }
            }
        }

        public void DealDamage(Object target)
        {
            if (target == null)
                return;

            // Only the owner, or an offline game, works out damage; other copies use the m_dmg
            // last received from the stream.
            if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
            {
                // Damage falls linearly from max at length 0 to min at full length. With the
                // defaults, 7.5 of 15 gives 32.5 per second, and with a 0.02 s step that is 0.65
                // this frame. Lerp clamps, so longer lengths stay at the minimum.
                m_dmg = Mathf.Lerp(m_dmgMax, m_dmgMin, m_fireLength / m_fireLengthMax);
                m_dmg *= Time.deltaTime;
            }

            if (target is Wielder)
            {
                Wielder wielder = target as Wielder;
                // The caster's own Wielder is never damaged.
                if (wielder == Wielder)
                    return;

                // An active armor takes the hit in place of damage and adds nothing to m_dmgDealt.
                if (wielder.IsArmorActive)
                {
                    if (wielder.Player != null)
                        wielder.Player.Wand.OnArmorHit();
                }
                else
                {
                    m_dmgDealt += m_dmg;
                    wielder.TakeDamage(DamageType.Continuous, m_dmg, transform.forward);
                }
            }
            else if (target is Assets.Scripts.Player.Dummy)
            {
                (target as Assets.Scripts.Player.Dummy).OnHit(m_dmg);
            }
            else if (target is SpellBase_Defense)
            {
                (target as SpellBase_Defense).OnSpellHit(m_dmg, transform.position);
            }
            else if (target is Assets.Scripts.Player.TrainingDummy)
            {
                (target as Assets.Scripts.Player.TrainingDummy).TakeDamage(m_dmg);
            }
            else if (target is TurretBase)
            {
                (target as TurretBase).OnHit(m_dmg);
            }
        }

        public void AddDamageDealt(float dmgDealtAddon)
        {
            m_dmgDealt += dmgDealtAddon;
        }
        #endregion

        public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
        {
			SetFlameActive( false );

            if (m_dmgDealt > 0)
            {
                // The total is cut to an int, so 12.9 accumulated damage is reported as 12.
                AddTotalDamage((int)m_dmgDealt);
            }

			m_casting = false;
            m_dmgDealt = 0f;
			DrainEnergy( 0 );

            m_endPointTracer.SetCollisionActive(false);
        }
		
		protected override void OnPress()
        {
            // Gives the tracer a short starting distance, 2.5 units along the aim ray, before the
            // first FixedUpdate moves it.
            m_fireLength = 2.5f;
            m_dmgDealt = 0f;

            if (m_endPointTracer != null)
                m_endPointTracer.SetPosition(m_player.Aim.AimRay.GetPoint(m_fireLength), false);
        }

        protected override void OnHold()
        {
            // The first hold frame activates the flame, which charges the one-off cast cost; the
            // frames after that charge per-second drain.
            if (!m_flameActive)
                SetFlameActive(true);

			else
			{
				// With the default of 5 per second and a 0.02 s step, each frame needs and takes
				// 0.1 mana; when that is not available the whole cast is aborted.
				if (Wand.OutOfEnergy(m_manaDrainPerSecond * Time.deltaTime, m_costType))
				{
					AbortSpellCasting();
					return;
				}	

				Wielder.ChangeMana(-m_manaDrainPerSecond * Time.deltaTime);
			}
        }

        protected override void OnRelease(bool forceRelease = false)
        {
			AbortSpellCasting();
        }
    }
}
