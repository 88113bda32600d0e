// Stand-in for the Unity engine: UnityEngine.EventSystems.IPointerClickHandler, a UI event handler interface.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
