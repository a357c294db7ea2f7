// Stand-in for UnityEngine audio: AudioSource, AudioClip, AudioListener and UnityEngine.Audio mixers. No sound is made;
// a source with a clip reports isPlaying from Play until Stop/Pause or, unless looping, until its clip's length has passed.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Settable here and 1 s by default; Unity's length is read-only and comes from the clip's
        /// data.
        /// </summary>
        public float length { get; set; } = 1f;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool m_playing;
        private bool m_paused;
        private float m_startedAt;
        private float m_offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playing until stopped or paused; a one-shot ends once its clip has played through.
        public bool isPlaying
        {
            get
            {
                if (m_playing && !loop && clip != null && Math.Abs(pitch) > 0f && time >= clip.length)
                {
                    m_playing = false;
                }
                return m_playing;
            }
        }

        public float time
        {
            get
            {
                float elapsed = m_playing ? (Time.time - m_startedAt) * Math.Abs(pitch) : 0f;
                return m_offset + elapsed;
            }
            set
            {
                m_offset = value;
                m_startedAt = Time.time;
            }
        }

        public void Play()
        {
            m_playing = clip != null;
            m_paused = false;
            m_offset = 0f;
            m_startedAt = Time.time;
        }

        /// <summary>
        /// Empty body, so isPlaying stays false, whereas Unity reports isPlaying while a one-shot
        /// plays.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_offset = 0f;
        }

        public void Pause()
        {
            if (m_playing)
            {
                m_offset = time;
                m_playing = false;
                m_paused = true;
            }
        }

        public void UnPause()
        {
            if (m_paused)
            {
                m_paused = false;
                m_playing = true;
                m_startedAt = Time.time;
            }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and gives true; Unity returns false for a name that is not an exposed
        /// parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_values.TryGetValue(name, out value);
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
