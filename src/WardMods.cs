/*
 * Asks installed ward mods, found through BepInEx's plugin list and reflection, whether a place is
 * covered and who may enter it. On the first All call, each of the two supported mods that is
 * loaded becomes a Finder, which maps a position to Ward objects whose IsInside and LetsIn
 * closures call that mod's private members. _finders is built once and then shared by every query.
 * A mod whose expected types or members are missing is logged and left out, so its wards never
 * block anything. All passes only when every ward from every finder passes the test.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // Wards other mods raise, asked about through reflection
    internal static class WardMods
    {
        // The wards of one mod covering a place
        internal delegate IEnumerable<Ward> Finder(Vector3 at);

        // A ward another mod is raising, reduced to the two questions TIMS asks of it
        internal class Ward
        {
            public Func<Vector3, bool> IsInside;
            public Func<long, bool> LetsIn;
        }

        private static List<Finder> _finders;

        // Whether a player is permitted everywhere other mods' wards cover a place; like
        // Wards.Allow, trivially so where none of them do
        public static bool Allow(long player, Vector3 at)
        {
            return All(at, ward => ward.LetsIn(player));
        }

        // Every ward covering a place passing a test
        public static bool All(Vector3 at, Func<Ward, bool> test)
        {
            // Finders are built on the first query and kept for all later ones.
            if (_finders == null)
            {
                _finders = new List<Finder>();
                Add("Azumatt.WardIsLove", WardIsLove);
                Add("kg.ArcaneWard", ArcaneWard);
            }

            // Enumerable.All is true on empty input, so with no finders or no covering wards the
            // test passes; a single failing ward fails the whole place.
            return _finders.All(find => find(at).All(test));
        }

        // Asks a mod about its wards only if it is installed
        private static void Add(string guid, Func<Assembly, Finder> make)
        {
            PluginInfo entry;
            // Skipped when the mod is absent from the plugin list or has no running instance.
            if (!Chainloader.PluginInfos.TryGetValue(guid, out entry) || entry.Instance == null)
                return;

            try
            {
                // make resolves types and members right away and throws if any is absent, so a
                // half-built finder is never added.
                _finders.Add(make(entry.Instance.GetType().Assembly));
            }
            catch (Exception err)
            {
                TimsPlugin.Log.LogWarning($"Could not ask {entry.Metadata.Name} " +
                    $"{entry.Metadata.Version} about its wards, " +
                    $"so TIMS does not respect them: {err.Message}");
            }
        }

        internal static Finder WardIsLove(Assembly mod)
        {
            // GetType with throwOnError true throws instead of returning null, which leads to the
            // warning in Add.
            Type wards = mod.GetType("WardIsLove.Util.WardMonoscript", true);
            Type wardExt = mod.GetType("WardIsLove.Extensions.WardMonoscriptExt", true);

            FieldInfo permissions = Field(wards, "m_wardInstances");
            FastInvokeHandler isEnabled = Method(wards, "IsEnabled");
            FastInvokeHandler isInside = Method(wards, "IsInside");

            // The mod's own access setting and permission list
            FastInvokeHandler accessMode = Method(wardExt, "GetAccessMode");
            FieldInfo manager = Field(wards, "permissionsManager");
            FastInvokeHandler isPermitted = Method(manager.FieldType, "IsPermitted");

            // Every enabled ward covering the place is judged. LetsIn admits the ward's creator.
            // For the local player it asks the value held in the ward's permissionsManager field.
            // For anyone else it reads the access mode: "Everyone" admits, "OwnerOnly" refuses,
            // and any other mode falls back to the permitted list in the ward's ZDO.
            return at => Covering(permissions, at, isEnabled, isInside)
                .Select(ward => new Ward
                {
                    IsInside = there => (bool)isInside(ward, there, 0f),
                    LetsIn = player =>
                    {
                        if (ward.GetComponent<Piece>().GetCreator() == player)
                            return true;

                        if (player == Game.instance.GetPlayerProfile().GetPlayerID())
                            return (bool)isPermitted(manager.GetValue(ward), player);

                        // Anyone else is judged by the ward's access setting and its save
                        string access = accessMode(null, ward).ToString();
                        if (access == "Everyone")
                            return true;

                        return access != "OwnerOnly" && IsListed(ward, player);
                    }
                });
        }

        internal static Finder ArcaneWard(Assembly mod)
        {
            Type wards = mod.GetType("kg_ArcaneWard.ArcaneWardComponent", true);

            FieldInfo permissions = Field(wards, "_instances");
            // IsEnabled is a property here, so its getter is wrapped; a missing getter throws in
            // the same way as Field and Method.
            FastInvokeHandler isEnabled = MethodInvoker.GetHandler(
                AccessTools.PropertyGetter(wards, "IsEnabled")
                    ?? throw new MissingMethodException(wards.Name, "IsEnabled"));
            FastInvokeHandler isInside = Method(wards, "IsInside");

            // Every enabled covering ward is returned, and its LetsIn consults only the permitted
            // list in the ward's ZDO.
            return at => Covering(permissions, at, isEnabled, isInside).Select(ward =>
                new Ward
                {
                    IsInside = there => (bool)isInside(ward, there, 0f),
                    LetsIn = player => IsListed(ward, player),
                });
        }

        // Every ward another mod raises and counts enabled at a place
        private static IEnumerable<Component> Covering(FieldInfo wards, Vector3 at,
            FastInvokeHandler isEnabled, FastInvokeHandler isInside)
        {
            // The static instance collection is read fresh on each call and cast item by item;
            // null entries are skipped before the reflective calls, and IsInside gets 0f as its
            // float argument.
            return ((IEnumerable)wards.GetValue(null)).Cast<Component>()
                .Where(ward => ward != null && (bool)isEnabled(ward)
                    && (bool)isInside(ward, at, 0f));
        }

        // Permitted against the list of players the ward's save keeps
        private static bool IsListed(Component ward, long player)
        {
            ZDO save = ward.GetComponent<ZNetView>().GetZDO();
            // A count of 0 gives an empty range and so false; a count of 2 checks keys pu_id0 and
            // pu_id1 against the player's ID.
            int count = save.GetInt(ZDOVars.s_permitted, 0);

            return Enumerable.Range(0, count)
                .Any(i => save.GetLong("pu_id" + i, 0L) == player);
        }

        // Failing loudly when another version of a mod renames what this was built against
        private static FieldInfo Field(Type type, string name)
        {
            // The exception names the type and the member, and Add puts its message in the
            // warning.
            return AccessTools.Field(type, name)
                ?? throw new MissingFieldException(type.Name, name);
        }

        private static FastInvokeHandler Method(Type type, string name)
        {
            // DeclaredMethod finds only methods declared on the type itself, not inherited ones.
            return MethodInvoker.GetHandler(
                AccessTools.DeclaredMethod(type, name)
                    ?? throw new MissingMethodException(type.Name, name));
        }
    }
}
