// Stands in for the Unity engine: Time, Random, coroutines and what they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Time moves a fixed step each frame (Player.Frame), so a run repeats; it starts at 0.</summary>
    public static class Time
    {
        internal const float Step = 0.05f;

        public static float deltaTime
        {
            get { return Step; }
        }

        public static float time
        {
            get { return (float)(Player.FrameCount * (double)Step); }
        }

        public static float realtimeSinceStartup
        {
            get { return time; }
        }
    }

    /// <summary>Random numbers from a fixed seed, so a run repeats.</summary>
    public static class Random
    {
        internal const int Seed = 12345;

        private static System.Random s_random = new System.Random(Seed);

        /// <summary>A whole number from min up to but not including max (min when max is not above it).</summary>
        public static int Range(int min, int max)
        {
            return max > min ? s_random.Next(min, max) : min;
        }

        /// <summary>A number from min to max, both included.</summary>
        public static float Range(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        internal static void Reset()
        {
            s_random = new System.Random(Seed);
        }
    }

    /// <summary>A wait a coroutine yields; it goes on while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>A scene load; it is done at once (the host has one scene), so a coroutine yielding it resumes next frame.</summary>
    public class AsyncOperation
    {
    }

    /// <summary>A running coroutine: a stack of routines (a yielded IEnumerator runs nested) and what it waits on.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private object m_wait;
        private float m_resumeAt;
        private int m_frame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        /// <summary>
        /// Whether the wait is over: at the end of the frame for WaitForEndOfFrame; else in a later frame
        /// than the last step, once the seconds have passed, the awaited coroutine is done or the custom wait ends.
        /// </summary>
        internal bool Ready(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || m_frame == Player.FrameCount)
            {
                return false;
            }
            if (m_wait is WaitForSeconds)
            {
                return Time.time >= m_resumeAt - 1e-4f;
            }
            if (m_wait is Coroutine)
            {
                return ((Coroutine)m_wait).m_done;
            }
            if (m_wait is CustomYieldInstruction)
            {
                return !((CustomYieldInstruction)m_wait).keepWaiting;
            }
            return true;
        }

        /// <summary>Runs the routine on to its next wait; a routine that throws is logged and ends.</summary>
        internal void Step()
        {
            m_frame = Player.FrameCount;
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    m_done = true;
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    m_done = m_stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    m_stack.Push((IEnumerator)current);
                    continue;
                }
                m_wait = current;
                if (current is WaitForSeconds)
                {
                    m_resumeAt = Time.time + ((WaitForSeconds)current).m_seconds;
                }
                return;
            }
        }
    }
}
