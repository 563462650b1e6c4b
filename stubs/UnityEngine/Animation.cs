// Stand-in for the Unity engine's legacy Animation, AnimationState and AnimationClip: clips, states and what is playing; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public sealed class AnimationClip : Object
    {
        float m_Length;
        WrapMode m_WrapMode = WrapMode.Default;

        public AnimationClip()
        {
        }

        // Seconds; 0 for a placeholder.
        public float length { get { return m_Length; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    public sealed class AnimationState
    {
        internal Animation m_Owner;
        internal bool m_Playing;
        internal float m_StartTime;
        string m_Name;
        AnimationClip m_Clip;
        float m_Speed = 1f;
        WrapMode m_WrapMode = WrapMode.Default;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_Owner = owner;
            m_Clip = clip;
            m_Name = name;
        }

        internal AnimationState CopyFor(Animation owner)
        {
            AnimationState copy = new AnimationState(owner, m_Clip, m_Name);
            copy.m_Speed = m_Speed;
            copy.m_WrapMode = m_WrapMode;
            return copy;
        }

        public string name { get { return m_Name; } }
        public AnimationClip clip { get { return m_Clip; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

        public float time
        {
            get { return m_Playing ? (Time.time - m_StartTime) * m_Speed : 0f; }
        }

        // A looping state plays until stopped; any other stops once its clip's length has passed.
        internal bool IsPlayingNow()
        {
            if (!m_Playing)
            {
                return false;
            }
            WrapMode mode = m_WrapMode != WrapMode.Default ? m_WrapMode : (m_Clip != null ? m_Clip.wrapMode : WrapMode.Default);
            if (mode == WrapMode.Default)
            {
                mode = m_Owner.wrapMode;
            }
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
            {
                return true;
            }
            // Unity's clips report their real length, but a clip of length 0 here makes any
            // non-looping state read as stopped straight after Play, so isPlaying is false at
            // once.
            return Mathf.Abs(time) < length;
        }
    }

    public sealed class Animation : Behaviour
    {
        AnimationClip m_Clip;
        WrapMode m_WrapMode = WrapMode.Default;
        List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        // Instantiate shares the state list with the original; each animation then takes copies of its own.
        List<AnimationState> States()
        {
            for (int i = 0; i < m_States.Count; i++)
            {
                if (m_States[i].m_Owner != this)
                {
                    List<AnimationState> own = new List<AnimationState>();
                    foreach (AnimationState s in m_States)
                    {
                        own.Add(s.CopyFor(this));
                    }
                    m_States = own;
                    break;
                }
            }
            if (m_Clip != null && Find(m_States, m_Clip.name) == null)
            {
                m_States.Add(new AnimationState(this, m_Clip, m_Clip.name));
            }
            return m_States;
        }

        static AnimationState Find(List<AnimationState> states, string name)
        {
            foreach (AnimationState s in states)
            {
                if (s.name == name)
                {
                    return s;
                }
            }
            return null;
        }

        public AnimationState this[string name]
        {
            get { return Find(States(), name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            List<AnimationState> states = States();
            AnimationState old = Find(states, newName);
            if (old != null)
            {
                states.Remove(old);
            }
            states.Add(new AnimationState(this, clip, newName));
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = Find(States(), name);
            return s != null ? s.clip : null;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States())
                {
                    if (s.IsPlayingNow())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool Play()
        {
            return m_Clip != null && Play(m_Clip.name, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        // All states share one layer here, so both modes stop the others.
        public bool Play(string animation, PlayMode mode)
        {
            List<AnimationState> states = States();
            AnimationState target = Find(states, animation);
            if (target == null)
            {
                return false;
            }
            foreach (AnimationState s in states)
            {
                s.m_Playing = false;
            }
            target.m_Playing = true;
            target.m_StartTime = Time.time;
            return true;
        }

        /// <summary>
        /// There is no blend here: the target starts at once and the other states stop at once,
        /// whereas Unity fades between them over the fade length, which is 0.3 s by default.
        /// </summary>
        public void CrossFade(string animation)
        {
            Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>
        /// fadeLength is ignored here, whereas Unity blends over it.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation, PlayMode.StopSameLayer);
        }

        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            Play(animation, mode);
        }

        public void Stop()
        {
            foreach (AnimationState s in States())
            {
                s.m_Playing = false;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = Find(States(), name);
            if (s != null)
            {
                s.m_Playing = false;
            }
        }
    }
}
