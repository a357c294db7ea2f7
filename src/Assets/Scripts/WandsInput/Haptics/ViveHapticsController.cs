/*
 * Plays HapticsData through OpenVR's TriggerHapticPulse, sending one pulse per frame from a
 * coroutine run on the owner MonoBehaviour. InitializeHaptics must run before StartHaptics; it
 * finds the left and right hand device indices and maps them to primary and secondary from the
 * saved handedness preference. Strength is given as a pulse duration in microseconds, with levels
 * 0 to 255 scaled to 0 to 3999. Only one request runs at a time: StartHaptics cancels or keeps the
 * current one, depending on overrideCurrent.
 */
using System;
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.WandsInput.Haptics
{
    public class ViveHapticsController : IPlatformHaptics
    {
        private HapticsData m_activeHaptics;

        private MonoBehaviour m_owner;

        private IEnumerator m_activeCoroutine;

        private uint m_primaryController;

        private uint m_secondaryController;

        private CVRSystem m_system;

        private uint m_leftHandID;

        private uint m_rightHandID;

        /// <summary>
        /// Pulse durations in microseconds for Light, Medium and Hard.
        /// </summary>
        private const ushort m_light = 500;

        private const ushort m_medium = 1000;

        private const ushort m_hard = 1500;

        public void InitializeHaptics(MonoBehaviour owner)
        {
            m_owner = owner;
            m_system = OpenVR.System;
            // Without an OpenVR system, the hand IDs stay 0 and TriggerHapticPulse does nothing.
            if (m_system == null) return;
            // Checks device indices 0 to 15; if several report the same hand role, the highest
            // index wins.
            for (uint i = 0; i < 16; i++)
            {
                ETrackedControllerRole role = m_system.GetControllerRoleForTrackedDeviceIndex(i);

                switch (role)
                {
                    case ETrackedControllerRole.LeftHand:
                    {
                        m_leftHandID = i;
                        break;
                    }
                    case ETrackedControllerRole.RightHand:
                    {
                        m_rightHandID = i;
                        break;
                    }
                }
            }

            // Handedness is read once here, so the primary hand stays fixed until
            // InitializeHaptics runs again.
            bool isRightHanded = WandsSave.GetBoolPref("P1", true);
            m_primaryController = isRightHanded ? m_rightHandID : m_leftHandID;
            m_secondaryController = isRightHanded ? m_leftHandID : m_rightHandID;
        }

        /// <summary>
        /// Only stops the coroutine; each pulse is sent per call, so there is no queue to clear.
        /// </summary>
        public void CancelHaptics()
        {
            m_activeHaptics = null;
            if (m_activeCoroutine != null)
                m_owner.StopCoroutine(m_activeCoroutine);

        }

        /// <summary>
        /// Type None cancels; with overrideCurrent false, a running request is kept; otherwise the
        /// old request is cancelled before the new coroutine starts.
        /// </summary>
        public void StartHaptics(HapticsData hapticsData, bool overrideCurrent = true)
        {
            if (hapticsData.Type == VibrationType.None)
            {
                CancelHaptics();
                return;
            }

            if (m_activeHaptics != null && overrideCurrent == false) return;
            if (m_activeHaptics != null)
            {
                CancelHaptics();
            }

            m_activeHaptics = hapticsData;

            switch (m_activeHaptics.Type)
            {
                case VibrationType.Continuous:
                {
                    m_activeCoroutine = ContinuousVibration(hapticsData.Controller, hapticsData.Force);
                    break;
                }
                case VibrationType.Timed:
                {
                    m_activeCoroutine = TimedVibration(hapticsData.Controller, hapticsData.Force, hapticsData.Time);
                    break;
                }
                case VibrationType.TimedIncreasing:
                {
                    m_activeCoroutine = TimedIncreasingVibration(hapticsData.Controller, hapticsData.Time, hapticsData.StartLevel, hapticsData.EndLevel);
                    break;
                }
            }

            m_owner.StartCoroutine(m_activeCoroutine);
        }

        /// <summary>
        /// Pulses every frame at a fixed strength until m_activeHaptics becomes null.
        /// </summary>
        public IEnumerator ContinuousVibration(VibrateController controller, VibrationForce vibrationForce)
        {
            ushort strength = ConvertStrength(vibrationForce);
            while (true)
            {
                if (m_activeHaptics == null) break;
                switch (controller)
                {
                    case VibrateController.Primary:
                    {
                        TriggerHapticPulse(m_primaryController, strength);
                        break;
                    }
                    case VibrateController.Secondary:
                    {
                        TriggerHapticPulse(m_secondaryController, strength);
                        break;
                    }
                    case VibrateController.Both:
                    {
                        TriggerHapticPulse(m_primaryController, strength);
                        TriggerHapticPulse(m_secondaryController, strength);
                        break;
                    }
                }
                

                yield return null;
            }
            CancelHaptics();
        }

        public IEnumerator TimedIncreasingVibration(VibrateController controller, float time, int startingLevel, int endingLevel)
        {
            ushort[] convertedStrength = ConvertStrength(startingLevel, endingLevel);

            float timer = time;
            while (timer >= 0)
            {
                timer -= Time.deltaTime;
                // timer counts down from time, so 1 - timer/time rises from 0 to 1 and the
                // strength from 0 to 3999, held between the converted start and end levels. For
                // example, time 1 after 0.25 s gives 999. On the last pass, timer can be just
                // below 0, and the clamp caps the result at the end level.
                ushort strength = (ushort) Mathf.Clamp((int)((1 - timer / time) * 3999), convertedStrength[0], convertedStrength[1]);
                switch (controller)
                {
                    case VibrateController.Primary:
                    {
                        TriggerHapticPulse(m_primaryController, strength);
                        break;
                    }
                    case VibrateController.Secondary:
                    {
                        TriggerHapticPulse(m_secondaryController, strength);
                        break;
                    }
                    case VibrateController.Both:
                    {
                        TriggerHapticPulse(m_primaryController, strength);
                        TriggerHapticPulse(m_secondaryController, strength);
                        break;
                    }
                }
                // One pulse per frame, sent after the frame ends.
                yield return new WaitForEndOfFrame();
            }
            CancelHaptics();
        }

        /// <summary>
        /// Pulses at a fixed strength each frame until time seconds of frame time have been
        /// subtracted, then cancels.
        /// </summary>
        public IEnumerator TimedVibration(VibrateController controller, VibrationForce vibrationForce, float time)
        {
            ushort strength = ConvertStrength(vibrationForce);
            float timer = time;
            while (timer >= 0)
            {
                timer -= Time.deltaTime;
                switch (controller)
                {
                    case VibrateController.Primary:
                    {
                        TriggerHapticPulse(m_primaryController, strength);
                        break;
                    }
                    case VibrateController.Secondary:
                    {
                        TriggerHapticPulse(m_secondaryController, strength);
                        break;
                    }
                    case VibrateController.Both:
                    {
                        TriggerHapticPulse(m_primaryController, strength);
                        TriggerHapticPulse(m_secondaryController, strength);
                        break;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            CancelHaptics();
        }

        /// <summary>
        /// Forces other than the three listed give 0.
        /// </summary>
        private ushort ConvertStrength(VibrationForce vibrationForce)
        {
            switch (vibrationForce)
            {
                case VibrationForce.Light:
                    return m_light;
                case VibrationForce.Medium:
                    return m_medium;
                case VibrationForce.Hard:
                    return m_hard;
            }
            return 0;
        }

        private ushort[] ConvertStrength(int startingLevel, int endingLevel)
        {
            // Scales 0..255 to 0..3999 and truncates; for example, 128 gives 2007 and 255 gives
            // 3999.
            return new[] {(ushort) (startingLevel/255f*3999f), (ushort) (endingLevel/255f*3999f)};
        }

        /// <summary>
        /// Sends the pulse on axis 0, passing the duration as char because that is the parameter
        /// type of the OpenVR binding; nothing is sent without a system.
        /// </summary>
        private void TriggerHapticPulse(uint controller, ushort durationMicroSec = 500)
        {
            if (m_system == null) return;
            m_system.TriggerHapticPulse(controller, 0u, (char)durationMicroSec);
        }
    }
}
