// Stand-in for the Unity engine: UnityEngine.EventSystems.IEndDragHandler, a UI event handler interface.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
