// Stand-in for the Unity engine: Physics.OverlapSphere over the live colliders' bounds and layers.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                // Tests the collider's axis-aligned bounds, where Unity tests the collider's
                // actual shape.
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, -1);
        }
    }
}
