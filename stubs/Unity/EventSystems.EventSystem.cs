// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem, which event data belongs to.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
    }
}
