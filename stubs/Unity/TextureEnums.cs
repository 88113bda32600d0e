// Stand-in for the Unity engine: the texture option enums (TextureFormat, FilterMode,
// TextureWrapMode, RenderTextureFormat); held only.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }
}
