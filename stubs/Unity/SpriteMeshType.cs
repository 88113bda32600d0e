// Stand-in for the Unity engine: the mesh kind of Sprite.Create (held only).
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }
}
