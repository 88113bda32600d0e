/*
 * Finds the crafting stations that make up the base at a point. Each station with an area marker
 * becomes a circle of its build range on the ground plane, and At keeps the circles that contain
 * the point, plus every circle that overlaps them, hop after hop. Covers tells whether any given
 * station's circle contains a point.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    static class Base
    {
        /// <summary>
        /// Reads the game's private static list of every crafting station.
        /// </summary>
        private static readonly AccessTools.FieldRef<List<CraftingStation>> Benches = AccessTools.StaticFieldRefAccess<List<CraftingStation>>(AccessTools.Field(typeof(CraftingStation), "m_allStations"));

        public static List<CraftingStation> At(Vector3 point)
        {
            // Only stations that exist and have an area marker count, and indexes from Connected
            // map back into this list.
            List<CraftingStation> all = Benches().Where(bench => bench != null && bench.m_areaMarker != null).ToList();
            return Connected(all.Select(Circle).ToList(), point.x, point.z).Select(index => all[index]).ToList();
        }

        public static bool Covers(List<CraftingStation> benches, Vector3 point)
        {
            return benches.Any(bench => Reaches(Circle(bench), point.x, point.z, 0f));
        }

        static float[] Circle(CraftingStation bench)
        {
            Vector3 at = bench.transform.position;
            // Height is ignored: a circle is centre x, centre z and build range.
            return new[] { at.x, at.z, bench.GetStationBuildRange() };
        }

        /// <summary>
        ///     Whether the given point lies within the circle, widened by
        ///     @radius.
        /// </summary>
        static bool Reaches(float[] circle, float x, float z, float radius)
        {
            float x1 = circle[0] - x;
            float z1 = circle[1] - z;
            float range = circle[2] + radius;
            // Compares squared distances, so no root is taken. A point exactly on the edge is
            // outside.
            return x1 * x1 + z1 * z1 < range * range;
        }

        /// <summary>
        ///     The circles that belong to one base: the ones that touch this
        ///     point and the ones that reach each other, however many hops.
        /// </summary>
        internal static List<int> Connected(List<float[]> circles, float x, float z)
        {
            // found grows while the loop walks it, and the for loop reads Count on every pass, so
            // it works as a breadth-first search.
            List<int> found = Enumerable.Range(0, circles.Count).Where(i => Reaches(circles[i], x, z, 0f)).ToList();
            for (int next = 0; next < found.Count; next++)
            {
                float[] from = circles[found[next]];
                // Passing the other circle's radius tests overlap: centres 30 apart with ranges 20
                // and 15 connect, since 30 < 35. The Contains check stops an index from being
                // added twice, so the loop ends.
                found.AddRange(Enumerable.Range(0, circles.Count).Where(i => !found.Contains(i) && Reaches(circles[i], from[0], from[1], from[2])));
            }
            return found;
        }
    }
}
