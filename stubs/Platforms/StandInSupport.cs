// Stand-in for the platform SDKs: shared plumbing (frame hook, device state tables, the machine-derived user).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace StandIns.Platforms
{
    /// <summary>Hooks the platform stand-ins into the engine loop: work queued for the next frame, per-frame samplers, reset.</summary>
    internal static class PlatformLoop
    {
        private static readonly List<Action> s_samplers = new List<Action>();
        private static readonly List<Action> s_resets = new List<Action>();
        private static List<Action> s_queued = new List<Action>();

        static PlatformLoop()
        {
            EngineLoop.FrameStarted += FrameStarted;
            EngineLoop.Resetting += Resetting;
        }

        /// <summary>Runs every frame start, in registration order (device sampling, button callbacks).</summary>
        public static void EachFrame(Action sampler)
        {
            s_samplers.Add(sampler);
        }

        /// <summary>Runs when the engine is reset (clear static state).</summary>
        public static void OnReset(Action reset)
        {
            s_resets.Add(reset);
        }

        /// <summary>Runs once at the start of the next frame (or at the SDK's own callback pump, whichever is first).</summary>
        public static void NextFrame(Action action)
        {
            s_queued.Add(action);
        }

        /// <summary>Delivers what was queued so far; what those deliveries queue waits for the next frame.</summary>
        public static void RunQueued()
        {
            if (s_queued.Count == 0)
            {
                return;
            }

            List<Action> due = s_queued;
            s_queued = new List<Action>();
            for (int i = 0; i < due.Count; i++)
            {
                try
                {
                    due[i]();
                }
                catch
                {
                    // Like the SDK's own pump: a callback that throws stops this pump; the answers after it stay queued.
                    s_queued.InsertRange(0, due.GetRange(i + 1, due.Count - i - 1));
                    throw;
                }
            }
        }

        private static void FrameStarted()
        {
            foreach (Action sampler in s_samplers.ToArray())
            {
                sampler();
            }

            RunQueued();
        }

        private static void Resetting()
        {
            s_queued.Clear();
            foreach (Action reset in s_resets.ToArray())
            {
                reset();
            }
        }
    }

    /// <summary>
    /// State of a device's inputs as a test or the host sets it. Reads see the sample taken at the start of the
    /// current frame; Down/Up compare it with the previous frame's sample.
    /// </summary>
    internal sealed class DeviceTable<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_live = new Dictionary<TKey, TValue>();
        private Dictionary<TKey, TValue> m_frame = new Dictionary<TKey, TValue>();
        private Dictionary<TKey, TValue> m_previous = new Dictionary<TKey, TValue>();

        public DeviceTable()
        {
            PlatformLoop.EachFrame(Sample);
            PlatformLoop.OnReset(Clear);
        }

        /// <summary>This frame's sample and the previous frame's.</summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> Frame { get { return m_frame; } }
        public IEnumerable<KeyValuePair<TKey, TValue>> PreviousFrame { get { return m_previous; } }

        public void Set(TKey key, TValue value)
        {
            m_live[key] = value;
        }

        public TValue Now(TKey key)
        {
            TValue value;
            return m_frame.TryGetValue(key, out value) ? value : default(TValue);
        }

        public TValue Before(TKey key)
        {
            TValue value;
            return m_previous.TryGetValue(key, out value) ? value : default(TValue);
        }

        public bool IsSet(TKey key)
        {
            return !EqualityComparer<TValue>.Default.Equals(Now(key), default(TValue));
        }

        public bool Down(TKey key)
        {
            return IsSet(key) && EqualityComparer<TValue>.Default.Equals(Before(key), default(TValue));
        }

        public bool Up(TKey key)
        {
            return !IsSet(key) && !EqualityComparer<TValue>.Default.Equals(Before(key), default(TValue));
        }

        private void Sample()
        {
            m_previous = m_frame;
            m_frame = new Dictionary<TKey, TValue>(m_live);
        }

        private void Clear()
        {
            m_live.Clear();
            m_frame.Clear();
            m_previous.Clear();
        }
    }

    /// <summary>
    /// The user every sign-in stand-in reports: the machine's user name, and a stable id hashed (FNV-1a 64) from
    /// machine name + user name, so the same account comes back on every run on this machine.
    /// </summary>
    internal static class StandInUser
    {
        public static string Name
        {
            get { return string.IsNullOrEmpty(Environment.UserName) ? "player" : Environment.UserName; }
        }

        public static ulong Id
        {
            get
            {
                ulong hash = 14695981039346656037UL;
                foreach (byte b in Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Name))
                {
                    hash = (hash ^ b) * 1099511628211UL;
                }

                return hash == 0 ? 1UL : hash;
            }
        }
    }
}
