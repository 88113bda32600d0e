// Stand-in for the Unity engine: UnityEngine.EventSystems.BaseEventData, the base of pointer event data.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
