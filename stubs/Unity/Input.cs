// Stand-in for the Unity engine: Input, reading a set of held keys and mouse buttons that a run
// changes with Press/Release (and a mouse position it sets). GetKeyDown/GetKeyUp are true from the
// Press/Release until the end of the next frame (Frames.Step).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void Press(KeyCode key)
        {
            if (s_held.Add(key))
            {
                s_down.Add(key);
            }
        }

        public static void Release(KeyCode key)
        {
            if (s_held.Remove(key))
            {
                s_up.Add(key);
            }
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
        }

        internal static void ReleaseAll()
        {
            s_held.Clear();
            EndFrame();
        }

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

    }
}
