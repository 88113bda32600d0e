// Stand-in for the Unity engine: UnityEngine.UI.GraphicRaycaster, which lets a canvas take pointer
// hits; there is no raycasting here, so it only marks the canvas.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
