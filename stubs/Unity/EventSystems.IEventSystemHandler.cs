// Stand-in for the Unity engine: UnityEngine.EventSystems.IEventSystemHandler, a UI event handler interface.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
