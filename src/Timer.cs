global using UtilityScipts;

using System;
using System.Collections.Generic;
using UnityEngine;

namespace UtilityScipts
{
    /// <summary>
    /// Clocks and delayed calls. Delayed calls run on the main thread from the Update of a hidden
    /// object, which is made on first use and again if the scene was torn down.
    /// </summary>
    public class Timer
    {
        private class DelayFunc
        {
            public float time;
            public Func<bool> condition;
            public Action action;
        }

        /// <summary>
        /// Ticks the timer once a frame.
        /// </summary>
        private class Driver : MonoBehaviour
        {
            private void Update()
            {
                Timer.Tick();
            }
        }

        private static List<DelayFunc> s_funcs = new List<DelayFunc>();
        private static Driver s_driver;
        private static float s_gameTime;

        /// <summary>
        /// Runs action once, delay seconds of real time from now.
        /// </summary>
        public static void AddDelayFunc(float delay, Action action)
        {
            CheckDriver();
            DelayFunc func = new DelayFunc();
            func.time = GetSysTimeSinceStartUp() + delay;
            func.action = action;
            s_funcs.Add(func);
        }

        /// <summary>
        /// Runs action once, on the first frame condition returns true.
        /// </summary>
        public static void AddDelayFunc(Func<bool> condition, Action action)
        {
            CheckDriver();
            DelayFunc func = new DelayFunc();
            func.condition = condition;
            func.action = action;
            s_funcs.Add(func);
        }

        /// <summary>
        /// Real seconds since the app started.
        /// </summary>
        public static float GetSysTimeSinceStartUp()
        {
            return Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Game seconds: the sum of the frames' deltaTime, so it stands still while time is scaled
        /// to zero.
        /// </summary>
        public static float GetGameTimeSinceStartUp()
        {
            CheckDriver();
            return s_gameTime;
        }

        /// <summary>
        /// Real milliseconds since the app started.
        /// </summary>
        public static long millisecondNow()
        {
            return (long)(Time.realtimeSinceStartup * 1000f);
        }

        /// <summary>
        /// Calls left from a scene that was torn down are dropped with it.
        /// </summary>
        private static void CheckDriver()
        {
            if (s_driver == null)
            {
                s_funcs.Clear();
                GameObject go = new GameObject();
                go.name = "Timer";
                s_driver = go.AddComponent<Driver>();
            }
        }

        private static void Tick()
        {
            s_gameTime += Time.deltaTime;
            float now = GetSysTimeSinceStartUp();
            // Calls added while others run wait for the next frame.
            foreach (DelayFunc func in s_funcs.ToArray())
            {
                bool ready = func.condition != null ? func.condition() : now >= func.time;
                if (ready && s_funcs.Remove(func))
                {
                    func.action();
                }
            }
        }
    }
}
