// Stand-in for the Unity engine: UnityEngine.Rendering.ShadowCastingMode (held only).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
