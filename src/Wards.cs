/*
 * Decides ward access by combining the game's own PrivateArea wards with other mods' wards from
 * WardMods. Private PrivateArea members are bound once into delegates and a field reference when
 * the class is first used, and Covering lists the enabled game wards over a point. Both Allow
 * overloads answer for a player, while LetOut answers for an item moving to a container.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LorsaVel.TIMS
{
    // Whether wards let a player or a thing through
    internal static class Wards
    {
        // Whether a player present is still permitted where a place lies
        public static bool Allow(Vector3 at)
        {
            // The game's own access check for the local player, with radius 0 and both flags off,
            // followed by the same player checked against other mods' wards.
            return PrivateArea.CheckAccess(at, 0f, false, false)
                && WardMods.Allow(Game.instance.GetPlayerProfile().GetPlayerID(), at);
        }

        // Whether a given player is permitted where a place lies, by the game's wards and
        // other mods'
        public static bool Allow(long player, Vector3 at)
        {
            List<PrivateArea> covering = Covering(at);
            // One permitting game ward among those covering is enough, while WardMods requires
            // every other mod's ward to let the player in.
            return (covering.Count == 0 || covering.Any(ward => LetsIn(ward, player)))
                && WardMods.Allow(player, at);
        }

        // Whether a thing may leave a place for a container: every ward covering the place
        // must also cover the container, or let in the container's builder
        public static bool LetOut(Vector3 from, Component to)
        {
            Vector3 there = to.transform.position;
            // A container that travels never counts as staying inside
            bool stays = !(to is Container chest) || !BaseChests.Travels(chest);

            // builder stays 0 when the container is not part of a built piece, which leaves only
            // containment to let the item pass.
            Piece owner = to.GetComponentInParent<Piece>();
            long builder = owner != null ? owner.GetCreator() : 0L;
            List<PrivateArea> covering = Covering(from);

            // For the game's wards, one covering ward meeting either condition suffices. For
            // example, an item inside ward A going to a chest outside A passes only if A lets in
            // the chest's builder, while a staying chest inside A passes whoever built it.
            return (covering.Count == 0 || covering.Any(
                    ward => (stays && IsInside(ward, there, 0f))
                        || (builder != 0L && LetsIn(ward, builder))))
                && WardMods.All(from, ward =>
                    (stays && ward.IsInside(there)) || (builder != 0L && ward.LetsIn(builder)));
        }

        // Every ward the game holds enabled at a place
        private static List<PrivateArea> Covering(Vector3 at)
        {
            // Null entries are dropped before the delegates are called on them.
            return All()
                .Where(ward => ward != null && IsEnabled(ward) && IsInside(ward, at, 0f))
                .ToList();
        }

        // Permitted, or the builder's: the ward belongs to the one who raised it
        private static bool LetsIn(PrivateArea ward, long player)
        {
            return ward.GetComponent<Piece>().GetCreator() == player || IsPermitted(ward, player);
        }

        // The game's own ward members, reached past their protection
        private static readonly System.Func<PrivateArea, bool> IsEnabled =
            AccessTools.MethodDelegate<System.Func<PrivateArea, bool>>(
                AccessTools.Method(typeof(PrivateArea), "IsEnabled"));

        private static readonly System.Func<PrivateArea, Vector3, float, bool> IsInside =
            AccessTools.MethodDelegate<System.Func<PrivateArea, Vector3, float, bool>>(
                AccessTools.Method(typeof(PrivateArea), "IsInside"));

        private static readonly System.Func<PrivateArea, long, bool> IsPermitted =
            AccessTools.MethodDelegate<System.Func<PrivateArea, long, bool>>(
                AccessTools.Method(typeof(PrivateArea), "IsPermitted"));

        /// <summary>
        /// A reference to the game's static list of all wards, read live on each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<List<PrivateArea>> All =
            AccessTools.StaticFieldRefAccess<List<PrivateArea>>(
                AccessTools.Field(typeof(PrivateArea), "m_allAreas"));
    }
}
