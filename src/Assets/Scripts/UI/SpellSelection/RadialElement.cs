/*
 * Base class for gaze-driven radial menu entries. Looking at an entry plays a sound, writes its
 * tooltip and starts a short scale tween toward m_maxScale. Looking away clears the tooltip and
 * scales back to one. Update advances that tween each frame, and ScaleElement restarts it from
 * whatever scale the parent has at that moment. Tooltip text is stored in a main and an alt slot,
 * and m_elementEnabled picks which one is shown. SetElementActive keeps the interaction and look
 * locks in step with the parent object's active state.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Assets.Scripts.Wand;

namespace Assets.Scripts.UI.SpellSelection
{
    public abstract class RadialElement : InteractObjects.Interactable
    {
        protected const float ICON_SCALE_VALUE = 5.5f;

        [Header("Radial")]
        public Transform m_radialParent = null;
        [SerializeField] TextMeshPro m_tooltipComp = null;
        /// <summary>
        /// Start builds m_maxScale from this value, so 1.25 gives a hover scale of (1.25, 1.25,
        /// 1.25).
        /// </summary>
        [SerializeField] private float m_maxScaleMultiplier = 1.25f;
        [SerializeField] protected Transform m_iconTf = null;
        private bool m_elementEnabled = true;

        /// <summary>
        /// False when there is no parent or when the parent or any of its ancestors is inactive.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return m_radialParent != null && m_radialParent.gameObject.activeInHierarchy;
            }
        }
        public Transform IconTf { get { return m_iconTf; } }
        protected string Tooltip
        {
            get
            {
                return m_elementEnabled ? m_tooltip : m_altTooltip;
            }
        }
        /// <summary>
        /// Cached on first successful lookup; while no WandController exists among the parents it
        /// stays null and the search repeats on each access.
        /// </summary>
        protected Wand.WandController Wand
        {
            get
            {
                if (m_wand == null)
                {
                    m_wand = GetComponentInParent<Wand.WandController>();
                }
                return m_wand;
            }
        }

        private Wand.WandController m_wand;
        protected string m_tooltip = null;
        protected string m_altTooltip = null;
        private Vector3 m_maxScale = Vector3.zero;
        private Vector3 m_startScale = Vector3.zero;
        private Vector3 m_endScale = Vector3.one;
        private bool m_scale = false;
        /// <summary>
        /// Seconds one scale tween lasts; m_time holds progress from 0 to 1.
        /// </summary>
        private float m_scaleTime = 0.1f;
        private float m_time = 0.0f;

        protected virtual void Start()
        {
            // m_maxScale starts at zero, so a ScaleElement(true) call before Start would tween
            // toward zero scale.
            m_maxScale = Vector3.one * m_maxScaleMultiplier;
            if (m_radialParent == null)
            {
                SetElementActive(false);
                return;
            }
        }

        protected virtual void Update()
        {
            if (!m_scale) { return; }

            // With m_scaleTime 0.1 and a 0.02 s frame, progress grows by 0.2, so the tween spans
            // about five frames; Lerp clamps progress past 1.
            m_time += Time.deltaTime / m_scaleTime;
            m_radialParent.localScale = Vector3.Lerp(m_startScale, m_endScale, m_time);
            // Once progress is about 1, the tween stops and the exact end scale is set so no
            // interpolation error remains.
            if (Mathf.Approximately(m_time, 1.0f))
            {
                m_scale = false;
                m_time = 0.0f;
                m_radialParent.localScale = m_endScale;
            }
        }

        public virtual void SetElementActive(bool active)
        {
            // Locks are the inverse of active, so a hidden element can't be looked at or used.
            LockInteraction(!active);
            LockLook(!active);
            if (m_radialParent != null)
            {
                m_radialParent.gameObject.SetActive(active);
            }
        }

        public void ScaleElement(bool enable)
        {
            if (m_radialParent == null)
            {
                return;
            }

            m_scale = false;
            m_time = 0.0f;
            // Starting from the current scale lets a reversal mid-tween continue smoothly instead
            // of jumping.
            m_startScale = m_radialParent.localScale;
            m_endScale = enable ? m_maxScale : Vector3.one;
            m_scale = true;
        }

        public void SetTooltip(string s, bool alt = false, bool writeTooltip = false)
        {
            // While the wand UI hides tooltips nothing is stored, so text set during that time is
            // lost and not shown later.
            if (Wand != null && !Wand.UI.ShowTooltip) { return; }

            if (alt)
            {
                m_altTooltip = s;
            }
            else
            {
                m_tooltip = s;
            }

            if (writeTooltip)
            {
                // Writes the text chosen by the Tooltip property, which can be the other slot
                // rather than s.
                WriteTooltip(Tooltip);
            }
        }

        public void WriteTooltip()
        {
            WriteTooltip(Tooltip);
        }

        protected void WriteTooltip(string s)
        {
            // Skipping identical text avoids reassigning the TextMeshPro text every time.
            if (m_tooltipComp == null || m_tooltipComp.text == s) { return; }

            m_tooltipComp.text = s;
        }

        public override void LookEnter()
        {
            // Sound, tooltip and scale-up happen only when look is unlocked, but the base call
            // always runs.
            if (!LookLocked)
            {
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("ui_choose", 0.5f, transform.position);
                WriteTooltip(Tooltip);
                ScaleElement(true);
            }
            base.LookEnter();
        }

        public override void LookExit()
        {
            WriteTooltip(string.Empty);
            ScaleElement(false);
            base.LookExit();
        }
    }
}
