// Stand-in for the game: the beehive and the sap collector, which fill up over time and are
// emptied through their extract call, and the pickable things such as a lured wisp.
using System.Collections.Generic;
using UnityEngine;

public class Beehive : MonoBehaviour
{
    public ItemDrop m_honeyItem;
    public int m_maxHoney = 4;
    public float m_secPerUnit = 1200f;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        m_nview.Register("RPC_Extract", (long caller) => Producer.Extract(this, m_nview, m_honeyItem));
        // The level rises on a fixed timer whatever the surroundings, while the game's beehive
        // makes honey only in its biome and under open sky.
        InvokeRepeating(nameof(Grow), m_secPerUnit, m_secPerUnit);
    }

    private void Grow() => Producer.Grow(m_nview, m_maxHoney);
}

public class SapCollector : MonoBehaviour
{
    public ItemDrop m_spawnItem;
    public int m_maxLevel = 10;
    public float m_secPerUnit = 60f;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        m_nview.Register("RPC_Extract", (long caller) => Producer.Extract(this, m_nview, m_spawnItem));
        // Fills on a timer without being placed on a root; the game's sap collector fills only
        // while attached to one.
        InvokeRepeating(nameof(Grow), m_secPerUnit, m_secPerUnit);
    }

    private void Grow() => Producer.Grow(m_nview, m_maxLevel);
}

/// <summary>The filling up and emptying the beehive and the sap collector share.</summary>
internal static class Producer
{
    public static void Grow(ZNetView view, int most)
    {
        if (view.IsOwner())
            view.GetZDO().Set(ZDOVars.s_level, Mathf.Min(view.GetZDO().GetInt(ZDOVars.s_level) + 1, most));
    }

    /// <summary>Spawns the product once for each level reached, scaled by the world, and empties it.</summary>
    public static void Extract(Component station, ZNetView view, ItemDrop product)
    {
        int level = view.GetZDO().GetInt(ZDOVars.s_level);
        if (!view.IsOwner() || level <= 0 || product == null)
            return;
        for (int made = 0; made < Game.instance.ScaleDrops(product.m_itemData, level); made++)
            Object.Instantiate(product.gameObject, station.transform.position + Vector3.up, Quaternion.identity);
        view.GetZDO().Set(ZDOVars.s_level, 0);
    }
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public int m_minAmountScaled = 1;
    public bool m_dontScale;
    public float m_respawnTimeMinutes;
    /// <summary>
    /// Nothing here ever rolls m_extraDrops, while the game's pickable also drops items from this
    /// table when picked.
    /// </summary>
    public DropTable m_extraDrops = new DropTable();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        m_nview.Register<int>("RPC_Pick", RPC_Pick);
    }

    public bool CanBePicked() => m_nview != null && m_nview.IsValid() && !m_nview.GetZDO().GetBool(ZDOVars.s_picked);

    private void RPC_Pick(long sender, int bonus)
    {
        if (!m_nview.IsOwner() || !CanBePicked())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_picked, true);
        int amount = m_dontScale ? m_amount : Mathf.Max(m_minAmountScaled, Game.instance.ScaleDrops(m_itemPrefab, m_amount));
        for (int made = 0; made < amount + bonus; made++)
            Instantiate(m_itemPrefab, transform.position + Vector3.up, Quaternion.identity);
        if (m_respawnTimeMinutes <= 0f)
            Destroy(gameObject);
    }
}

/// <summary>A wisp drawn to a lure; every one alive is listed.</summary>
public class LuredWisp : MonoBehaviour
{
    private static List<LuredWisp> m_wisps = new List<LuredWisp>();
    public float m_maxLureDistance = 20f;

    private void Awake() => m_wisps.Add(this);

    private void OnDestroy() => m_wisps.Remove(this);
}

/// <summary>A lure that calls a wisp to its spawn point while none is near.</summary>
public class WispSpawner : MonoBehaviour
{
    public GameObject m_wispPrefab;
    public Transform m_spawnPoint;
    public float m_nearbyTreshold = 5f;
    public float m_spawnInterval = 5f;

    private void Start() => InvokeRepeating(nameof(TrySpawn), m_spawnInterval, m_spawnInterval);

    private void TrySpawn()
    {
        ZNetView view = GetComponent<ZNetView>();
        if (m_wispPrefab == null || view == null || !view.IsOwner())
            return;
        foreach (LuredWisp wisp in FindObjectsByType<LuredWisp>(FindObjectsSortMode.None))
            if (Vector3.Distance(wisp.transform.position, m_spawnPoint.position) < m_nearbyTreshold)
                return;
        Instantiate(m_wispPrefab, m_spawnPoint.position, Quaternion.identity);
    }
}
