// Stand-in for the Unity engine: what Object.Instantiate does (not a Unity type). The GameObject
// tree is rebuilt with new components whose fields are copied by reflection; references to
// objects inside the copied tree are pointed at their copies. Copied: fields of the stand-ins'
// classes, and the public fields of other classes (as Unity serializes them); lists, arrays and
// [Serializable] classes are copied deeply. Left at the new component's own defaults:
// [NonSerialized] fields, delegates and other System collections (as Unity does not serialize them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Keep = new object();

        private sealed class ByReference : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> pose)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component comp)
            {
                source = comp.gameObject;
            }
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(new ByReference());
            List<KeyValuePair<Object, Object>> pairs = new List<KeyValuePair<Object, Object>>();
            GameObject root = Build(source, null, map, pairs);
            foreach (KeyValuePair<Object, Object> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            root.name = source.name + "(Clone)";

            Transform rt = root.transform;
            if (parent != null)
            {
                rt.m_parent = parent;
                parent.m_children.Add(rt);
            }
            if (pose != null)
            {
                rt.position = pose.Item1;
                rt.rotation = pose.Item2;
            }
            else if (parent == null || worldPositionStays)
            {
                rt.position = source.transform.position;
                rt.rotation = source.transform.rotation;
            }
            Lifecycle.RefreshTree(root);
            return (Object)map[original];
        }

        private static GameObject Build(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Object, Object>> pairs)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform);
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            pairs.Add(new KeyValuePair<Object, Object>(source, go));
            foreach (Component c in source.m_components)
            {
                Component copy = c is Transform ? go.transform : go.Attach(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Object, Object>(c, copy));
            }
            if (parent != null)
            {
                go.transform.m_parent = parent;
                parent.m_children.Add(go.transform);
            }
            foreach (Transform child in source.transform.m_children)
            {
                Build(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        private static bool FromStandIns(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool all = FromStandIns(t) || t.IsSerializable && !typeof(Object).IsAssignableFrom(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields marked [SerializeField] on other classes are skipped here,
                    // while Unity's Instantiate copies them.
                    if (f.IsNotSerialized || (!all && (!f.IsPublic || f.IsInitOnly)))
                    {
                        continue;
                    }
                    object value = CopyValue(f.GetValue(source), map);
                    if (value != Keep)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        /// A new instance with its constructor's defaults where it has a parameterless constructor.
        private static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return FormatterServices.GetUninitializedObject(type);
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (value is Delegate)
            {
                return Keep;
            }
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    object element = CopyValue(array.GetValue(i), map);
                    copy.SetValue(element == Keep ? null : element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0]))
                {
                    return Keep;
                }
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object element in (IList)value)
                {
                    object e = CopyValue(element, map);
                    copy.Add(e == Keep ? null : e);
                }
                return copy;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return Keep;
            }
            if (!type.IsSerializable && !FromStandIns(type))
            {
                return value;
            }
            object clone = NewInstance(type);
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
