// Stands in for the Unity engine: Animation, Animator, AnimationCurve and ParticleSystem (clips and effects play for a fixed time).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Clips are editor content: a clip is known by its name only.</summary>
    public class AnimationClip : Object
    {
    }

    /// <summary>A clip's play state in an Animation: its time runs with Time while it plays.</summary>
    public class AnimationState
    {
        internal readonly string m_name;
        private float m_time;
        private float m_startedAt;
        internal bool m_playing;

        internal AnimationState(string name)
        {
            m_name = name;
        }

        public float time
        {
            get { return m_playing ? Time.time - m_startedAt : m_time; }
            set
            {
                m_time = value;
                m_startedAt = Time.time - value;
            }
        }

        internal void Play()
        {
            float at = time;
            m_playing = true;
            m_startedAt = Time.time - at;
        }

        internal void Stop()
        {
            m_playing = false;
            m_time = 0f;
        }
    }

    /// <summary>Plays named clips; a clip plays for Animation.ClipLength seconds, then stops.</summary>
    public class Animation : Behaviour
    {
        internal const float ClipLength = 1f;

        private List<AnimationState> m_states = new List<AnimationState>();
        private string m_clip;

        /// <summary>The clip Play() plays.</summary>
        public AnimationClip clip
        {
            set { m_clip = value == null ? null : value.name; }
        }

        /// <summary>
        /// An unknown name adds a new state and returns it, where Unity's indexer gives null for a
        /// clip the component does not hold.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState state in m_states)
                {
                    if (state.m_name == name)
                    {
                        return state;
                    }
                }
                AnimationState added = new AnimationState(name);
                m_states.Add(added);
                return added;
            }
        }

        /// <summary>
        /// Any name gives a new clip of that name, where Unity returns null for a clip the
        /// component does not hold.
        /// </summary>
        public AnimationClip GetClip(string name)
        {
            AnimationClip found = new AnimationClip();
            found.name = name;
            return found;
        }

        /// <summary>Plays the default clip (the one set, else the first known); false if there is none.</summary>
        public bool Play()
        {
            string name = m_clip ?? (m_states.Count > 0 ? m_states[0].m_name : null);
            return name != null && Play(name);
        }

        public bool Play(string name)
        {
            foreach (AnimationState state in m_states)
            {
                if (state.m_name != name)
                {
                    state.Stop();
                }
            }
            this[name].Play();
            // Always true in this stub, where Unity's Play returns false when the component has no
            // clip of that name.
            return true;
        }

        public bool IsPlaying(string name)
        {
            Sample();
            return this[name].m_playing;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_states)
            {
                state.Stop();
            }
        }

        /// <summary>Sets every clip back to its start.</summary>
        public void Rewind()
        {
            foreach (AnimationState state in m_states)
            {
                state.time = 0f;
            }
        }

        /// <summary>Brings the clips up to the current time: a clip played to its end stops.</summary>
        public void Sample()
        {
            foreach (AnimationState state in m_states)
            {
                if (state.m_playing && state.time >= ClipLength)
                {
                    state.Stop();
                }
            }
        }

        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            m_states = new List<AnimationState>();
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_state;

        internal AnimatorStateInfo(string state)
        {
            m_state = state;
        }

        /// <summary>True for the state's name, alone or after its layer ("Base.Idle").</summary>
        public bool IsName(string name)
        {
            return m_state != null && (name == m_state || name.EndsWith("." + m_state));
        }
    }

    /// <summary>Records the state played and the parameters set.</summary>
    public class Animator : Behaviour
    {
        private string m_state;
        private Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public void Play(string stateName)
        {
            m_state = stateName;
        }

        public void Stop()
        {
            m_state = null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_state);
        }

        public void SetBool(string name, bool value)
        {
            m_parameters[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            m_parameters[name] = value;
        }

        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            m_parameters = new Dictionary<string, object>(m_parameters);
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>A curve through its keys, straight between them.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = keys;
        }

        public float Evaluate(float time)
        {
            if (m_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            for (int i = 1; i < m_keys.Length; i++)
            {
                if (time <= m_keys[i].time)
                {
                    Keyframe a = m_keys[i - 1];
                    Keyframe b = m_keys[i];
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
                }
            }
            return m_keys[m_keys.Length - 1].value;
        }
    }

    /// <summary>An effect: once played it runs for ParticleSystem.Duration seconds, then is stopped.</summary>
    public class ParticleSystem : Component
    {
        internal const float Duration = 1f;

        private bool m_playing;
        private float m_startedAt;
        private bool m_emitting = true;
        private MinMaxCurve m_rate;

        public float startSize { get; set; } = 1f;

        public float startSpeed { get; set; } = 5f;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public bool isStopped
        {
            get { return !m_playing || Time.time - m_startedAt >= Duration; }
        }

        public void Play()
        {
            Play(true);
        }

        /// <summary>Plays this effect and, with withChildren, the effects under it.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.m_playing = true;
                system.m_startedAt = Time.time;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>Stops this effect and, with withChildren, the effects under it.</summary>
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.m_playing = false;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled
            {
                set { m_system.m_emitting = value; }
            }

            public MinMaxCurve rate
            {
                set { m_system.m_rate = value; }
            }
        }

        public struct MinMaxCurve
        {
            private readonly float m_constant;

            public MinMaxCurve(float constant)
            {
                m_constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }
    }
}
