// Stand-in for the game: the trees, rocks, creatures, plants, traders and other things that give
// items, as the plain data the category rules read.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TreeBase : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class TreeLog : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class MineRock : MonoBehaviour
{
    public DropTable m_dropItems = new DropTable();
}

public class MineRock5 : MonoBehaviour
{
    public DropTable m_dropItems = new DropTable();
}

public class Destructible : MonoBehaviour
{
    public HitData.DamageModifiers m_damages;
    public GameObject m_spawnWhenDestroyed;
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class LootSpawner : MonoBehaviour
{
    public DropTable m_items = new DropTable();
}

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class Fish : MonoBehaviour
{
    [Serializable]
    public class BaitSetting
    {
        public ItemDrop m_bait;
        public float m_chance;
    }

    public ItemDrop m_pickupItem;
    public DropTable m_extraDrops = new DropTable();
    public List<BaitSetting> m_baits = new List<BaitSetting>();
}

/// <summary>
/// Has no fields in this stub. The game's egg also names the creature it hatches into and how long
/// that takes.
/// </summary>
public class EggGrow : MonoBehaviour
{
}

public class Feast : MonoBehaviour
{
    public ItemDrop m_foodItem;
}

public class Plant : MonoBehaviour
{
    public GameObject[] m_grownPrefabs = new GameObject[0];
}

public class Procreation : MonoBehaviour
{
    public GameObject m_offspring;
}

public class Tameable : MonoBehaviour
{
    public ItemDrop m_saddleItem;
}

public class Catapult : MonoBehaviour
{
    public ItemDrop m_defaultAmmo;
}

public class Trader : MonoBehaviour
{
    [Serializable]
    public class TradeItem
    {
        public ItemDrop m_prefab;
    }

    public List<TradeItem> m_items = new List<TradeItem>();
}

public class PickableItem : MonoBehaviour
{
    [Serializable]
    public struct RandomItem
    {
        public ItemDrop m_itemPrefab;
    }

    public ItemDrop m_itemPrefab;
    public RandomItem[] m_randomItemPrefabs = new RandomItem[0];
}

public class Incinerator : MonoBehaviour
{
    [Serializable]
    public class IncineratorConversion
    {
        public ItemDrop m_result;
    }

    public List<IncineratorConversion> m_conversions = new List<IncineratorConversion>();
    public ItemDrop m_defaultResult;
}

/// <summary>
/// Empty in this stub. The game's Ship carries sailing physics, controls and damage.
/// </summary>
public class Ship : MonoBehaviour
{
}
