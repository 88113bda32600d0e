// Stand-in for the game: the world's biomes, zone system with its places and global keys, dungeon
// rooms and the spawners they hold, as plain data read by the category rules.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32,
        DeepNorth = 64, Ocean = 256, Mistlands = 512
    }
}

public enum GlobalKeys { NoBuildCost, NoCraftCost }

/// <summary>A reference to an asset that is loaded only while someone holds it.</summary>
[Serializable]
public class SoftReference<T> where T : UnityEngine.Object
{
    private readonly T m_target;
    private int m_holders;

    public SoftReference(T target) => m_target = target;

    public bool IsValid => m_target != null;

    public string name => m_target != null ? m_target.name : "";

    public T Asset => m_holders > 0 ? m_target : null;

    public void Load() => m_holders++;

    public void Release() => m_holders = Math.Max(0, m_holders - 1);
}

public class ZoneSystem : MonoBehaviour
{
    [Serializable]
    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName;
        public SoftReference<GameObject> m_prefab;
        public Heightmap.Biome m_biome;
    }

    public static ZoneSystem instance;
    public GameObject m_zoneCtrlPrefab;
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public HashSet<GlobalKeys> m_globalKeysEnums = new HashSet<GlobalKeys>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeysEnums.Contains(key);
}

public class Room : MonoBehaviour
{
    [Flags]
    public enum Theme { None = 0, Crypt = 1, SunkenCrypt = 2, Cave = 4, ForestCrypt = 8, GoblinCamp = 16 }
}

public class DungeonDB : MonoBehaviour
{
    public class RoomData
    {
        public SoftReference<GameObject> m_prefab;
        public bool m_enabled = true;
        public Room.Theme m_theme;
    }

    public static DungeonDB instance;
    public List<RoomData> m_rooms = new List<RoomData>();

    private void Awake() => instance = this;

    public static List<RoomData> GetRooms() => instance.m_rooms;
}

public class DungeonGenerator : MonoBehaviour
{
    public Room.Theme m_themes;
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class SpawnSystem : MonoBehaviour
{
    [Serializable]
    public class SpawnData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_devDisabled;
        public Heightmap.Biome m_biome;
        public string m_requiredGlobalKey = "";
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();
}

public class CreatureSpawner : MonoBehaviour
{
    public GameObject m_creaturePrefab;
}

public class SpawnArea : MonoBehaviour
{
    [Serializable]
    public class SpawnData
    {
        public GameObject m_prefab;
    }

    public List<SpawnData> m_prefabs = new List<SpawnData>();
}

public class TriggerSpawner : MonoBehaviour
{
    public GameObject[] m_creaturePrefabs = new GameObject[0];
}
