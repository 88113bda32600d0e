/*
 * Every five seconds, while the option is on, it scans the game's list of ground drops and moves
 * each drop judged as left lying into a nearby chest that accepts it. Drops the player threw are
 * flagged in their saved state by the OnPlayerDrop postfix and skipped. Scan-wide chest data comes
 * from one Surroundings built per scan. Per-prefab rankings are cached on each place. When a
 * chosen chest is owned by someone else, ownership is requested and the drop waits for a later
 * scan. Drops that fit nowhere may be destroyed when a void chest among the candidates agrees.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS;

internal static class AutoPickup
{
    /// <summary>
    /// Reads the game's private static list of live drops through reflection.
    /// </summary>
    private static readonly AccessTools.FieldRef<List<ItemDrop>> OnGround = AccessTools.StaticFieldRefAccess<List<ItemDrop>>(AccessTools.Field(typeof(ItemDrop), "s_instances"));
    private const float Interval = 5f;
    /// <summary>
    /// Minimum age in seconds, counted from the drop's saved spawn time.
    /// </summary>
    private const double LeftAlone = 5.0;
    private const string DroppedKey = "TIMS_dropped";
    /// <summary>
    /// Game time at which the next scan may run; starting at zero lets the first frame with a
    /// player scan.
    /// </summary>
    private static float _next;

    public static void Update()
    {
        var player = Player.m_localPlayer;
        if (Time.time < _next || player == null || !TimsPlugin.AutoPickup.Value)
            return;
        // For example, a scan at 12.0 s sets the next one to no earlier than 17.0 s.
        _next = Time.time + Interval;
        var around = new Surroundings(player, Use.Pickup);
        // Iterates a copy, so drops destroyed inside Collect cannot disturb the enumeration.
        foreach (var drop in OnGround.Invoke().ToList())
            if (IsLeftLying(drop))
                Collect(player, drop, around);
    }

    // True for drops lying around that nobody put there.
    private static bool IsLeftLying(ItemDrop drop)
    {
        if (drop == null || !drop.m_autoPickup || drop.m_itemData?.m_shared == null || drop.m_itemData.m_dropPrefab == null)
            return false;
        var view = drop.GetComponent<ZNetView>();
        // Only the client owning the drop's network object acts, so a drop is handled by one
        // client.
        if (view == null || !view.IsValid() || !view.IsOwner())
            return false;
        var save = view.GetZDO();
        var shared = drop.m_itemData.m_shared;
        if (WasDropped(save))
            return false;
        // The spawn time is stored as ticks; a drop spawned 3 s ago is skipped until a scan when
        // it is at least 5 s old.
        if ((ZNet.instance.GetTime() - new System.DateTime(save.GetLong(ZDOVars.s_spawnTime))).TotalSeconds < LeftAlone)
            return false;
        if (shared.m_questItem || shared.m_icons == null || shared.m_icons.Length == 0)
            return false;
        if (drop.GetComponent<EggGrow>() != null || drop.GetComponent<Fish>() != null)
            return false;
        if (drop.IsPiece())
            return false;
        return drop.CanPickup() && !drop.InTar();
    }

    // True when the player put this there with the key.
    public static bool WasDropped(ZDO save)
    {
        return save.GetBool(DroppedKey);
    }

    /// <summary>Marks what the player dropped, so it is not picked back up.</summary>
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.OnPlayerDrop))]
    private static class ItemDrop_OnPlayerDrop
    {
        private static void Postfix(ItemDrop __instance)
        {
            var view = __instance.GetComponent<ZNetView>();
            if (view != null && view.IsValid())
                view.GetZDO().Set(DroppedKey, true);
        }
    }

    private static void Collect(Player player, ItemDrop drop, Surroundings around)
    {
        var at = drop.transform.position;
        var place = around.At(at);
        var passing = around.Passing(place, at);
        // Needs at least one candidate chest, at the place or passing by, and ward permission at
        // the drop's spot.
        if ((place.Chests.Count == 0 && passing.Count == 0) || !Wards.Allow(at))
            return;

        drop.Load();
        var item = drop.m_itemData;

        var prefab = item.m_dropPrefab.name;
        // Rankings for the place's chests are cached per prefab, so many drops of one kind rank
        // them once; passing chests depend on the drop's position and are ranked each time.
        if (!place.Choices.TryGetValue(prefab, out var choices))
            choices = place.Choices[prefab] = Suited(place.Chests, item);
        // Lower rank first, then the nearer chest; chests whose ward does not let items out toward
        // the drop are removed.
        var picks = choices.Concat(Suited(passing, item)).OrderBy(choice => choice.Rank)
            .ThenBy(choice => Vector3.Distance(choice.Chest.In.Container.transform.position, at))
            .Select(choice => choice.Chest).Where(chest => Wards.LetOut(at, chest.In.Container)).ToList();
        foreach (var chest in picks)
            if (chest.In.Inventory.CanAddItem(item, 1))
            {
                if (!chest.In.Container.IsOwner())
                {
                    BaseChests.Ask(chest.In.Container);
                    // Nothing is moved; the drop stays and the next scan tries again once the
                    // request has gone through.
                    return;   // wait while the chest changes hands
                }
                var count = item.m_stack;
                if (chest.In.Inventory.AddItem(item))
                {
                    ZNetScene.instance.Destroy(drop.gameObject);
                    return;
                }
                // AddItem can fail yet still move part of the stack; the drop is shrunk to match
                // and the loop tries the next chest.
                if (item.m_stack != count)
                    drop.SetStack(item.m_stack);   // part went in
            }
        // It fits nowhere: keep it, or let a wanted one burn in a void chest.
        if (!AutoVoid.CanDelete(item))
            return;
        // Needs a void chest among the picks; the predicate limits AutoVoid to chests used for
        // pickup whose ward lets items out toward the drop.
        if (picks.Any(chest => AutoVoid.IsOn(chest.In)) &&
            AutoVoid.Deletes(player, at, item, chest => Supplies.IsUsed(chest.Container, chest.Save, Use.Pickup) && Wards.LetOut(at, chest.Container), null, false))
            ZNetScene.instance.Destroy(drop.gameObject);
    }

    private static List<Surroundings.Choice> Suited(List<Surroundings.Collector> chests, ItemDrop.ItemData item)
    {
        return chests.Select(chest => new { Chest = chest, Rank = QuickSort.Rank(chest.In, chest.Filter, item) })
            .Where(choice => choice.Rank != null)
            .Select(choice => new Surroundings.Choice { Chest = choice.Chest, Rank = choice.Rank.Value }).ToList();
    }
}
