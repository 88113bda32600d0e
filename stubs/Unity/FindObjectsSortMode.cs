// Stand-in for the Unity engine: the sort option of Object.FindObjectsByType.
namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }
}
