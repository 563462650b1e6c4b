// Stand-in for the Unity engine's ParticleSystem: holds its play and emission state; simulates no particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        // As Unity's: a handle whose settings write through to its particle system.
        public struct EmissionModule
        {
            ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public bool enabled
            {
                get { return m_ParticleSystem.m_EmissionEnabled; }
                set { m_ParticleSystem.m_EmissionEnabled = value; }
            }
        }

        bool m_Playing = true;
        bool m_EmissionEnabled = true;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        // Playing unless stopped (Unity's play-on-awake default).
        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = true;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
            }
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        // No particles are simulated: alive while playing and emitting.
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Playing && ps.m_EmissionEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
        }
    }
}
