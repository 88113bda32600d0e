// Stand-in for the Unity engine: whether object searches include inactive objects.
namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }
}
