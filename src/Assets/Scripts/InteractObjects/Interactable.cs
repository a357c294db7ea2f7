/*
 * Base component that gates look and interact input behind per-instance and global lock flags and
 * republishes allowed input as C# events. The InteractionLocked and LookLocked setters also drive
 * side effects: the collider, the particle effect and a forced look exit. LockInteraction and
 * LockLook change only the flags. Subclasses override LookEnter, LookExit and Interact to add
 * their own feedback.
 */
using Assets.Scripts.LevelManagement;
using UnityEngine;

namespace Assets.Scripts.InteractObjects
{
    public abstract class Interactable : MonoBehaviour
    {
        public delegate void InteractDelegate();
        public delegate void LookEnterDelegate();
        public delegate void LookExitDelegate();

        [SerializeField]
        private bool m_lockInteract = false;
        public bool InteractionLocked
        {
            // Locked if either this instance or the static LockAllInteraction says so.
            get { return m_lockInteract || LockAllInteraction; }
            set
            {
                if (LevelLoader.Instance.IsLoadingLevel)
                {
                    value = true;
                }

                // Requires a Collider on this object; locking disables it so input aimed at the
                // object no longer reaches it.
                GetComponent<Collider>().enabled = !value;

                if (value)
                {
                    // Runs before m_lockInteract changes; LookExit checks only the look flag, so
                    // the exit still fires unless look is locked separately.
                    LookExit();
                }

                ToggleParticleEffects(!value);
                m_lockInteract = value;
            }
        }

        [SerializeField]
        private bool m_lockLook;
        public bool LookLocked
        {
            get { return m_lockLook || LockAllLook; }
            set
            {
                if (LevelLoader.Instance.IsLoadingLevel)
                {
                    value = true;
                }

                // LookExit is called before m_lockLook becomes true, because afterwards its own
                // check would swallow the exit event.
                if (value)
                {
                    LookExit();
                }

                ToggleParticleEffects(!value);
                m_lockLook = value;
            }
        }

        [SerializeField]
        private GameObject m_particleEffect;

        public static bool LockAllInteraction { get; set; }

        public static bool LockAllLook { get; set; }

        public virtual void LookEnter()
        {
            if (LookLocked)
            {
                return;
            }

            if (OnLookEnter != null)
            {
                OnLookEnter();
            }
        }

        public virtual void LookExit()
        {
            // Checks only the instance flag and not LockAllLook, so a global look lock does not
            // stop exit events in this base version.
            if (m_lockLook)
            {
                return;
            }

            if (OnLookExit != null)
            {
                OnLookExit();
            }
        }

        public void ToggleParticleEffects(bool active)
        {
            if (m_particleEffect != null)
            {
                m_particleEffect.SetActive(active);
            }
        }

        public virtual void Interact()
        {
            if (InteractionLocked) return;

            if (OnInteract == null) return;

            // Do not remove this! Fails when OnInteract is cleared after validating null event.
            var tempEvent = OnInteract;

            if (tempEvent != null)
            {
                tempEvent();
            }
        }

        /// <summary>
        /// Sets the flag only, with no collider, particle or look-exit side effects, unlike the
        /// InteractionLocked setter.
        /// </summary>
        public void LockInteraction(bool locked)
        {
            m_lockInteract = locked;
        }

        public void LockLook(bool locked)
        {
            m_lockLook = locked;
        }

        public event LookEnterDelegate OnLookEnter;

        public event LookExitDelegate OnLookExit;

        public event InteractDelegate OnInteract;
    }
}
