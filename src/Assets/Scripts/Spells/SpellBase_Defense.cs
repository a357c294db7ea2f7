/*
 * Base for shield spells, which keep their shield shown with a collider, light and sound.
 * SpellPress checks castability and energy and sets m_casting. SpellHold calls OnHold only while
 * casting, before the shield exists and while the wand UI is present but not active. SpellRelease
 * calls OnRelease, or aborts when no cast was started. Update calls OnUpdate each frame only while
 * this is the wand's active spell and m_drainMana is set. Collider state, effect visibility and
 * light intensity are streamed to other players, and named sounds go out as buffered RPCs by clip
 * index.
 */
using UnityEngine;
using Assets.Scripts.Enums;
using Assets.Scripts.Spells.Utils;

namespace Assets.Scripts.Spells
{
    /// <summary>
    /// A shield-like defensive spell.
    /// </summary>
    [RequireComponent(typeof(PhotonView))]
	[RequireComponent(typeof(AudioSource))]	//for the PlaySound to work
    public abstract class SpellBase_Defense : SpellBase
    {
        #region Defense properties and components
        /// <summary>
        /// this spell attracts the spell
        /// </summary>
        public bool m_reflective;

        /// <summary>
        /// this spell changes the spell's lane
        /// </summary>
        public bool m_deflective;

        /// <summary>
        /// the spell will have a delay before activation
        /// </summary>
        [Header("Defense")]
        public float m_activationTime = 0.2f;

        /// <summary>
        /// The defending mana strength
        /// </summary>
        public float m_manaDrainPerSecond = 20f;

        /// <summary>
        /// Mirrors the shield's shown state as set by SetActive; while true, SpellHold does
        /// nothing.
        /// </summary>
        protected bool m_instantiated;

        /// <summary>
        /// true if the shield hit something
        /// </summary>
        protected bool m_drainMana = false;

        [SerializeField]
        private WandChargeEffect m_hitEffect;
        #endregion

        #region Lights

        /// <summary>
        /// Light that represents the spell's active shield
        /// </summary>
        [Header("Light")]
        [SerializeField]
        private Light m_light;

        [SerializeField]
        private float m_maxLightIntensity;

        [SerializeField]
        [Range(0.1f, 1)]
        private float m_lightFadeTime = 0.2f;	//time to fade out or fade in
        private float m_lightIntensity;
        #endregion

        #region Audio
        /// <summary>
        /// Used to play the audio of the shield itself
        /// </summary>
        [Header("Sfx")]
        [SerializeField]
        private AudioSource m_shieldAudioSource;
        
        [SerializeField]
        private AudioClip[] m_audioClips;
        #endregion

        #region Cached components
        /// <summary>
        /// Caches the collider activated as the shield is set to active
        /// </summary>
        protected Collider m_col;
        protected GameObject m_effectRenderer;
        #endregion

        #region Properties
        protected virtual Collider Col
        {
            // Cached on first use: the first collider under EffectObj.
            get
            {
                if (m_col == null)
                    m_col = EffectObj.GetComponentInChildren<Collider>();
                return m_col;
            }
        }

        protected GameObject EffectObj
        {
            // EffectObj is the first child of this transform, so the prefab must have at least one
            // child.
            get
            {
                if (m_effectRenderer == null)
                    m_effectRenderer = transform.GetChild(0).gameObject;
                return m_effectRenderer;
            }
        }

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
        #endregion
        #region Networking events
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            SerializeView(stream, info);
        }

