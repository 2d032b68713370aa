// Stands in for the Unity engine: Transform (parent and children, paths, local and world position, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Place of an object under its parent; enumerating it yields its children.</summary>
    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition = Vector3.zero;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        /// <summary>Setting the parent keeps the world position, rotation and scale, as in the engine.</summary>
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if ((object)m_parent == (object)value)
                {
                    return;
                }
                Vector3 position = this.position;
                Quaternion rotation = this.rotation;
                Vector3 scale = LossyScale;
                SetLocal(value, m_localPosition, m_localRotation, m_localScale);
                this.position = position;
                m_localRotation = value == null ? rotation : Quaternion.Inverse(value.rotation) * rotation;
                m_localScale = value == null ? scale : Divide(scale, value.LossyScale);
                gameObject.Refresh();
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        /// <summary>
        /// The child at index; under a placeholder, blank children are made up to a missing index.
        /// </summary>
        public Transform GetChild(int index)
        {
            while (gameObject.m_placeholder && index >= m_children.Count)
            {
                MakeChild("Child" + m_children.Count);
            }
            return m_children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        /// <summary>World position: the local positions up the parent chain, scaled and rotated by each parent.</summary>
        public Vector3 position
        {
            get
            {
                if (m_parent == null)
                {
                    return m_localPosition;
                }
                return m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.LossyScale, m_localPosition);
            }
            set
            {
                if (m_parent == null)
                {
                    m_localPosition = value;
                }
                else
                {
                    m_localPosition = Divide(Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position), m_parent.LossyScale);
                }
            }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
        }

        internal Vector3 LossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.LossyScale, m_localScale); }
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        /// <summary>
        /// The child of that name, or the object at the path "a/b/c" below this one; null if there is
        /// none, except under a placeholder, where a missing one is made as a placeholder.
        /// </summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    if (!t.gameObject.m_placeholder)
                    {
                        return null;
                    }
                    next = t.MakeChild(part);
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        /// <summary>Makes a blank placeholder child of that name.</summary>
        internal Transform MakeChild(string name)
        {
            Transform child = new GameObject(name, true, true).transform;
            child.SetLocal(this, Vector3.zero, Quaternion.identity, Vector3.one);
            return child;
        }

        /// <summary>Puts the transform under parent with these local values (no callbacks).</summary>
        internal void SetLocal(Transform parent, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
            m_localPosition = position;
            m_localRotation = rotation;
            m_localScale = scale;
        }
    }
}
