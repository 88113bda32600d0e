// Stand-in for the Unity engine: UnityEngine.UI.MaskableGraphic, a Graphic that masks can clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
