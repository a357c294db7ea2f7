/*
 * Plays HapticsData through OVRHaptics channels by queuing short prebuilt clips from a coroutine
 * run on the owner MonoBehaviour. InitializeHaptics must be called first to build the clips and
 * store the owner. StartHaptics picks the primary and secondary channels from the saved handedness
 * preference and either cancels or keeps the current request, depending on overrideCurrent. It
 * then starts one coroutine per request; CancelHaptics clears both channels and stops that
 * coroutine.
 */
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.WandsInput.Haptics
{
    public class RiftTouchHapticsController : IPlatformHaptics
    {
        /// <summary>
        /// Three fixed-force clips plus 256 ramp clips, one per amplitude, all built once in
        /// InitializeHaptics.
        /// </summary>
        private OVRHapticsClip m_clipLight;

        private OVRHapticsClip m_clipMedium;

        private OVRHapticsClip m_clipHard;

        private OVRHapticsClip[] m_clipIncreasing;

        private OVRHaptics.OVRHapticsChannel m_primaryChannel;

        private OVRHaptics.OVRHapticsChannel m_secondaryChannel;

        /// <summary>
        /// The request being played; null means idle, which also ends ContinuousVibration's loop.
        /// </summary>
        private HapticsData m_activeHaptics;

        private bool m_hapticsActive;

        /// <summary>
        /// Kept so that CancelHaptics can stop the coroutine StartHaptics launched.
        /// </summary>
        private IEnumerator m_activeCoroutine;

        private MonoBehaviour m_owner;

        public void InitializeHaptics(MonoBehaviour owner)
        {
            m_owner = owner;
            int samplesCount = 10;
            m_clipLight = new OVRHapticsClip(samplesCount);
            m_clipMedium = new OVRHapticsClip(samplesCount);
            m_clipHard = new OVRHapticsClip(samplesCount);
            m_clipIncreasing = new OVRHapticsClip[256];

            // Every odd sample carries the amplitude and every even one is zero; for example, the
            // light clip is 0,32,0,32,... over 10 samples.
            for (int i = 0; i < samplesCount; i++)
            {
                m_clipLight.Samples[i] = i % 2 == 0 ? (byte)0 : (byte)32;
                m_clipMedium.Samples[i] = i % 2 == 0 ? (byte)0 : (byte)128;
                m_clipHard.Samples[i] = i % 2 == 0 ? (byte)0 : (byte)255;
            }

            // The samples were written straight into the buffer, so each clip is rebuilt from that
            // buffer with its full length as the sample count.
            m_clipLight = new OVRHapticsClip(m_clipLight.Samples, m_clipLight.Samples.Length);
            m_clipMedium = new OVRHapticsClip(m_clipMedium.Samples, m_clipMedium.Samples.Length);
            m_clipHard = new OVRHapticsClip(m_clipHard.Samples, m_clipHard.Samples.Length);

            samplesCount = 4;
            // Clip i holds 0,i,0,i, so any level from 0 to 255 indexes the clip of that amplitude.
            for (int i = 0; i < 256; i++)
            {
                m_clipIncreasing[i] = new OVRHapticsClip(samplesCount);

                for (int c = 0; c < samplesCount; c++)
                {
                    m_clipIncreasing[i].Samples[c] = c % 2 == 0 ? (byte)0 : (byte)i;
                }

                m_clipIncreasing[i] = new OVRHapticsClip(m_clipIncreasing[i].Samples,
                    m_clipIncreasing[i].Samples.Length);
            }
        }

        /// <summary>
        /// Type None only cancels. With a request active and overrideCurrent false, the new one is
        /// ignored; otherwise the old one is cancelled first, so only one coroutine drives the
        /// channels.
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
            // Channels are picked again on every start, so a changed handedness preference applies
            // to the next request.
            UpdateChannels();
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
        /// Clears both hand channels, not only the ones in use, and stops the stored coroutine.
        /// </summary>
        public void CancelHaptics()
        {
            m_activeHaptics = null;
            OVRHaptics.RightChannel.Clear();
            OVRHaptics.LeftChannel.Clear();
            if (m_activeCoroutine != null)
                m_owner.StopCoroutine(m_activeCoroutine);
        }

        /// <summary>
        /// Queues one clip per frame on the chosen channels until m_activeHaptics becomes null.
        /// </summary>
        public IEnumerator ContinuousVibration(VibrateController controller, VibrationForce vibrationForce)
        {
            while (true)
            {
                if (m_activeHaptics == null) break;
                switch (controller)
                {
                    case VibrateController.Primary:
                    {
                        AddClipToQueue(m_primaryChannel, vibrationForce);
                        break;
                    }
                    case VibrateController.Secondary:
                    {
                        AddClipToQueue(m_secondaryChannel, vibrationForce);
                        break;
                    }
                    case VibrateController.Both:
                    {
                        AddClipToQueue(m_primaryChannel, vibrationForce);
                        AddClipToQueue(m_secondaryChannel, vibrationForce);
                        break;
                    }
                }

                yield return null;
            }

            CancelHaptics();
        }

        /// <summary>
        /// Steps timer by Time.deltaTime and queues one clip per step; for example, time 0.5 with
        /// deltaTime 0.02 gives about 26 clips. It then waits time seconds before cancelling.
        /// </summary>
        public IEnumerator TimedVibration(VibrateController controller, VibrationForce vibrationForce, float time)
        {
            for (float timer = 0; timer <= time; timer += Time.deltaTime)
            {
                switch (controller)
                {
                    case VibrateController.Primary:
                    {
                        AddClipToQueue(m_primaryChannel, vibrationForce);
                        break;
                    }
                    case VibrateController.Secondary:
                    {
                        AddClipToQueue(m_secondaryChannel, vibrationForce);
                        break;
                    }
                    case VibrateController.Both:
                    {
                        AddClipToQueue(m_primaryChannel, vibrationForce);
                        AddClipToQueue(m_secondaryChannel, vibrationForce);
                        break;
                    }
                }
            }

            yield return new WaitForSeconds(time);
            CancelHaptics();
        }

        public IEnumerator TimedIncreasingVibration(VibrateController controller, float time, int startingLevel,
            int endingLevel)
        {
            for (float timer = 0; timer <= time; timer += Time.deltaTime)
            {
                // The level rises from 0 to 255 over time and is held within
                // startingLevel..endingLevel. With time 2, timer 1 gives 127, while timer 0.2
                // gives 25, which a start level of 50 raises to 50.
                int level = Mathf.Clamp((int) (timer/time * 255), startingLevel, endingLevel);
                switch (controller)
                {
                    case VibrateController.Primary:
                    {
                        m_primaryChannel.Queue(m_clipIncreasing[level]);
                        break;
                    }
                    case VibrateController.Secondary:
                    {
                        m_secondaryChannel.Queue(m_clipIncreasing[level]);
                        break;
                    }
                    case VibrateController.Both:
                    {
                        m_primaryChannel.Mix(m_clipIncreasing[level]);
                        m_secondaryChannel.Queue(m_clipIncreasing[level]);
                        break;
                    }
                }
            }

            yield return new WaitForSeconds(time);
            CancelHaptics();
        }

        private void UpdateChannels()
        {
            // Reads the saved boolean preference, default true, as right-handedness; the primary
            // channel is that hand's channel.
            bool isRightHanded = WandsSave.GetBoolPref("P1", true);
            m_primaryChannel = isRightHanded ? OVRHaptics.RightChannel : OVRHaptics.LeftChannel;
            m_secondaryChannel = isRightHanded ? OVRHaptics.LeftChannel : OVRHaptics.RightChannel;
        }

        /// <summary>
        /// Forces other than Light, Medium and Hard queue nothing.
        /// </summary>
        private void AddClipToQueue(OVRHaptics.OVRHapticsChannel channel, VibrationForce vibrationForce)
        {
            switch (vibrationForce)
            {
                case VibrationForce.Light:
                {
                    channel.Queue(m_clipLight);
                    break;
                }
                case VibrationForce.Medium:
                {
                    channel.Queue(m_clipMedium);
                    break;
                }
                case VibrationForce.Hard:
                {
                    channel.Queue(m_clipHard);
                    break;
                }
            }
        }
    }
}
