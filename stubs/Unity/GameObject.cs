// Stand-in for the Unity engine: GameObject, a named, layered object with an active flag, a
// Transform and a list of components. AddComponent runs Awake/OnEnable when the object is active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized]
        internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized]
        internal bool m_activeSelf = true;
        [NonSerialized]
        private Transform m_transform;

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            World.Register(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return !m_destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            m_activeSelf = value;
            Lifecycle.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            AddRequired(componentType);
            // Only RectTransform is handled specially, so asking for Transform itself attaches a
            // second Transform here, while Unity refuses it as already present.
            if (componentType == typeof(RectTransform))
            {
                return MakeRect();
            }
            Component c = Attach(componentType);
            Lifecycle.Refresh(c);
            return c;
        }

        private void AddRequired(Type componentType)
        {
            foreach (RequireComponent need in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { need.m_Type0, need.m_Type1, need.m_Type2 })
                {
                    if (t == null)
                    {
                        continue;
                    }
                    if (t == typeof(RectTransform))
                    {
                        MakeRect();
                    }
                    else if (GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        /// Creates a component without running its lifecycle (Instantiate fills it in first).
        internal Component Attach(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            World.Added(c);
            return c;
        }

        /// Turns the plain Transform into a RectTransform in place, as adding one does in Unity.
        internal RectTransform MakeRect()
        {
            RectTransform existing = m_transform as RectTransform;
            if (existing != null)
            {
                return existing;
            }
            RectTransform rect = new RectTransform();
            rect.m_gameObject = this;
            m_transform.MoveInto(rect);
            m_components[m_components.IndexOf(m_transform)] = rect;
            m_transform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in GetComponentsInChildren<T>(includeInactive))
            {
                return t;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(m_transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            GameObject go = t.m_gameObject;
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_components)
            {
                if (c is T x)
                {
                    found.Add(x);
                }
            }
            foreach (Transform child in t.m_children)
            {
                Collect(child, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            for (int i = m_transform.m_children.Count - 1; i >= 0; i--)
            {
                m_transform.m_children[i].m_gameObject.DestroyNow();
            }
            bool wasActive = activeInHierarchy;
            for (int i = m_components.Count - 1; i >= 0; i--)
            {
                Lifecycle.Destroyed(m_components[i], wasActive);
            }
            m_destroyed = true;
            foreach (Component c in m_components)
            {
                c.m_destroyed = true;
                World.Removed(c);
            }
            if (m_transform.m_parent != null)
            {
                m_transform.m_parent.m_children.Remove(m_transform);
                m_transform.m_parent = null;
            }
            World.Unregister(this);
        }
    }
}
