// Stand-in for the Unity engine: the base of things a coroutine can yield.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
