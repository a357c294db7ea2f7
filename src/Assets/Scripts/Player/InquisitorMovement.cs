/*
 * Drives a character rig when positional tracking is off. On movement start it enables full-body
 * and head IK and turns the head effector's parent. Outside the workshop it then switches the VR
 * IK off, and it keeps the animator running. After each base movement update, the body turns
 * toward the head tracker's horizontal facing. With positional tracking on, each step defers to
 * the base behaviour.
 */
using Com.Ootii.Cameras;
using RootMotion.FinalIK;
using UnityEngine;

namespace Assets.Scripts.Player
{
    public class InquisitorMovement : DummyMovement
    {
        [Header("Inquisitor Movement")]
        [SerializeField] private FullBodyBipedIK m_bodyIk;
        [SerializeField] private FBBIKHeadEffector m_headIk;
        [SerializeField] private Transform m_headTrackerChild;

        public override void MovementStart(PhotonPlayer owner)
        {
            base.MovementStart(owner);
            SetBodyIkActive();
        }

        private void SetBodyIkActive()
        {
            if (m_positionalTrackingEnabled) {
                return;
            }

            if (m_bodyIk != null) {
                m_bodyIk.enabled = true;
            }

            if (m_headIk != null) {
                m_headIk.enabled = true;
            }

            m_headIk.transform.parent.localRotation = Quaternion.Euler(0, 270, 0);
            SetIkEnabled(false);
            SetAnimatorActive(true);
        }

        public override void SetIkEnabled(bool enable)
        {
            if (m_positionalTrackingEnabled) {
                base.SetIkEnabled(enable);
                return;
            }

            // Without positional tracking the enable flag is ignored.
            if (PlayerControl.InstanceInWorkshop != null) {
                SetAnimatorActive(true);
            }
            else if (VrIk != null) {
                VrIk.enabled = false;
            }
        }

        public override void UpdateTwinMovement(Wielder wielder)
        {
            base.UpdateTwinMovement(wielder);
            RotateBody();
        }

        public override void UpdateMovement(Wielder wielder)
        {
            base.UpdateMovement(wielder);
            RotateBody();
        }

        private void RotateBody()
        {
            if (m_positionalTrackingEnabled) {
                return;
            }

            var v3 = m_headTrackerChild.forward;
            v3.y = 0;
            // Body forward is taken as the reference. The flattened head vector is not
            // renormalized, so head pitch lowers the dot too.
            var dot = Vector3.Dot(v3, Body.forward);
            if (dot < 0.8f) {
                // Turns at most 130 degrees per second toward the head's yaw. At 60 fps that is
                // about 2.2 degrees per frame.
                Body.rotation = Quaternion.RotateTowards(Body.rotation,
                    Quaternion.Euler(0, m_headTrackerChild.rotation.eulerAngles.y, 0), Time.deltaTime * 130);
            }
        }
    }
}
