/*
 * Drives one relic object: it swaps its mesh material by state, tweens its transform frame by
 * frame toward a target, and attaches and fades a highlight icon. Start captures the world
 * position, world rotation and local scale that a soft ResetPosition returns to. TweakTransform
 * stores start and end values and sets a flag that Update reads each frame until MoveRelic reaches
 * the end. The icon is set by AssignIcon, after which SetHighlightEffectActive,
 * SetRelicSharedMaterial and FadeRelic act on it.
 */
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Relics
{
    public class Relic : MonoBehaviour
    {
        // relic materials
        public Material[] m_materials;
        public GameObject m_highlightIcon;

        private const float k_fadeTime = 0.3f;

        // relic mesh that will be transformed
        private Renderer m_renderer;

        private Vector3 m_originalPos = Vector3.zero;
        private Vector3 m_originalScale = Vector3.one;
        private Quaternion m_originalRot = Quaternion.identity;

        private float m_moveTime = 0.25f;
        private bool m_moveRelic = false;
        private bool m_moveLocal = false;
        private bool m_rotateLocal = false;
        /// <summary>
        /// Guards Start so it runs its setup once, even when ResetPosition calls it before Unity
        /// does.
        /// </summary>
        private bool m_initialized = false;

        // moving relic members
        private float m_currentMoveTime;
        private Vector3 m_startPos;
        private Vector3 m_endPos;
        private Vector3 m_startScale;
        private Vector3 m_endScale;
        private Quaternion m_startRot;
        private Quaternion m_endRot;

        public Renderer IconRenderer { get; private set; }

        /// <summary>
        /// Looked up lazily and cached; if this object has no Renderer, falls back to the one on
        /// the child named "Mesh".
        /// </summary>
        public Renderer Renderer
        {
            get
            {
                if (m_renderer == null)
                {
                    m_renderer = GetComponent<Renderer>();

                    if (m_renderer == null)
                        m_renderer = transform.RetrieveChild("Mesh", true, false).GetComponent<Renderer>();
                }

                return m_renderer;
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private void Start()
        {
            if (m_initialized)
                return;

            m_materials = MonoSingleton<AssetHandler>.Instance.ReplaceMaterials(m_materials);

            m_initialized = true;
            // Position and rotation are stored in world space, which matches the default
            // (non-local) mode TweakTransform uses in ResetPosition.
            m_originalPos = transform.position;
            m_originalRot = transform.rotation;
            m_originalScale = transform.localScale;

            if (m_highlightIcon != null)
                return;
        }

        private void Update()
        {
            if (m_moveRelic)
                MoveRelic();
        }

        #region Moving Relic Functionality
        private void MoveRelic()
        {
            m_currentMoveTime += Time.deltaTime;
            // Progress is elapsed time over m_moveTime, e.g. 0.125s into a 0.25s move gives 0.5,
            // eased by SmootherStep and clamped to 0..1.
            var t = Mathf.Clamp01(MathUtils.SmootherStep(m_currentMoveTime / m_moveTime));

            if (m_moveLocal)
            {
                transform.localPosition = Vector3.Lerp(m_startPos, m_endPos, t);
                transform.localScale = Vector3.Lerp(m_startScale, m_endScale, t);
            }
            else
            {
                transform.position = Vector3.Lerp(m_startPos, m_endPos, t);
                transform.localScale = Vector3.Lerp(m_startScale, m_endScale, t);
            }

            if (m_rotateLocal)
                transform.localRotation = Quaternion.Lerp(m_startRot, m_endRot, t);
            else
                transform.rotation = Quaternion.Lerp(m_startRot, m_endRot, t);
            

            // Once the end is reached Update stops calling this; m_rotateLocal is left as set and
            // is overwritten by the next TweakTransform.
            if (Mathf.Approximately(t, 1.0f))
            {
                m_moveRelic = false;
                m_moveLocal = false;
            }
        }
        #endregion

        #region Relic States/Icon Material Functionality
        /// <summary>
        /// Parents the icon directly at the origin of the given parent; unlike the other overloads
        /// it does not set m_highlightIcon, so NullIcon and SetHighlightEffectActive will not act
        /// on this icon.
        /// </summary>
        public void AssignIcon(Transform iconTf, Transform parent)
        {
            if (iconTf == null || parent == null)
                return;

            iconTf.SetParent(parent);
            iconTf.localScale = Vector3.one;
            iconTf.localPosition = Vector3.zero;
            iconTf.localRotation = Quaternion.identity;
            iconTf.gameObject.SetActive(true);
            IconRenderer = iconTf.GetComponent<Renderer>();
        }

        public void AssignIcon(Transform iconTf)
        {
            AssignIcon(iconTf, null, true);
        }

        public void AssignIcon(Transform iconTf, Transform parent, bool enable)
        {
            if (iconTf == null)
                return;

            // The icon is first zeroed under the "Relic_Icon" child; SetParent keeps world pose by
            // default, so the later move to parent keeps it aligned with that child.
            iconTf.SetParent(transform.RetrieveChild("Relic_Icon", false, false));
            iconTf.localScale = Vector3.one;
            iconTf.localPosition = Vector3.zero;
            iconTf.localRotation = Quaternion.identity;
            m_highlightIcon = iconTf.gameObject;
            IconRenderer = m_highlightIcon.GetComponent<Renderer>();
            SetHighlightEffectActive(enable);

            if (parent != null)
                iconTf.SetParent(parent);
        }
        
        public void NullIcon()
        {
            if (m_highlightIcon == null)
                return;
            
            SetHighlightEffectActive(false);
            m_highlightIcon = null;
            IconRenderer = null;
        }
        
        public void SetState(RelicStates newState)
        {
            switch (newState)
            {
                case RelicStates.Invisible:
                    Renderer.enabled = false;
                    break;
                case RelicStates.Active:
                case RelicStates.InActive:
                case RelicStates.Highlighted:
                    Renderer.enabled = true;
                    // The enum's value is used as the index into m_materials, so the array order
                    // must follow those values; indices past the end leave the material unchanged.
                    SetMaterial((int)newState);
                    break;
            }
        }
        
        /// <summary>
        /// Changes the icon's material, not the relic mesh's; does nothing while no icon renderer
        /// is set.
        /// </summary>
        public void SetRelicSharedMaterial(Material material)
        {
            if (IconRenderer == null)
                return;

            IconRenderer.sharedMaterial = material;
        }
        
        public void SetMaterial(int index)
        {
            if (Renderer == null || index >= m_materials.Length)
                return;
            
            Renderer.sharedMaterial = m_materials[index];
        }
        
        /// <summary>
        /// Returns false when no highlight icon is assigned, letting callers tell whether anything
        /// was toggled.
        /// </summary>
        public bool SetHighlightEffectActive(bool enable)
        {
            if (m_highlightIcon == null)
                return false;
            
            m_highlightIcon.SetActive(enable);
            
            return true;
        }
        #endregion

        #region Interact Object Functionality
        
        /// <summary>
        /// Hard reset snaps instantly to identity relative to the parent and cancels any move; soft
        /// reset tweens back to the values captured in Start over 0.75s.
        /// </summary>
        public void ResetPosition(bool hard = false)
        {
            if (hard)
            {
                m_moveRelic = false;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one;
            }
            else
            {
                // Without this, an early call would tween to the default zero position, identity
                // rotation and unit scale.
                if (!m_initialized)
                    Start();

                TweakTransform(m_originalPos, m_originalRot, m_originalScale, 0.75f);
            }
        }

        public void TweakTransform(Vector3 newPos, Quaternion newRot, Vector3 newScale, float moveTime, bool local = false, bool rotLocal = false)
        {
            // Clearing the flag first cancels any move in progress; it stays false when the change
            // is applied instantly.
            m_moveRelic = false;
            m_moveLocal = local;
            m_rotateLocal = rotLocal;

            // A zero or negative time applies the target immediately instead of tweening.
            if (moveTime > 0.0f)
            {
                m_currentMoveTime = 0.0f;

                m_startPos = local
                    ? transform.localPosition
                    : transform.position;

                m_endPos = newPos;

                m_startRot = rotLocal
                    ? transform.localRotation
                    : transform.rotation;

                m_endRot = newRot;
                
                // Scale is always tweened in local space, whatever the position and rotation modes
                // are.
                m_startScale = transform.localScale;
                m_endScale = newScale;

                m_moveTime = moveTime;
                m_moveRelic = true;
            }
            else
            {
                if (local)
                    transform.localPosition = newPos;
                else
                    transform.position = newPos;

                if (rotLocal)
                    transform.localRotation = newRot;
                else
                    transform.rotation = newRot;
                
                transform.localScale = newScale;
            }
        }
        #endregion

        #region Fading Functionality

        public void FadeRelic(bool fadeIn)
        {
            var startAlpha = IconRenderer.material.GetColor("_TintColor").a;
            var endAlpha = fadeIn ? 1.0f : 0.0f;

            // no need to fade
            if (Mathf.Approximately(startAlpha, endAlpha))
                return;

            // Stops any fade already running so two coroutines do not write the alpha at the same
            // time.
            StopAllCoroutines();
            StartCoroutine(Fade(fadeIn, startAlpha, endAlpha));
        }

        private IEnumerator Fade(bool brighten, float startAlpha, float endAlpha)
        {
            var timer = 0.0f;
            // Renderer.material gives this renderer its own material instance, so the alpha change
            // affects only this icon.
            var iconMat = IconRenderer.material;
            var color = iconMat.GetColor("_TintColor");

            while (timer < 1.0f)
            {
                // Dividing by k_fadeTime makes timer reach 1 after about 0.3s; at 60 frames per
                // second each step adds about 0.056. Lerp clamps, so the last frame lands exactly
                // on endAlpha.
                timer += Time.deltaTime / k_fadeTime;
                
                color.a = Mathf.Lerp(startAlpha, endAlpha, timer);
                iconMat.SetColor("_TintColor", color);

                yield return null;
            }
        }

        #endregion
    }
}
