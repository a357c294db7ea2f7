/*
 * Positions a wand's aim pivot and draws its laser with the required LineRenderer. Static
 * PlayerAim events drive three changes: the pivot's local x offset is mirrored for a non-right
 * hand, the parent is tilted by the wand grip angle when grip changes are allowed, and head aiming
 * is tracked. Each LateUpdate draws a line forward from the pivot, capped at the maximum laser
 * distance, unless the player aims with the head.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Wand;

using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    [RequireComponent(typeof(LineRenderer))]
    public class AimPivot : MonoBehaviour
    {
        [SerializeField]
        private bool m_allowWandGrip;
        [SerializeField]
        [Range(0f, 10f)]
        private float m_maxLaserDistance = 0.75f;
        private bool m_isPointerIntersecting;
        private float m_startRotationX;
        private Vector3 m_pointerIntersection;
        private Vector3 m_localStartPosition;
        private bool m_isAimHead;

        private LineRenderer m_lineRenderer;
        private LineRenderer LineRenderer
        {
            get
            {
                if (m_lineRenderer == null)
                {
                    m_lineRenderer = GetComponent<LineRenderer>();
                }
                return m_lineRenderer;
            }
        }

        void Awake()
        {
            // Baselines captured once. The hand and grip handlers apply their changes relative to
            // these values, so repeated events don't accumulate.
            m_startRotationX = transform.parent.localEulerAngles.x;
            m_localStartPosition = transform.localPosition;
        }

        void OnEnable()
        {
            PlayerAim.OnPrimaryHandChanged += PrimaryHandUpdated;
            PlayerAim.OnInputChanged += OnInputChanged;
            // Grip tilting is opt-in for each pivot.
            if (m_allowWandGrip)
            {
                PlayerAim.OnWandGripChanged += WandGripUpdated;
            }
        }

        void OnDisable()
        {
            PlayerAim.OnPrimaryHandChanged -= PrimaryHandUpdated;
            PlayerAim.OnInputChanged -= OnInputChanged;
            if (m_allowWandGrip)
            {
                PlayerAim.OnWandGripChanged -= WandGripUpdated;
            }
        }

        private void PrimaryHandUpdated(AimInput aimInput)
        {
            var modifiedPosition = m_localStartPosition;
            // The right hand keeps the original x offset and any other input negates it, so 0.1
            // becomes -0.1.
            modifiedPosition.x = m_localStartPosition.x * (aimInput == AimInput.RHand ? 1f : -1f);
            transform.localPosition = modifiedPosition;
        }

        private void WandGripUpdated(WandGrip wandGrip)
        {
            var modifiedEulers = transform.parent.localEulerAngles;
            // Only x changes; y and z keep the parent's current values.
            modifiedEulers.x = wandGrip == WandGrip.Wand ? m_startRotationX + PlayerAim.WandGripAngle : m_startRotationX;
            transform.parent.localRotation = Quaternion.Euler(modifiedEulers);
        }

        private void OnInputChanged(AimInput aimInput, WandInput wandInput)
        {
            m_isAimHead = aimInput == AimInput.Head ? true : false;
        }

        void LateUpdate()
        {
            // With head aim the line is left as last drawn, not cleared.
            if(m_isAimHead)
            {
                return;
            }

            // Draw the laser from the pivot
            LineRenderer.SetPosition(0, transform.position);

            // The end point is the pointer intersection only when one is flagged and lies closer
            // than the maximum. Otherwise the line runs the full maximum distance along the
            // pivot's forward, 0.75 units by default.
            var pivotPointer = m_isPointerIntersecting && Vector3.Distance(transform.position, m_pointerIntersection) < m_maxLaserDistance ? m_pointerIntersection : transform.position + (transform.forward * m_maxLaserDistance);
            LineRenderer.SetPosition(1, pivotPointer);
        }
    }
}
