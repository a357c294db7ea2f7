/*
 * Drives a wand's charge visual and sound. SetEffectActive plays or stops the cached child
 * particle systems, fades an optional audio source in or out, and toggles pulsing on an optional
 * flickering handler. When connected to a game and placed under a Dummy, Start detaches the effect
 * into world space. Update then copies the pose of the first child of the dummy's wand transform
 * each frame and pushes the effect forward along it. Emitters are fetched from children once and
 * reused unless a refetch is asked for or the cache is empty.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Player;
using DG.Tweening;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Spells.Utils
{
    public class WandChargeEffect : MonoBehaviour, IEffectEmitter
    {
        #region INSPECTOR VARIABLES
        [SerializeField]
        private FlickeringSpellHandler m_flickeringSpellHandler;
        [SerializeField]
        private AudioSource m_chargeSound;
        #endregion

        #region PRIVATE VARIABLES

        /// <summary>
        /// Set only in Start. While it is null, Update returns at once and the effect keeps
        /// whatever transform it has.
        /// </summary>
        private Transform m_wandTransform;

        /// <summary>
        /// Forward offset from the wand. SetEffectActive uses it directly as the local z, while
        /// Update scales it by 1.3, so the default 0.4 places the effect 0.52 units ahead of the
        /// wand child.
        /// </summary>
        [SerializeField, Range(0.1f, 1f)]
        private float m_positionAdjuster = 0.4f;

        #endregion

        public ParticleSystem[] Emitters { get; set; }

        public bool IsActive { get; private set; }

        #region Monobehaviour Callbacks

        /// <summary>
        /// Every enable starts with the effect, emitters and sound switched off.
        /// </summary>
        private void OnEnable()
        {
            SetEffectActive(false);
        }

        private void Start()
        {
            if (!NetworkUtils.ConnectedToGame)
            {
                return;
            }

            Dummy dummy = transform.GetComponentInParent<Dummy>();
            if (dummy == null)
            {
                return;
            }

            //Cached in world space because it would show weird artifacts from render stench.
            SetWandParent(null);
            // The effect follows the first child of the wand transform, not the wand root.
            m_wandTransform = dummy.WandTransform.GetChild(0);
            if (m_wandTransform == null)
            {
                return;
            }
        }

        private void Update()
        {
            if (m_wandTransform == null)
            {
                return;
            }

            //Toggling IsActive resets the rotations from console to unity Euler angles and breaks the lookat.
            //Instead just override it in world space and move it in local direction after.
            transform.rotation = m_wandTransform.rotation;
            transform.position = m_wandTransform.position;
            // Rotating a local z offset by the wand's rotation gives a world offset along the
            // wand's forward axis, for example (0, 0, 0.52) in the wand's frame.
            Vector3 forward = m_wandTransform.rotation * new Vector3(0, 0, m_positionAdjuster * 1.3f);
            transform.position += forward;
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// The local position is reset here, but while m_wandTransform is set, Update overwrites it
        /// on the next frame.
        /// </summary>
        public void SetEffectActive(bool enable)
        {
            transform.localPosition = new Vector3(0, 0, m_positionAdjuster);
            IsActive = enable;
            // Passing gameObject means the first call caches every ParticleSystem under this
            // object. If there are none, the object itself is activated on play and deactivated on
            // stop.
            SetEmitterState(enable ? EmitterState.Play : EmitterState.Stop, gameObject);
            SetSoundActive(enable);
            if (m_flickeringSpellHandler != null)
            {
                m_flickeringSpellHandler.SetPulsate(enable);
            }
        }

        /// <summary>
        /// With a null parent the effect sits at the scene root, and its rotation is reset to
        /// identity in world space.
        /// </summary>
        public void SetWandParent(Transform parent)
        {
            transform.SetParent(parent);
            transform.localRotation = Quaternion.identity;
        }

        private void SetSoundActive(bool play)
        {
            if (m_chargeSound == null)
            {
                return;
            }

            if (play)
            {
                // Volume is zeroed before Play so the 0.15 s DOTween fade rises from silence.
                m_chargeSound.volume = 0;
                m_chargeSound.Play();
                m_chargeSound.DOFade(1, 0.15f);
            }
            else
            {
                // Stop is deferred until the fade-out completes, so the sound ends on silence and
                // not mid-volume.
                m_chargeSound.DOFade(0, 0.15f).OnComplete(KillSound);
            }
        }

        private void KillSound()
        {
            m_chargeSound.Stop();
        }

        public void DisableEmitters(GameObject effectParent, bool refetchEmitters = false)
        {
            SetEmitterState(EmitterState.Stop, effectParent, refetchEmitters);
        }

        /// <summary>
        /// The cache is refilled from effectParent when a refetch is requested or the cache is null
        /// or empty. Otherwise Emitters is reused, even if it was filled from a different parent.
        /// </summary>
        public void SetEmitterState(EmitterState newState, GameObject effectParent, bool refetchEmitters = false)
        {
            if (refetchEmitters || Emitters == null || Emitters.Length == 0)
            {
                Emitters = effectParent.GetComponentsInChildren<ParticleSystem>();
            }

            if (Emitters == null || Emitters.Length == 0)
            {
                // On this fallback path Pause counts as not stopped, so it leaves the parent
                // active.
                effectParent.SetActive(newState != EmitterState.Stop);
                return;
            }

            foreach (ParticleSystem emitter in Emitters)
            {
                switch (newState)
                {
                    case EmitterState.Play:
                        emitter.Play();
                        break;
                    case EmitterState.Pause:
                        emitter.Pause();
                        break;
                    case EmitterState.Stop:
                        emitter.Stop();
                        break;
                }
            }
        }
        #endregion
    }
}
