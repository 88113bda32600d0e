// Stand-in for the Unity engine: UnityEngine.Object, the base of engine objects, with Unity's
// null comparison (a destroyed object equals null), Destroy (at the end of the frame),
// DestroyImmediate and Instantiate (clones a GameObject tree with its components).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId = 1;

        [NonSerialized]
        internal bool m_destroyed;
        [NonSerialized]
        private int m_id = s_nextId++;
        private string m_name = "";

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && (object)o == null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_id;
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a);
            bool bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        /// Destroys the object at the end of the current frame (Frames.Step), as Unity does.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                World.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }

        /// <summary>
        /// Does nothing here, where Unity moves the object to a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, Tuple.Create(position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, Tuple.Create(position, rotation));
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, null);
        }

        /// Copy of an object that is not part of a GameObject tree (a material, texture, mesh...).
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_id = s_nextId++;
            copy.m_destroyed = false;
            return copy;
        }

        /// Components of type T on active objects (inactive objects are left out, as in Unity).
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored and results come in the world's object order, where Unity's
            // InstanceID mode sorts them by instance id.
            List<T> found = new List<T>();
            foreach (GameObject go in World.Objects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T asGo)
                {
                    found.Add(asGo);
                }
                foreach (Component c in go.m_components)
                {
                    if (c is T t && !IsNull(c))
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
