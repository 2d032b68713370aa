// Stands in for the Unity engine: Component, Behaviour and MonoBehaviour (messages by name, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>Fits a memberwise copy to the copied object it now belongs to.</summary>
        internal virtual void ResetCopy(GameObject owner)
        {
            m_gameObject = owner;
            m_destroyed = false;
        }

        /// <summary>Runs the component's last callbacks before it is destroyed.</summary>
        internal virtual void Kill()
        {
        }

        internal override void DestroyNow()
        {
            if (m_destroyed || this is Transform)
            {
                return;
            }
            Kill();
            m_gameObject.m_components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    MonoBehaviour behaviour = this as MonoBehaviour;
                    if (behaviour != null)
                    {
                        behaviour.UpdateState();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A script: the engine calls its Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate,
    /// OnDisable and OnDestroy by name (see Player.Frame).
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        private bool m_awoken;
        private bool m_dying;

        /// <summary>OnEnable has run and OnDisable not since: the behaviour takes part in frames.</summary>
        internal bool m_live;

        internal bool m_startCalled;

        /// <summary>Runs Awake the first time the object is active in the scene, then OnEnable or OnDisable as the flags changed.</summary>
        internal void UpdateState()
        {
            GameObject go = gameObject;
            if (m_dying || m_destroyed || go == null)
            {
                return;
            }
            bool active = go.activeInHierarchy && go.InScene;
            if (active && !m_awoken)
            {
                m_awoken = true;
                Call("Awake");
            }
            bool live = enabled && go.activeInHierarchy && go.InScene && !m_dying && !m_destroyed;
            if (live && !m_live)
            {
                m_live = true;
                Call("OnEnable");
            }
            else if (!live && m_live)
            {
                m_live = false;
                Call("OnDisable");
            }
            if (!go.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }

        internal override void Kill()
        {
            if (m_dying)
            {
                return;
            }
            m_dying = true;
            if (m_live)
            {
                m_live = false;
                Call("OnDisable");
            }
            if (m_awoken)
            {
                Call("OnDestroy");
            }
            StopAllCoroutines();
        }

        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            m_awoken = false;
            m_dying = false;
            m_live = false;
            m_startCalled = false;
        }

        /// <summary>
        /// Calls this behaviour's method of that name taking args (none: a parameterless one), public
        /// or not, if it has one; one that returns an IEnumerator runs as a coroutine. An exception is
        /// logged, as the engine does.
        /// </summary>
        internal bool Call(string methodName, params object[] args)
        {
            MethodInfo method = Find(GetType(), methodName, Type.GetTypeArray(args));
            if (method == null)
            {
                return false;
            }
            try
            {
                IEnumerator routine = method.Invoke(this, args) as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        private static MethodInfo Find(Type type, string methodName, Type[] types)
        {
            string key = type.FullName + ":" + methodName + "(" + string.Join<Type>(",", types) + ")";
            MethodInfo method;
            if (!s_methods.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                }
                s_methods[key] = method;
            }
            return method;
        }

        /// <summary>Runs the routine up to its first yield now, then on from frame to frame (see Player.Frame).</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Player.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in Player.s_coroutines)
            {
                if (coroutine.m_owner == this)
                {
                    coroutine.m_done = true;
                }
            }
        }
    }
}
