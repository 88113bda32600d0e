using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS;

/// <summary>Which biomes each creature is found in, to group creatures by the earliest of them.</summary>
internal class CreatureBiomes
{
    /// <summary>The group of a creature that is found nowhere.</summary>
    public const string Unknown = "Other Creatures";

    /// <summary>The biomes in the order a player usually reaches them, with the group each one names.</summary>
    private static readonly KeyValuePair<Heightmap.Biome, string>[] Order =
    {
        Pair(Heightmap.Biome.Meadows, "Meadows"),
        Pair(Heightmap.Biome.BlackForest, "Black Forest"),
        Pair(Heightmap.Biome.Swamp, "Swamp"),
        Pair(Heightmap.Biome.Ocean, "Ocean"),
        Pair(Heightmap.Biome.Mountain, "Mountain"),
        Pair(Heightmap.Biome.Plains, "Plains"),
        Pair(Heightmap.Biome.Mistlands, "Mistlands"),
        Pair(Heightmap.Biome.AshLands, "Ashlands"),
        Pair(Heightmap.Biome.DeepNorth, "Deep North"),
    };

    /// <summary>Creatures spawned by locations and rooms.</summary>
    private readonly Dictionary<string, Heightmap.Biome> _places = new Dictionary<string, Heightmap.Biome>();

    /// <summary>Creatures that spawn in the open from the start.</summary>
    private readonly Dictionary<string, Heightmap.Biome> _roams = new Dictionary<string, Heightmap.Biome>();

    /// <summary>Creatures that spawn in the open only once a global key is set.</summary>
    private readonly Dictionary<string, Heightmap.Biome> _invades = new Dictionary<string, Heightmap.Biome>();

    /// <summary>The biomes whose locations build dungeons of each theme.</summary>
    private readonly Dictionary<Room.Theme, Heightmap.Biome> _dungeons = new Dictionary<Room.Theme, Heightmap.Biome>();

    public CreatureBiomes(ZoneSystem zones)
    {
        var lists = new HashSet<SpawnSystemList>();

        if (zones != null && zones.m_zoneCtrlPrefab != null)
        {
            lists.UnionWith(zones.m_zoneCtrlPrefab.GetComponentsInChildren<SpawnSystem>(true).SelectMany(system => system.m_spawnLists));
        }

        lists.UnionWith(UnityEngine.Object.FindObjectsByType<SpawnSystem>(FindObjectsSortMode.None).SelectMany(system => system.m_spawnLists));

        foreach (SpawnSystemList list in lists)
        {
            if (list == null)
            {
                continue;
            }

            foreach (SpawnSystem.SpawnData spawn in list.m_spawners)
            {
                if (spawn != null && spawn.m_prefab != null && spawn.m_enabled && !spawn.m_devDisabled)
                {
                    Add(string.IsNullOrEmpty(spawn.m_requiredGlobalKey) ? _roams : _invades, spawn.m_prefab.name, spawn.m_biome);
                }
            }
        }
    }

    /// <summary>Reads the creatures of a location in the given biome, and the themes of the dungeons it builds.</summary>
    public void ReadLocation(GameObject location, Heightmap.Biome biome)
    {
        ReadPlace(location, biome);

        foreach (DungeonGenerator dungeon in location.GetComponentsInChildren<DungeonGenerator>(true))
        {
            foreach (Room.Theme theme in Enum.GetValues(typeof(Room.Theme)))
            {
                if (theme != Room.Theme.None && (dungeon.m_themes & theme) != Room.Theme.None)
                {
                    _dungeons.TryGetValue(theme, out Heightmap.Biome known);
                    _dungeons[theme] = known | biome;
                }
            }
        }
    }

    /// <summary>Reads the creatures of a dungeon room, in every biome a dungeon of its themes is built in.</summary>
    public void ReadRoom(GameObject room, Room.Theme themes)
    {
        Heightmap.Biome biomes = Heightmap.Biome.None;

        foreach (var entry in _dungeons)
        {
            if ((entry.Key & themes) != Room.Theme.None)
            {
                biomes |= entry.Value;
            }
        }

        ReadPlace(room, biomes);
    }

    /// <summary>The group of a creature, or null when it is found nowhere.</summary>
    public string Of(string creature, bool modded, bool placesRead)
    {
        if (!placesRead && !modded && VanillaPlaces.Creatures.TryGetValue(creature, out string known))
        {
            return known;
        }

        return Earliest(_places, creature) ?? Earliest(_roams, creature) ?? Earliest(_invades, creature);
    }

    /// <summary>Where a creature was found, as places, roaming and invading biomes, separated by tabs.</summary>
    public string Evidence(string creature)
    {
        return string.Join("\t", new[] { _places, _roams, _invades }.Select(found => Names(found, creature)).ToArray());
    }

    /// <summary>Where a group comes in the order of the biomes, with unknown groups last.</summary>
    public static int Position(string group)
    {
        int index = Array.FindIndex(Order, pair => pair.Value == group);

        return index >= 0 ? index : Order.Length;
    }

    private void ReadPlace(GameObject place, Heightmap.Biome biome)
    {
        foreach (CreatureSpawner spawner in place.GetComponentsInChildren<CreatureSpawner>(true))
        {
            Add(_places, spawner.m_creaturePrefab, biome);
        }

        foreach (SpawnArea area in place.GetComponentsInChildren<SpawnArea>(true))
        {
            foreach (SpawnArea.SpawnData spawn in area.m_prefabs)
            {
                Add(_places, spawn != null ? spawn.m_prefab : null, biome);
            }
        }

        foreach (TriggerSpawner trigger in place.GetComponentsInChildren<TriggerSpawner>(true))
        {
            foreach (GameObject creature in trigger.m_creaturePrefabs)
            {
                Add(_places, creature, biome);
            }
        }
    }

    private static void Add(Dictionary<string, Heightmap.Biome> found, GameObject creature, Heightmap.Biome biome)
    {
        if (creature != null)
        {
            Add(found, creature.name, biome);
        }
    }

    private static void Add(Dictionary<string, Heightmap.Biome> found, string creature, Heightmap.Biome biome)
    {
        found.TryGetValue(creature, out Heightmap.Biome known);
        found[creature] = known | biome;
    }

    private static string Earliest(Dictionary<string, Heightmap.Biome> found, string creature)
    {
        found.TryGetValue(creature, out Heightmap.Biome biomes);

        return Order.FirstOrDefault(pair => (pair.Key & biomes) != Heightmap.Biome.None).Value;
    }

    private static string Names(Dictionary<string, Heightmap.Biome> found, string creature)
    {
        found.TryGetValue(creature, out Heightmap.Biome biomes);

        return string.Join(", ", Order.Where(pair => (pair.Key & biomes) != Heightmap.Biome.None).Select(pair => pair.Value).ToArray());
    }

    private static KeyValuePair<Heightmap.Biome, string> Pair(Heightmap.Biome biome, string name)
    {
        return new KeyValuePair<Heightmap.Biome, string>(biome, name);
    }
}
