/*
 * Every five seconds, starting after 1.25 s of game time, it goes over the loaded stations this
 * client owns and empties finished products into chests near the player. WaitingIn lists what each
 * station holds and a Take action that triggers the station's own RPC. Drops spawned during that
 * action are caught by the ItemDrop.Awake postfix into _caught and then stored. Barrels tap after
 * a delay, so Empty only marks them in Tapped, and the DelayedTap patch catches and stores the
 * drops later. Each station remembers, per item, which suited chest took last in its saved state,
 * so successive products rotate through equal chests.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS;

internal static class AutoPull
{
    // One supplied item with how many are waiting; Take gathers it.
    private class Finished
    {
        public ItemDrop Item;
        /// <summary>
        /// Expected amount, used to check that a chest has room for all of it before anything is
        /// taken.
        /// </summary>
        public int Count;
        public Action Take;
    }

    /// <summary>
    /// Delegate to the station's private IsItemDone, called here and patched below.
    /// </summary>
    private static readonly Func<CookingStation, string, bool> IsItemDone = AccessTools.MethodDelegate<Func<CookingStation, string, bool>>(AccessTools.Method(typeof(CookingStation), "IsItemDone"));
    private static readonly AccessTools.FieldRef<List<LuredWisp>> Wisps = AccessTools.StaticFieldRefAccess<List<LuredWisp>>(AccessTools.Field(typeof(LuredWisp), "m_wisps"));
    /// <summary>
    /// Private status method, invoked by reflection and compared by its string form.
    /// </summary>
    private static readonly MethodInfo StatusOf = AccessTools.Method(typeof(Fermenter), "GetStatus");
    private const float Interval = 5f;
    private const string TurnKey = "TIMS_turn_";   // a chest in line for an item
    /// <summary>
    /// Non-null only while a take is being caught; the Awake postfix adds to it only then.
    /// </summary>
    private static List<ItemDrop> _caught;   // drops of a tap just made
    /// <summary>
    /// Non-null only during a cooking RPC_RemoveDoneItem call made by Take.
    /// </summary>
    private static string _only;   // finished item a cooking work amount extracts
    private static float _next = 1.25f;
    private static readonly HashSet<Fermenter> Tapped = new();   // barrels tapped this round

    // Empties every loaded station near the player into chests.
    public static void Update()
    {
        var player = Player.m_localPlayer;
        if (Time.time < _next || player == null || !TimsPlugin.AutoPull.Value)
            return;
        _next = Time.time + Interval;
        // Destroyed barrels compare equal to null in Unity and are dropped from the set.
        Tapped.RemoveWhere(barrel => barrel == null);
        var around = new Surroundings(player, Use.Pull);
        foreach (var station in Stations.Loaded())
            Empty(player, station, around);
    }

    private static void Empty(Player player, UnityEngine.Component station, Surroundings around)
    {
        var view = Stations.ViewOf(station);
        if (view == null || !view.IsOwner())
            return;   // whoever owns it does the moving, not everyone in reach
        // An empty list means nothing is finished, so chests are not even looked up.
        var waiting = WaitingIn(station, view);
        if (waiting.Count == 0)
            return;
        var chests = ChestsFor(station, around);
        foreach (var finished in waiting)
        {
            // Checks run on a copy carrying the stack size and world level of a fresh drop.
            var item = Sample(finished.Item);
            var suited = InTurn(station, chests, item);
            // The first suited chest with room for the whole count that is owned, or whose
            // ownership or delivery request succeeds.
            var into = suited.FirstOrDefault(found => found.Inventory.CanAddItem(item, finished.Count) && (found.Container.IsOwner() || Ask(found)));
            if (into == null)
            {
                // With no room anywhere, the product is taken only when a suited chest is a void
                // chest and AutoVoid.Deletes agrees; otherwise it stays in the station.
                if (!suited.Any(AutoVoid.IsOn) || !AutoVoid.Deletes(player, station.transform.position, item, PullsFrom(station), suited, true))
                    continue;   // nowhere to put it: leave it
                // Unowned suited chests that could hold at least one are asked for, and taking
                // waits until they change hands.
                var open = suited.Where(found => !found.Container.IsOwner() && found.Inventory.CanAddItem(item, 1)).ToList();
                if (open.Count > 0)
                {
                    open.ForEach(found => Ask(found));   // the void chest changes hands too
                    continue;   // a chest changed hands: try again later
                }
            }
            else if (!into.Container.IsOwner())
                continue;   // wait while the chest changes hands
            // A barrel's drops appear only after its delay, so they cannot be caught here.
            if (station is Fermenter barrel)
            {
                Tapped.Add(barrel);   // tapping puts the mead on the ground; the drops land in a chest
                finished.Take();
            }
            else
                Store(player, station, Catch(finished.Take), chests);
        }
    }

    // True when the chest changed hands; the request carries what is wanted.
    private static bool Ask(BaseChest chest)
    {
        // A non-zero Other sends the request through Deliveries, and its answer is returned;
        // otherwise the ownership request counts as done at once.
        if (chest.Other != 0)
            return Deliveries.Ask(chest.Container);   // a chest of mine out there: ask for the goods
        BaseChests.Ask(chest.Container);
        return true;
    }

    // Everything done in a station and waiting to be taken, what it makes and how much.
    private static List<Finished> WaitingIn(UnityEngine.Component station, ZNetView view)
    {
        var waiting = new List<Finished>();
        var save = view.GetZDO();
        switch (station)
        {
            case Beehive hive:   // honey by the level reached
                // For example, level 3 with a world drop scale of 2 gives 3 × 2 = 6 honey.
                Add(waiting, hive.m_honeyItem, Scaled(hive.m_honeyItem, save.GetInt(ZDOVars.s_level)), () => view.InvokeRPC("RPC_Extract"));
                break;
            case SapCollector collector:
                Add(waiting, collector.m_spawnItem, Scaled(collector.m_spawnItem, save.GetInt(ZDOVars.s_level)), () => view.InvokeRPC("RPC_Extract"));
                break;
            // Only a barrel whose status reads Ready counts as finished.
            case Fermenter barrel when StatusOf.Invoke(barrel, null).ToString() == "Ready":
                var content = save.GetInt(ZDOVars.s_content, 0);
                // The saved content is the stable hash of the source prefab's name, matched
                // against each conversion's source.
                var made = barrel.m_conversion.FirstOrDefault(conversion => conversion.m_from.gameObject.name.GetStableHashCode() == content);
                if (made != null)
                    Add(waiting, made.m_to, made.m_producedItems, () => view.InvokeRPC("RPC_Tap"));
                break;
            case Smelter smelter:   // only what the furnace spawns as a stack
                var from = save.GetString(ZDOVars.s_spawnOre);
                // A conversion without a source matches any saved ore name.
                var spawned = smelter.m_conversion.FirstOrDefault(conversion => conversion.m_from == null || conversion.m_from.gameObject.name == from);
                if (smelter.m_spawnStack && spawned != null)
                    Add(waiting, spawned.m_to, save.GetInt(ZDOVars.s_spawnAmount), () => view.InvokeRPC("RPC_EmptyProcessed"));
                break;
            case CookingStation cooking:   // an item owns its own slot
                for (var slot = 0; slot < cooking.m_slots.Length; slot++)
                {
                    // Each slot saves the item name under its own key; an empty string means an
                    // empty slot.
                    var name = save.GetString($"slot{slot}");
                    var done = name.Length > 0 && IsItemDone(cooking, name) ? ObjectDB.instance.GetItemPrefab(name) : null;
                    if (done != null)
                        // Only this one item leaves, the smoking rest is left as it is.
                        Add(waiting, done.GetComponent<ItemDrop>(), 1, () =>
                        {
                            // While set, the IsItemDone postfix reports every other name as not
                            // done; finally clears it even if the RPC throws.
                            _only = name;
                            try { view.InvokeRPC("RPC_RemoveDoneItem", cooking.transform.position + cooking.transform.forward, 1); }
                            finally { _only = null; }
                        });
                }
                break;
            case WispSpawner lure:   // wisps belong to no lure; those near it count as its own
                // Every loaded lure is passed to IsFor, since a wisp may sit near a different
                // lure.
                var lures = Stations.Loaded().OfType<WispSpawner>().ToList();
                foreach (var wisp in Wisps().Where(wisp => IsFor(wisp, lure, lures)))
                {
                    var by = wisp.GetComponent<Pickable>();
                    var held = wisp.GetComponent<ZNetView>();
                    // Only valid wisps owned here that can be picked count. An unscaled wisp
                    // yields m_amount; otherwise, for example, amount 1 scaled to 2 with a minimum
                    // of 1 yields 2.
                    if (by != null && held != null && held.IsValid() && held.IsOwner() && by.CanBePicked())
                        Add(waiting, ItemOf(by), by.m_dontScale ? by.m_amount : Mathf.Max(by.m_minAmountScaled, Game.instance.ScaleDrops(by.m_itemPrefab, by.m_amount)), () => held.InvokeRPC("RPC_Pick", 0));
                }
                break;
        }
        return waiting;
    }

    // True when the wisp is this lure's: same kind, it may live on, in its reach.
    private static bool IsFor(LuredWisp wisp, WispSpawner lure, List<WispSpawner> lures)
    {
        // The wisp's prefab name must match this lure's wisp. Some loaded lure within the wisp's
        // maximum lure distance of this lure must also have the wisp closer than its nearby
        // threshold.
        return wisp != null && lure.m_wispPrefab != null && Utils.GetPrefabName(wisp.gameObject) == lure.m_wispPrefab.name &&
            lures.Any(other => Vector3.Distance(other.m_spawnPoint.position, lure.m_spawnPoint.position) <= wisp.m_maxLureDistance &&
                Vector3.Distance(wisp.transform.position, other.m_spawnPoint.position) < other.m_nearbyTreshold);
    }

    private static ItemDrop ItemOf(Pickable pickable)
    {
        return pickable != null && pickable.m_itemPrefab != null ? pickable.m_itemPrefab.GetComponent<ItemDrop>() : null;
    }

    private static void Add(List<Finished> waiting, ItemDrop item, int count, Action take)
    {
        // A null item or a zero count adds nothing, which leaves Empty with less or no work.
        if (item != null && count > 0)
            waiting.Add(new Finished { Item = item, Count = count, Take = take });
    }

    // The count as the world's drop rate scales it.
    private static int Scaled(ItemDrop item, int count)
    {
        return item == null ? 0 : count * Game.instance.ScaleDrops(item.m_itemData, 1);
    }

    // A copy of the prefab's item, so checks never touch the prefab the game reads.
    private static ItemDrop.ItemData Sample(ItemDrop prefab)
    {
        // Cloning keeps the checks from changing the prefab's item.
        var item = prefab.m_itemData.Clone();
        item.m_dropPrefab = prefab.gameObject;
        item.m_worldLevel = (byte)Game.m_worldLevel;
        return item;
    }

    // Catches the drops spawned while a station is emptied.
    [HarmonyPatch(typeof(ItemDrop), "Awake")]
    private static class ItemDrop_Awake
    {
        private static void Postfix(ItemDrop __instance)
        {
            _caught?.Add(__instance);
        }
    }

    // A cooking work amount gives the next finished item, so only the wanted one counts.
    [HarmonyPatch(typeof(CookingStation), "IsItemDone")]
    private static class CookingStation_IsItemDone
    {
        private static void Postfix(string itemName, ref bool __result)
        {
            // Returns the name's normal result when _only is null or the name matches it.
            if (_only != null && itemName != _only)
                __result = false;   // only what is taken now counts as done
        }
    }

    // The barrel taps after a delay; the drops it lands are stored instead of scattered.
    [HarmonyPatch(typeof(Fermenter), "DelayedTap")]
    private static class Fermenter_DelayedTap
    {
        private static void Prefix(Fermenter __instance, out bool __state)
        {
            // Only a tap Empty made is caught here, the others are left alone.
            __state = Tapped.Remove(__instance) && Player.m_localPlayer != null;
            if (__state)
                _caught = new List<ItemDrop>();
        }

        private static void Finalizer(Fermenter __instance, bool __state)
        {
            // The finalizer also runs when DelayedTap throws, which keeps _caught from leaking
            // into later drops.
            if (!__state)
                return;
            var caught = _caught;
            _caught = null;
            // Chests are looked up anew around the player's position when the delayed drops land.
            Store(Player.m_localPlayer, __instance, caught, ChestsFor(__instance, new Surroundings(Player.m_localPlayer, Use.Pull)));
        }
    }

    // Where a station finds its chests: in its reach, wanted, the player allows it.
    private static Func<BaseChest, bool> PullsFrom(UnityEngine.Component station)
    {
        var kind = Stations.KindOf(station);
        // Predicate handed to AutoVoid: the chest is used for pulling, has this station's kind
        // chosen, and passes MayPull.
        return chest => Supplies.IsUsed(chest.Container, chest.Save, Use.Pull) && Stations.Chosen(chest.Save, Use.Pull).Contains(kind) && MayPull(chest, station);
    }

    // True when the chest runs through a ward and the station is allowed there.
    private static bool MayPull(BaseChest chest, UnityEngine.Component station)
    {
        var at = station.transform.position;
        // A non-zero Other is checked against the ward with it; both cases also require the ward
        // to let items out toward the station.
        return (chest.Other != 0 ? Wards.Allow(chest.Other, at) : Wards.Allow(at)) && Wards.LetOut(at, chest.Container);
    }

    // Wanted near it, the nearest first, in order along the line if two stand alike.
    private static List<Surroundings.Collector> ChestsFor(UnityEngine.Component station, Surroundings around)
    {
        var kind = Stations.KindOf(station);
        var at = station.transform.position;
        // Ties in distance are broken by x, then z, then y. This keeps the order fixed, so a saved
        // turn index points at the same chest on later scans.
        return around.Reaching(at).Where(chest => Stations.Chosen(chest.In.Save, Use.Pull).Contains(kind) && MayPull(chest.In, station))
            .OrderBy(chest => Vector3.Distance(chest.In.Container.transform.position, at))
            .ThenBy(chest => chest.In.Container.transform.position.x)
            .ThenBy(chest => chest.In.Container.transform.position.z)
            .ThenBy(chest => chest.In.Container.transform.position.y).ToList();
    }

    // Wanted and actually takes the item, best first.
    private static List<BaseChest> Suited(List<Surroundings.Collector> chests, ItemDrop.ItemData item)
    {
        // A null rank means the chest's filter rejects the item.
        return chests.Where(chest => QuickSort.Rank(chest.In, chest.Filter, item) != null)
            .Select(chest => chest.In).ToList();
    }

    // The suited chests, starting with the one whose turn it is for this item.
    private static List<BaseChest> InTurn(UnityEngine.Component station, List<Surroundings.Collector> chests, ItemDrop.ItemData item)
    {
        var suited = Suited(chests, item);
        var view = Stations.ViewOf(station);
        if (suited.Count < 2 || view == null || !view.IsValid())
            return suited;
        // A negative saved value counts as 0. For example, 3 suited chests with a saved turn of 4
        // give 4 % 3 = 1, so the order is b, c, a.
        var next = Mathf.Max(0, view.GetZDO().GetInt(TurnOf(item))) % suited.Count;
        return suited.Skip(next).Concat(suited.Take(next)).ToList();
    }

    // The key under which a station keeps the turn for an item.
    private static string TurnOf(ItemDrop.ItemData item)
    {
        // A drop without a prefab shares the key that is the prefab alone.
        return TurnKey + item.m_dropPrefab?.name;
    }

    // What a station can make.
    public static List<ItemDrop> ProductsOf(UnityEngine.Component station)
    {
        // Smelters count only when they spawn stacks, and cooking stations add their overcooked
        // item when overcooking is on, mirroring what WaitingIn can find.
        IEnumerable<ItemDrop> made = station switch
        {
            Beehive hive => new[] { hive.m_honeyItem },
            SapCollector collector => new[] { collector.m_spawnItem },
            Fermenter barrel => barrel.m_conversion.Select(conversion => conversion.m_to),
            Smelter smelter when smelter.m_spawnStack => smelter.m_conversion.Select(conversion => conversion.m_to),
            CookingStation cooking => cooking.m_conversion.Select(conversion => conversion.m_to).Concat(cooking.m_canOvercookItems ? new[] { cooking.m_overCookedItem } : new ItemDrop[0]),
            WispSpawner lure when lure.m_wispPrefab != null => new[] { ItemOf(lure.m_wispPrefab.GetComponent<Pickable>()) },
            _ => new ItemDrop[0],
        };
        return made.Where(item => item != null).ToList();
    }

    private static List<ItemDrop> Catch(Action take)
    {
        var caught = _caught = new List<ItemDrop>();
        // Clears _caught even when the take throws, so later drops are not captured.
        try { take(); } finally { _caught = null; }
        return caught;
    }

    // What a station spat out goes into the first chest that takes it, what fits nowhere may burn in a void chest.
    private static void Store(Player player, UnityEngine.Component station, List<ItemDrop> drops, List<Surroundings.Collector> chests)
    {
        // Maps an item's turn key to the 1-based position, in the suited list, of the chest that
        // took it last.
        var taken = new Dictionary<string, int>();
        foreach (var drop in drops.Where(drop => drop != null))
        {
            var item = drop.m_itemData;
            var count = item.m_stack;
            var suited = Suited(chests, item);
            // AddItem runs inside the predicate. A chest that takes only part of the stack fails
            // the test, and the remainder is offered to the next chest.
            var into = InTurn(station, chests, item).FirstOrDefault(chest => chest.Container.IsOwner() && chest.Inventory.CanAddItem(item, 1) && chest.Inventory.AddItem(item));
            if (into != null)
                taken[TurnOf(item)] = suited.FindIndex(chest => chest.Container == into.Container) + 1;
            // An untaken drop may still be destroyed by a void chest; otherwise it stays, shrunk
            // to whatever did not fit.
            if (into != null || AutoVoid.Deletes(player, station.transform.position, item, PullsFrom(station), null, true))
                ZNetScene.instance.Destroy(drop.gameObject);
            else if (item.m_stack != count)
                drop.SetStack(item.m_stack);
        }
        // The last chest taken is remembered, so the next turn is the chest after it.
        var view = Stations.ViewOf(station);
        // Only the station's owner writes the turns; for one item, the last drop in the list sets
        // the value.
        if (view != null && view.IsOwner())
            foreach (var taking in taken)
                view.GetZDO().Set(taking.Key, taking.Value);
    }
}
