/*
 * Base class for interactive scene objects driven by look and input callbacks. Each enabled
 * instance registers itself in the static AllInteractables list, and SetIObjsActive uses that list
 * to switch on or off every object of one exact type. The public On* methods forward to protected
 * virtual hooks that subclasses override. Looking at an object swaps m_affectedMesh to the
 * highlight material, and looking away puts back the material captured in Start.
 */
using UnityEngine;
using Assets.Scripts.WandsInput;
using Assets.Scripts.LevelManagement;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.InteractObjects
{
    public abstract class InteractObject : Photon.PunBehaviour
    {
        private static LayerMask sm_mask;

        [Header("Interact Object")]
        public Renderer m_affectedMesh;

        public Material m_highlightMat;
        public Material m_originalMat;

        public GameObject m_highlightEffect;

        public static List<InteractObject> AllInteractables = new List<InteractObject>();

        protected bool _isHighlighted;

        /// <summary>
        /// Changed only through SetInteractable, and forced to false while a level is loading.
        /// </summary>
        public bool IsInteractable { get; protected set; }

        private Collider _collider;
        /// <summary>
        /// Fetches the collider lazily and caches it; Unity's null check also triggers a new fetch
        /// if the cached collider was destroyed.
        /// </summary>
        protected Collider Col
        {
            get
            {
                if (_collider == null)
                {
                    _collider = GetComponent<Collider>();
                }

                return _collider;
            }
        }

        public static void SetIObjsActive(System.Type type, bool enable)
        {
            // OrderBy is a stable sort, and exact matches get key 0, so they move to the front and
            // the loop can stop at the first non-match. Example: [Credits, ControlsImg, Credits]
            // with typeof(Credits) becomes [Credits, Credits, ControlsImg]; both Credits are set,
            // then the loop breaks. Subclasses never match, because GetType compares exact runtime
            // types.
            AllInteractables = AllInteractables.OrderBy(i => i.GetType() == type ? 0 : 1).ToList();
            foreach (InteractObject io in AllInteractables)
            {
                if (io.GetType() != type)
                {
                    break;
                }

                io.SetInteractable(enable);
            }
        }

        protected virtual void OnEnable()
        {
            AllInteractables.Add(this);
        }

        protected virtual void OnDisable()
        {
            AllInteractables.Remove(this);
        }

        public virtual void Start()
        {
            if (m_affectedMesh != null)
            {
                // LookExit restores this shared material, so it must be captured before any
                // highlighting; overrides of Start need to call base.
                m_originalMat = m_affectedMesh.sharedMaterial;
            }
        }

        public void OnInteract()
        {
            Interact();
        }

        public void OnInteract(InputButtons inputBtn)
        {
            Interact(inputBtn);
        }

        public void OnHold(InputButtons inputBtn)
        {
            Hold(inputBtn);
        }

        public virtual void OnLookEnter()
        {
            LookEnter();
        }

        public virtual void OnLookExit()
        {
            LookExit();
        }

        public virtual void SetInteractable(bool active)
        {
            // While a level loads, any request is turned into a disable.
            if (LevelLoader.Instance.IsLoadingLevel)
            {
                active = false;
            }

            IsInteractable = active; // If not active it can't be interacted with

            if (Col != null)
            {
                Col.enabled = active;
            }

            // Becoming non-interactive also ends any current look, so the highlight is removed.
            if (!active)
            {
                OnLookExit();
            }

            if (m_highlightEffect != null)
            {
                m_highlightEffect.SetActive(active);
            }
        }

        protected virtual void Interact()
        {
        }

        protected abstract void Interact(InputButtons inputBtn);

        protected virtual void Hold(InputButtons inputBtn)
        {
        }

        protected virtual void LookEnter()
        {
            SetHighlighted(true);
        }

        protected virtual void LookExit()
        {
            SetHighlighted(false);
        }

        protected virtual void SetHighlighted(bool value)
        {
            SetHighlighted(value, false);
        }

        protected virtual void SetHighlighted(bool value, bool force, bool reset = false)
        {
            // Returns early when nothing would change, so repeated look calls do not reassign
            // materials.
            if (m_affectedMesh == null || _isHighlighted == value)
            {
                return;
            }

            _isHighlighted = value;

            if (m_highlightMat != null) // Use standard mat if there's no highlighting
            {
                if (value)
                {
                    // Highlighting assigns through material, but restoring through sharedMaterial
                    // puts back the exact asset captured in Start.
                    m_affectedMesh.material = m_highlightMat;
                }
                else
                {
                    m_affectedMesh.sharedMaterial = m_originalMat;
                }
            }
        }
    }
}
