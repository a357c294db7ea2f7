/*
 * Radial entry holding one spell. Initialize stores the spell and its name as the tooltip, then
 * reparents the given icon under the radial parent's first child; the second child is a ring that
 * flips while looked at. Update drives each flip from m_timeValue, where zero means idle.
 * SelectSpell detaches the icon and tweens it toward the parent position while shrinking it, and
 * OnEnable kills those tweens and puts the icon back. In Point wand input, the ring flip, select
 * animation and icon reset are all skipped.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using Assets.Scripts.Utils;
using Assets.Scripts.Wand;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

namespace Assets.Scripts.UI.SpellSelection
{
    public class RadialElement_Spell : RadialElement
    {
        [Header("Spell element")]
        [SerializeField] private float m_speed = 1.0f;
        [SerializeField] private Color m_highlightColor = Color.white;
        [SerializeField] private Color m_originalColor = Color.white;

        /// <summary>
        /// Zero means no flip is running, and SetEndValue seeds it just above zero so Update picks
        /// the flip up.
        /// </summary>
        private float m_timeValue;
        private bool m_rotateRing = false;
        private Vector3 m_localScale;
        private Quaternion m_startRot;
        private Quaternion m_endRot;
        private Transform m_ring;
        private Transform m_parent;

        private Tweener m_moveTweener;
        private Tweener m_scaleTweener;

        public SpellBase Spell { get; private set; }

        private void OnDisable()
        {
            ResetRotationValues();
        }

        private void OnEnable()
        {
            if (Wand.WandInput == WandInput.Point)
            {
                return;
            }

            // Tweens are killed before reparenting so a running move or scale doesn't keep moving
            // the restored icon.
            m_moveTweener.Kill();
            m_scaleTweener.Kill();
            ResetParent();
        }

        protected override void Start()
        {
            base.Start();
            LockInteraction(true);
            LockLook(true);

            if (IconTf == null)
            {
                Utils.Logger.Log(Utils.Logger.LogType.EditorOnly, "SpellRadial:{0} asset doesn't contain icon!".Form(name));
            }
        }

        protected override void Update()
        {
            base.Update();

            if (Mathf.Approximately(m_timeValue, 0.0f)) { return; }

            m_timeValue += Time.deltaTime;
            // t is elapsed time over m_speed, so with m_speed 1 and 0.5 s elapsed the ring is
            // halfway between the two rotations.
            var t = m_timeValue / m_speed;
            SetRingLocalRotation(Quaternion.Lerp(m_startRot, m_endRot, t));
            if (t >= 1.0f)
            {
                // Starts the next flip if rotation is still on; otherwise the clamped Lerp keeps
                // the ring at its end rotation.
                SetEndValue();
            }
        }

        public void Initialize(Wand.WandController wand, SpellBase spell, Transform iconTf)
        {
            // A null spell locks the entry and leaves Spell and the tooltip unset.
            if (spell == null)
            {
                LockInteraction(true);
                LockLook(true);
                return;
            }

            Spell = spell;
            SetTooltip(Spell.GetName());
            AssignIcon(iconTf);
        }

        public void AssignIcon(Transform iconTf, bool enable = false)
        {
            if (m_radialParent == null || iconTf == null) { return; }

            // Child 0 holds the icon and child 1 is the rotating ring.
            m_parent = m_radialParent.GetChild(0);
            m_ring = m_radialParent.GetChild(1);
            m_iconTf = iconTf;
            // Resetting the local transform centers the icon at unit scale under its holder.
            iconTf.SetParent(m_parent);
            iconTf.localScale = Vector3.one;
            iconTf.localPosition = Vector3.zero;
            iconTf.localRotation = Quaternion.identity;
        }

        private void SetElementSelected(bool value)
        {
            m_radialParent.GetComponent<Renderer>().material.SetColor("_TintColor", value ? m_highlightColor : m_originalColor);
        }

        public void SelectSpell()
        {
            if (Wand.WandInput == WandInput.Point)
            {
                return;
            }

            m_localScale = IconTf.localScale;
            // Detaching lets the move tween use world coordinates toward this object's parent.
            IconTf.SetParent(null);
            m_moveTweener = IconTf.DOMove(transform.parent.position, 0.5f);
            m_scaleTweener = IconTf.DOScale(Vector3.zero, 0.5f);
        }

        private void ResetParent()
        {
            // m_parent is set only by AssignIcon, so there is nothing to restore before an icon
            // has been assigned.
            if (m_parent == null) { return; }

            IconTf.SetParent(m_parent);
            IconTf.localScale = Vector3.one;
            IconTf.localPosition = Vector3.zero;
            IconTf.localRotation = Quaternion.identity;
        }

        public override void Interact()
        {
            Wand.UI.ToggleUI(false, true, true, true);
            base.Interact();
        }

        public override void LookEnter()
        {
            if (Wand != null)
            {
                Wand.UI.HighlightedRelic = this;
            }
            base.LookEnter();
            // Starts after base.LookEnter has written the tooltip and started the scale-up.
            StartRotateIcon();
        }

        public override void LookExit()
        {
            // Clears the highlight only if this entry still holds it.
            if (Wand.UI.HighlightedRelic == this)
            {
                Wand.UI.HighlightedRelic = null;
                WriteTooltip(string.Empty);
            }
            base.LookExit();
            StopRotateIcon();
        }

        /// <summary>
        /// Stops the flip and scales down without the tooltip or highlight handling done by
        /// LookExit.
        /// </summary>
        public void DeSelectElement()
        {
            StopRotateIcon();
            ScaleElement(false);
        }

        private void StartRotateIcon()
        {
            if (Wand.WandInput == WandInput.Point)
            {
                return;
            }

            m_rotateRing = true;
            SetEndValue();
        }

        public void StopRotateIcon()
        {
            if (Wand.WandInput == WandInput.Point)
            {
                return;
            }

            // Only clears the flag, so the current flip finishes and the ring then holds its
            // rotation.
            m_rotateRing = false;
        }

        private void ResetRotationValues()
        {
            // Run on disable so the next enable starts with the ring at identity and no flip
            // pending.
            m_rotateRing = false;
            m_timeValue = 0.0f;
            SetRingLocalRotation(Quaternion.identity);
        }

        private void SetRingLocalRotation(Quaternion rotation)
        {
            if (m_ring == null) { return; }

            m_ring.localRotation = rotation;
        }

        private void SetEndValue()
        {
            if (!m_rotateRing) { return; }

            m_startRot = m_ring.localRotation.eulerAngles == Vector3.zero ? Quaternion.Euler(0.0f, 180.0f, 0.0f) : Quaternion.identity;
            m_endRot = m_startRot == Quaternion.identity ? Quaternion.Euler(0.0f, 180.0f, 0.0f) : Quaternion.identity;
            m_timeValue = 0.001f;
        }
    }
}
