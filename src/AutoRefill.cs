/*
 * Every five seconds, while the setting is on and a local player exists, gathers the chests around
 * the player for refilling and hands them to each loaded station to top up.
 */
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // Tops up the loaded stations from the chests around the player.
    internal static class AutoRefill
    {
        private const float Interval = 5f;
        /// <summary>
        /// The first pass waits until 2.5 seconds of game time.
        /// </summary>
        private static float _next = 2.5f;

        public static void Update()
        {
            Player player = Player.m_localPlayer;
            if (Time.time < _next || player == null || !TimsPlugin.AutoRefill.Value)
            {
                return;
            }
            _next = Time.time + Interval;
            Surroundings near = new Surroundings(player, Use.Refill);
            foreach (Component loaded in Stations.Loaded())
            {
                StationLoader.TopUp(loaded, near);
            }
        }
    }
}
