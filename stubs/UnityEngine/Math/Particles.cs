// Stand-in for UnityEngine.ParticleSystem: play state and settings kept, no particles are ever emitted.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public float rotation { get; set; }
        }

        [Serializable]
        public class MainModule
        {
            public float startSize { get; set; } = 1f;
            public int maxParticles { get; set; } = 1000;
        }

        private MainModule m_main = new MainModule();
        private bool m_playing;
        private bool m_paused;

        public MainModule main { get { return m_main; } }
        public float startSize { get { return m_main.startSize; } set { m_main.startSize = value; } }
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

        /// <summary>
        /// Clears nothing here, unlike Unity, which removes the live particles.
        /// </summary>
        public void Clear(bool withChildren = true)
        {
        }

        /// <summary>
        /// Always 0 with the array untouched here; Unity copies the live particles in and returns
        /// their count.
        /// </summary>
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
