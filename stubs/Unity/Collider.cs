// Stand-in for the Unity engine: Collider; its world bounds come from the subclass's box (none
// for the base), and Raycast hits those bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            if (!enabled || !bounds.IntersectRay(ray, out d) || d > maxDistance)
            {
                return false;
            }
            hitInfo.distance = d;
            hitInfo.point = ray.GetPoint(d);
            hitInfo.collider = this;
            hitInfo.normal = -ray.direction;
            return true;
        }
    }
}
