// Stand-in for UnityEngine.ParticleSystem: play state and settings kept, no particles are ever emitted.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Color startColor { get; set; }
            public float remainingLifetime { get; set; }
        }

        [Serializable]
        public class MainModule
        {
            public float duration { get; set; } = 5f;
            public float startSize { get; set; } = 1f;
            public float startLifetime { get; set; } = 5f;
            public float startSpeed { get; set; } = 5f;
            public Color startColor { get; set; } = Color.white;
            public int maxParticles { get; set; } = 1000;
            public bool playOnAwake { get; set; } = true;
        }

        [Serializable]
        public class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public float rateOverTime { get; set; } = 10f;
        }

        private MainModule m_main = new MainModule();
        private EmissionModule m_emission = new EmissionModule();
        private bool m_playing;
        private bool m_paused;

        public MainModule main { get { return m_main; } }
        public EmissionModule emission { get { return m_emission; } }
        public bool isPlaying { get { return m_playing; } }
        public bool isPaused { get { return m_paused; } }
        public bool isStopped { get { return !m_playing && !m_paused; } }
        public int particleCount { get { return 0; } }
        public float startSize { get { return m_main.startSize; } set { m_main.startSize = value; } }
        public Color startColor { get { return m_main.startColor; } set { m_main.startColor = value; } }
        public int maxParticles { get { return m_main.maxParticles; } set { m_main.maxParticles = value; } }

        public void Play(bool withChildren = true)
        {
            ForEach(withChildren, ps => { ps.m_playing = true; ps.m_paused = false; });
        }

        public void Stop(bool withChildren = true)
        {
            ForEach(withChildren, ps => { ps.m_playing = false; ps.m_paused = false; });
        }

        public void Pause(bool withChildren = true)
        {
            ForEach(withChildren, ps => { ps.m_paused = ps.m_playing || ps.m_paused; ps.m_playing = false; });
        }

        public void Clear(bool withChildren = true)
        {
        }

        public int GetParticles(Particle[] particles)
        {
            return 0;
        }

        public void SetParticles(Particle[] particles, int size)
        {
        }

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(ps);
            }
        }
    }
}
