// Stand-in for the Unity engine: UnityEngine.UI.RectMask2D, which clips children to its rectangle
// (drawing is a no-op, so it only marks the object).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
