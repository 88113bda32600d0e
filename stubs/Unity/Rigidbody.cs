// Stand-in for the Unity engine: Rigidbody, the physics body that colliders below it belong to.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
    }
}
