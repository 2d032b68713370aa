// Stands in for the Unity engine: UnityEngine.Object (names, null-equality of destroyed objects, Instantiate, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;

        /// <summary>Set once the object is destroyed; it then compares equal to null, as in the engine.</summary>
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if ((object)o == null && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // This stub uses the short type name. Unity's ToString shows the full type name, such
            // as UnityEngine.GameObject.
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// Copies a GameObject with its whole hierarchy and components (or the hierarchy of a
        /// component, returning the copy's matching component); the copy is put in the scene.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (source == null)
            {
                // An object that is neither a GameObject nor a component is copied field by field
                // and keeps its name in this stub. Unity adds "(Clone)" to the name of any
                // instantiated copy.
                return (Object)original.MemberwiseClone();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component component = pair.Value as Component;
                if (component != null)
                {
                    Repoint(component, map);
                }
            }
            root.Refresh();
            return map[original];
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.activeSelf, source.m_placeholder);
            map[source] = copy;
            Transform from = source.transform;
            Transform to = copy.transform;
            map[from] = to;
            to.SetLocal(parent, from.localPosition, from.localRotation, from.localScale);
            foreach (Component component in source.m_components)
            {
                if (!(component is Transform) && !component.m_destroyed)
                {
                    // This stub copies every field, including private fields that aren't
                    // serialized, and Repoint then fixes them up. Unity copies a component through
                    // serialization, so fields it doesn't serialize start at their default values
                    // in the copy.
                    Component clone = (Component)component.MemberwiseClone();
                    clone.ResetCopy(copy);
                    copy.m_components.Add(clone);
                    map[component] = clone;
                }
            }
            foreach (Transform child in from.m_children)
            {
                CopyTree(child.gameObject, to, map);
            }
            return copy;
        }

        /// <summary>
        /// A memberwise copy shares its lists with the original: give the copy its own lists and arrays,
        /// point references into the copied hierarchy at the copies, and drop delegates (the engine
        /// doesn't copy them).
        /// </summary>
        private static void Repoint(Component component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                if (type.Assembly == typeof(Object).Assembly && type.Namespace == "UnityEngine")
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    if (value is Delegate)
                    {
                        field.SetValue(component, null);
                    }
                    else if (value is Object)
                    {
                        field.SetValue(component, Mapped(value, map));
                    }
                    else if (value is Array)
                    {
                        Array array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                        {
                            array.SetValue(Mapped(array.GetValue(i), map), i);
                        }
                        field.SetValue(component, array);
                    }
                    else if (value is IList && value.GetType().IsGenericType)
                    {
                        IList list = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in (IList)value)
                        {
                            list.Add(Mapped(item, map));
                        }
                        field.SetValue(component, list);
                    }
                }
            }
        }

        private static object Mapped(object value, Dictionary<Object, Object> map)
        {
            Object copy;
            Object key = value as Object;
            if ((object)key != null && map.TryGetValue(key, out copy))
            {
                return copy;
            }
            return value;
        }

        /// <summary>Destroys the object at the end of the frame (OnDisable, then OnDestroy).</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Player.s_pendingDestroy.Add(obj);
            }
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }
    }
}
