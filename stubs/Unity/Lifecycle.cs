// Stand-in for the Unity engine: calls the message methods of behaviours (Awake, OnEnable,
// OnDisable, OnDestroy, Start, Update, LateUpdate) by name, as the engine does. Not a Unity type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (!s_methods.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_methods[type] = byName;
            }
            if (!byName.TryGetValue(name, out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                byName[name] = found;
            }
            return found;
        }

        /// Calls a message method if the behaviour has one; exceptions are logged, as in Unity.
        internal static void Call(Behaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(b, null);
                if (result is IEnumerator routine && b is MonoBehaviour mb && name == "Start")
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// Brings a behaviour's Awake/OnEnable/OnDisable state in line with its flags.
        internal static void Refresh(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.m_destroyed)
            {
                return;
            }
            GameObject go = b.gameObject;
            if (go.activeInHierarchy && !b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
            }
            bool on = !b.m_destroyed && go.activeInHierarchy && b.enabled;
            if (on && !b.m_on)
            {
                b.m_on = true;
                Call(b, "OnEnable");
            }
            else if (!on && b.m_on)
            {
                b.m_on = false;
                Call(b, "OnDisable");
            }
            if (!go.activeInHierarchy && b is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            List<Component> all = new List<Component>();
            Gather(root.transform, all);
            foreach (Component c in all)
            {
                Refresh(c);
            }
        }

        private static void Gather(Transform t, List<Component> all)
        {
            all.AddRange(t.gameObject.m_components);
            foreach (Transform child in t.m_children.ToArray())
            {
                Gather(child, all);
            }
        }

        internal static void Destroyed(Component c, bool wasActive)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.m_destroyed)
            {
                return;
            }
            if (b.m_on)
            {
                b.m_on = false;
                Call(b, "OnDisable");
            }
            if (b.m_awoken)
            {
                Call(b, "OnDestroy");
            }
            if (b is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
        }
    }
}
