// Stands in for the Unity engine: GameObject (components, active flags, Find, SendMessage) and blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        /// <summary>The components; the Transform is always the first.</summary>
        internal readonly List<Component> m_components = new List<Component>();

        private bool m_active;

        /// <summary>Set on the root of a loaded prefab: it and everything under it are no part of the scene.</summary>
        internal bool m_asset;

        /// <summary>
        /// A blank placeholder (a prefab or scene object that isn't shipped): children asked for by name
        /// and components asked for by type are made on first ask.
        /// </summary>
        internal bool m_placeholder;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, false)
        {
        }

        internal GameObject(string name, bool active, bool placeholder)
        {
            this.name = name;
            m_active = active;
            m_placeholder = placeholder;
            Transform transform = new Transform();
            transform.m_gameObject = this;
            m_components.Add(transform);
            Player.s_objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)m_components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return m_active && !m_destroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>True when the object's root is a scene object (not a loaded prefab) and it is alive.</summary>
        internal bool InScene
        {
            get
            {
                Transform root = transform;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                return !m_destroyed && !root.gameObject.m_asset;
            }
        }

        public void SetActive(bool value)
        {
            if (m_active != value)
            {
                m_active = value;
                Refresh();
            }
        }

        /// <summary>Brings the behaviours of this object and those under it up to date with the active flags (Awake, OnEnable, OnDisable).</summary>
        internal void Refresh()
        {
            foreach (Component component in m_components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    behaviour.UpdateState();
                }
            }
            foreach (Transform child in transform.m_children.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.UpdateState();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
            {
                if (!component.m_destroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return MakeForPlaceholder(type);
        }

        /// <summary>On a placeholder, a concrete component type asked for is added; else null.</summary>
        private Component MakeForPlaceholder(Type type)
        {
            if (m_placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return AddComponent(type);
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(found, false, false);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(found, true, false);
            if (found.Count > 0)
            {
                return found[0];
            }
            return (T)(object)MakeForPlaceholder(typeof(T));
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, true, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool children, bool includeInactive)
        {
            if (children && !includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in m_components)
            {
                if (!component.m_destroyed && component is T)
                {
                    found.Add((T)(object)component);
                }
            }
            if (children)
            {
                foreach (Transform child in transform.m_children)
                {
                    child.gameObject.Collect(found, true, includeInactive);
                }
            }
        }

        /// <summary>
        /// Finds an active scene object by name, or by a path "a/b/c" (from a root when it starts with '/').
        /// One that nothing has made is made as a blank placeholder, below the longest part of the
        /// path that is found (or as a new root).
        /// </summary>
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            int known = parts.Length;
            Transform at = null;
            while (known > 0 && (at = FindPath(parts, known, rooted)) == null)
            {
                known--;
            }
            if (at == null)
            {
                at = new GameObject(parts[0], true, true).transform;
                known = 1;
            }
            for (int i = known; i < parts.Length; i++)
            {
                at = at.Find(parts[i]) ?? at.MakeChild(parts[i]);
            }
            return at.gameObject;
        }

        /// <summary>The first active scene object at the path made of the first count parts.</summary>
        private static Transform FindPath(string[] parts, int count, bool rooted)
        {
            foreach (GameObject go in Player.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.transform;
                int i = count - 1;
                while (i >= 0 && t != null && t.name == parts[i])
                {
                    t = t.parent;
                    i--;
                }
                if (i < 0 && (!rooted || t == null))
                {
                    return go.transform;
                }
            }
            return null;
        }

        /// <summary>Calls the method of that name on every behaviour of this active object.</summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>Calls the method of that name taking value (if not null) on every behaviour of this active object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            object[] args = value == null ? new object[0] : new object[] { value };
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component component in m_components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && !behaviour.m_destroyed && behaviour.Call(methodName, args))
                    {
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }

        /// <summary>Destroys the object, everything under it and their components (OnDisable, OnDestroy).</summary>
        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            foreach (Component component in m_components.ToArray())
            {
                component.Kill();
            }
            foreach (Transform child in transform.m_children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            Transform parent = transform.parent;
            if (parent != null)
            {
                parent.m_children.Remove(transform);
            }
            foreach (Component component in m_components)
            {
                component.m_destroyed = true;
            }
            base.DestroyNow();
            Player.s_objects.Remove(this);
        }
    }
}
