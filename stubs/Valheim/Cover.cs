// Stand-in for the game: Cover, how sheltered a point is, read by casting rays from it at the
// loaded solid colliders.
using UnityEngine;

public class Cover
{
    private const float RayLength = 30f;

    public static void GetCoverForPoint(Vector3 startPos, out float coverPercentage, out bool underRoof, float offset = 0.5f)
    {
        Vector3 origin = startPos + Vector3.up * offset;
        Collider[] colliders = Object.FindObjectsByType<Collider>(FindObjectsSortMode.None);
        underRoof = Hits(colliders, new Ray(origin, Vector3.up));
        // Straight up plus two rings of eight: one level, one raised halfway.
        int rays = 0;
        int hits = 0;
        foreach (float rise in new[] { 0f, 1f })
        {
            for (int step = 0; step < 8; step++)
            {
                float angle = step * Mathf.PI / 4f;
                Vector3 direction = new Vector3(Mathf.Cos(angle), rise, Mathf.Sin(angle));
                rays++;
                if (Hits(colliders, new Ray(origin, direction)))
                {
                    hits++;
                }
            }
        }
        rays++;
        if (underRoof)
        {
            hits++;
        }
        coverPercentage = (float)hits / rays;
    }

    private static bool Hits(Collider[] colliders, Ray ray)
    {
        foreach (Collider collider in colliders)
        {
            // As with a physics ray, a collider the ray starts inside is not hit.
            if (collider != null && !collider.isTrigger && !collider.bounds.Contains(ray.origin) &&
                collider.Raycast(ray, out RaycastHit hit, RayLength))
            {
                return true;
            }
        }
        return false;
    }
}
