// Stand-in for BepInEx: IInputSystem, the input reader behind UnityInput.Current.
using UnityEngine;

namespace BepInEx
{
    public interface IInputSystem
    {
        Vector3 mousePosition { get; }

        bool GetKey(KeyCode key);

        bool GetKeyDown(KeyCode key);

        bool GetMouseButton(int button);
    }
}
