// Stand-in for the Unity engine's AudioSource, AudioClip and AudioListener: hold what they are asked to play; play no sound.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_Length;

        public AudioClip()
        {
        }

        // Seconds; 0 for a placeholder.
        public float length { get { return m_Length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        bool m_Loop;
        bool m_Playing;
        float m_PlayStartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        // Playing from Play until Stop, or until a non-looping clip's length has passed.
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null)
                {
                    return false;
                }
                if (m_Loop)
                {
                    return true;
                }
                return Time.time - m_PlayStartTime < m_Clip.length / Mathf.Max(Mathf.Abs(m_Pitch), 0.0001f);
            }
        }

        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            m_Playing = true;
            m_PlayStartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
