// Stand-in for the Unity engine: UnityEngine.EventSystems.IScrollHandler, a UI event handler interface.
namespace UnityEngine.EventSystems
{
    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
