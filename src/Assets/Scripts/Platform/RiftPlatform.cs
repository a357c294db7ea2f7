 /*
  * Rift version of the Oculus platform: it picks an input scheme from the connected Oculus
  * hardware and drives controller vibration for Touch controllers only. Haptic calls go through
  * the Touch haptics controller. They do nothing until CreateInputController has found Touch
  * controllers.
  */
 namespace Assets.Scripts.Platform
{
    using Assets.Scripts.Enums;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.WandsInput;
    using Assets.Scripts.WandsInput.Haptics;
    using UnityEngine.VR;

    public class RiftPlatform : OculusPlatform
    {
        public override PlatformType Type => PlatformType.Rift;
        public override bool AllowsPositionTracking => true;

        private IPlatformHaptics m_riftHaptic;

        public override IPlatformInput CreateInputController()
        {
            // Priority is Touch on either hand, then an Oculus gamepad, then mouse input when
            // neither is connected.
            if (OVRInput.IsControllerConnected(OVRInput.Controller.LTouch) || OVRInput.IsControllerConnected(OVRInput.Controller.RTouch))
            {
                // A true "P1" preference, which is the default, selects the right Touch controller
                // and false selects the left; this does not check that the chosen side is the one
                // connected.
                bool leftRightHanded = WandsSave.GetBoolPref("P1", true);
                m_inputController = new RiftInput(leftRightHanded ? OVRInput.Controller.RTouch : OVRInput.Controller.LTouch);
                CreateTouchHapticsController();
            }
            else if (OVRInput.IsControllerConnected(OVRInput.Controller.Gamepad))
            {
                m_inputController = new OculusGamepadInput();
            }
            else
            {
                m_inputController = new MouseInput();
            }

            return m_inputController;
        }

        private void CreateTouchHapticsController()
        {
            m_riftHaptic = new RiftTouchHapticsController();
            m_riftHaptic.InitializeHaptics(this);
        }

        /// <summary>
        /// Null data, or no Touch haptics controller, makes this a no-op.
        /// </summary>
        public override void TriggerHaptics(HapticsData hapticsData, bool overrideCurrent = true)
        {
            if(hapticsData == null)
            {
                return;
            }

            if(m_riftHaptic == null)
            {
                return;
            }

            m_riftHaptic.StartHaptics(hapticsData, overrideCurrent);
        }

        public override void CancelHaptics()
        {
            if (m_riftHaptic == null)
            {
                return;
            }

            m_riftHaptic.CancelHaptics();
        }
    }
}
