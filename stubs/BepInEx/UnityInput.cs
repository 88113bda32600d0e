// Stand-in for BepInEx: UnityInput.Current, BepInEx's input reader, here passing every call to
// the engine stand-in's Input.
using UnityEngine;

namespace BepInEx
{
    public static class UnityInput
    {
        public static IInputSystem Current { get; } = new LegacyInputSystem();

        private sealed class LegacyInputSystem : IInputSystem
        {
            public Vector3 mousePosition
            {
                get { return Input.mousePosition; }
            }

            public bool GetKey(KeyCode key)
            {
                return Input.GetKey(key);
            }

            public bool GetKeyDown(KeyCode key)
            {
                return Input.GetKeyDown(key);
            }

            public bool GetMouseButton(int button)
            {
                return Input.GetMouseButton(button);
            }
        }
    }
}
