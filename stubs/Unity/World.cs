// Stand-in for the Unity engine: the scene's bookkeeping (not a Unity type): every live
// GameObject, every MonoBehaviour in creation order, and the objects Destroy has queued for the
// end of the frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for bookkeeping that Unity keeps inside the engine; FlushDestroy loops until the
    /// queue is empty, so objects queued during a flush are destroyed in that same flush.
    /// </summary>
    internal static class World
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_doomed = new List<Object>();

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            s_objects.Remove(go);
        }

        internal static GameObject[] Objects()
        {
            return s_objects.ToArray();
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                s_behaviours.Add(mb);
            }
        }

        internal static void Removed(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                s_behaviours.Remove(mb);
            }
        }

        internal static MonoBehaviour[] Behaviours()
        {
            return s_behaviours.ToArray();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!s_doomed.Contains(obj))
            {
                s_doomed.Add(obj);
            }
        }

        internal static void FlushDestroy()
        {
            while (s_doomed.Count > 0)
            {
                Object[] batch = s_doomed.ToArray();
                s_doomed.Clear();
                foreach (Object obj in batch)
                {
                    Object.DestroyImmediate(obj);
                }
            }
        }

        internal static void Reset()
        {
            s_doomed.Clear();
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.transform.m_parent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            foreach (GameObject go in s_objects.ToArray())
            {
                Object.DestroyImmediate(go);
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_doomed.Clear();
        }
    }
}
