// Stand-in for the Unity engine: UnityEngine.EventSystems.IPointerDownHandler, a UI event handler interface.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