        /// <summary>
        /// Synchronizes the image position with the networked position
        /// </summary>
        protected virtual void SerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Writer and reader must keep the same order: collider enabled, effect active, then
            // light intensity.
            if (stream.isWriting)
            {
                stream.SendNext(Col.enabled);
                stream.SendNext(EffectObj.activeSelf);

                stream.SendNext(m_lightIntensity);
            }
            else
            {
                Col.enabled = (bool)stream.ReceiveNext();
                EffectObj.SetActive((bool)stream.ReceiveNext());

                m_lightIntensity = (float)stream.ReceiveNext();
            }
        }
        #endregion

        #region Events
        protected override void Start()
        {
            base.Start();

            //disable the safe-zone object
            if (Wielder != null)
                SetActive(false, false, false);
        }

        void Update()
        {
            if (Wand != null && Wand.ActiveSpell == this && m_drainMana)
                OnUpdate();
        }

        /// <summary>
        /// Used to drain mana whenever the shild is activ
        /// </summary>
        protected virtual void OnUpdate()
        {

        }


        public override void SpellPress()
        {
            //cant cast without mana
            if (!CanCast() || Wand.OutOfEnergy(GetCastCost(), m_costType))
                return;
            m_casting = true;
			GameControl.Instance.Platform.TriggerHaptics(m_spellPressHaptics, true);

            OnPress();
        }

        public override void SpellHold()
        {
            if (m_instantiated || Wand.UI == null || Wand.UI.IsActive || !m_casting)
                return;
            OnHold();
            
        }

        public override void SpellRelease(bool forceRelease = false)
        {
            // A release with no press that passed SpellPress's checks aborts the spell and skips
            // OnRelease.
            if (!m_casting)
            {
                AbortSpellCasting();
                return;
            }
            
            m_casting = false;
			GameControl.Instance.Platform.TriggerHaptics(m_spellReleaseHaptics, true);

            OnRelease(forceRelease);
            
            Wielder.UpdatePlayerPropertyManaUsed();
        }
        #endregion
        #region Custom methods
        public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
        {
            m_casting = false;
            m_drainMana = false;
            DrainEnergy(0);

            // Hides only a shield whose collider is enabled. A discreet abort passes false for
            // both sound and animation.
            if (Col.enabled)
                SetActive(false, !discret, !discret);
        }

        protected override void OnPress()
        {

        }

        protected override void OnHold()
        {
        }

        protected override void OnRelease( bool forceRelease = false )
        {
        }

        public virtual void OnSpellHit(float dmg, Vector3 hitPoint)
        {
            //fix weird bug
            if (Wielder == null)
                return;
            
            // The hit sound plays even when no hit effect is assigned; only the haptics and effect
            // below depend on it.
            PlaySound("shield_of_light_hit");

            if (m_hitEffect == null)
                return;

            GameControl.Instance.Platform.TriggerHaptics(m_spellReleaseHaptics, true);

            // Disabling the emitters before enabling the effect restarts it, so quick hits each
            // show.
            m_hitEffect.DisableEmitters(m_hitEffect.gameObject, false);
            m_hitEffect.SetEffectActive(true);
        }

        protected virtual void SetActive(bool active, bool playSound = true, bool playAnimation = true)
        {
            m_instantiated = active;
            EffectObj.SetActive(active);

            if( playAnimation)
                Wielder.SetAnimationState(AnimationType.CastShield, active, active ? 1f : 0f);

            SetWandChargeEffectActive(active);
        }

        [PunRPC]
        protected void PlayShieldSound(int clipIndex)
        {
            AudioClip clip = m_audioClips[clipIndex];
            if (clip == null)
                return;
            //play the audio source linked to the shield object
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
                return;

            int clipIndex = GetClipIndex(name);
            if (clipIndex >= 0)
            {
                // Buffered, so late joiners also receive the sound calls; offline it plays locally
                // only.
                if (NetworkUtils.ConnectedToGame)
                    photonView.RPC("PlayShieldSound", PhotonTargets.AllBuffered, clipIndex);
                else
                    PlayShieldSound(clipIndex);
            }
        }

        private int GetClipIndex(string name)
        {
            if (m_audioClips != null && m_audioClips.Length > 0)
            {
                // Returns the first clip whose name matches; -1 when there is no match or the
                // array is null or empty, in which case PlaySound plays nothing.
                for (int i = 0; i < m_audioClips.Length; i++)
                    if (m_audioClips[i].name == name)
                        return i;
            }

            return -1;
        }

        protected void FadeLight(bool fadeIn)
        {
            // Stops any running tween on this object so a new fade does not fight an old one.
            iTween.Stop(gameObject);
            // Starts from the light's current intensity, so a fade that reverses partway has no
            // jump; without a light it starts from 0 for fade-in or the maximum for fade-out.
            var startIntensity = m_light != null ? m_light.intensity : (fadeIn ? 0f : m_maxLightIntensity);
            // Calls UpdateLightIntensity each step over m_lightFadeTime seconds, easing out when
            // brightening and in when dimming; for example, a maximum of 2 fades from 2 to 0 in
            // the default 0.2 s.
            iTween.ValueTo(gameObject, iTween.Hash("from", startIntensity, "to", (fadeIn ? m_maxLightIntensity : 0f),
                "onupdate", "UpdateLightIntensity", "onupdatetarget", gameObject,
                "easetype", fadeIn ? "easeOutQuad" : "easeInQuad",
                "time", m_lightFadeTime));
        }

        private void UpdateLightIntensity(float value)
        {
            // Stored in the field that SerializeView sends, so other players receive the tweened
            // value.
            m_lightIntensity = value;
            SetLightIntensity();
        }

        private void SetLightIntensity()
        {
            if (m_light != null)
                m_light.intensity = m_lightIntensity;
        }
        #endregion
    }
}
