// Stand-in for the Unity engine: KeyCode, the keys and the mouse button that are named here (Unity's values).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Comma = 44,
        Period = 46,
        E = 101,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323
    }
}
