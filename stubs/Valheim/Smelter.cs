// Stand-in for the game: Smelter, a furnace that burns fuel to turn queued ore into bars, either
// dropped one by one or kept as a stack until it is emptied.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public Switch m_addOreSwitch;
    public Switch m_addWoodSwitch;
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 1;
    public float m_secPerProduct = 10f;
    public bool m_spawnStack;
    public Transform m_outputPoint;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public EffectList m_oreAddedEffects = new EffectList();
    public EffectList m_fuelAddedEffects = new EffectList();
    private ZNetView m_nview;
    private float m_progress;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        // Only m_onUse is hooked on both switches; the game's smelter also sets their hover
        // callbacks, so here each switch shows its own m_hoverText.
        if (m_addOreSwitch)
            m_addOreSwitch.m_onUse = OnAddOre;
        if (m_addWoodSwitch)
            m_addWoodSwitch.m_onUse = OnAddFuel;
        m_nview.Register<string, bool>("RPC_AddOre", RPC_AddOre);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register("RPC_EmptyProcessed", RPC_EmptyProcessed);
    }

    private ItemConversion GetConversion(string ore) => m_conversion.Find(made => made.m_from != null && made.m_from.gameObject.name == ore);

    private int GetQueueSize() => m_nview.GetZDO().GetInt(ZDOVars.s_queued);

    private bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        // A use with no item, as Switch.Interact sends, is refused here; the game's smelter then
        // looks for a fitting ore in the user's inventory.
        if (item == null || item.m_dropPrefab == null || GetConversion(item.m_dropPrefab.name) == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
            return false;
        }
        if (GetQueueSize() >= m_maxOre)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        if (!user.GetInventory().RemoveItem(item, 1))
            return false;
        m_nview.InvokeRPC("RPC_AddOre", item.m_dropPrefab.name, item.m_cheated);
        return true;
    }

    private bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item) => FuelSwitch.Add(m_nview, user, item, m_fuelItem, m_maxFuel);

    private void RPC_AddOre(long sender, string name, bool cheated)
    {
        if (!m_nview.IsOwner() || GetConversion(name) == null)
            return;
        ZDO zdo = m_nview.GetZDO();
        int queued = GetQueueSize();
        zdo.Set("item" + queued, name);
        zdo.Set(ZDOVars.s_queued, queued + 1);
        m_oreAddedEffects.Create(transform.position, transform.rotation);
    }

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner())
            return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, zdo.GetFloat(ZDOVars.s_fuel) + 1f));
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
    }

    private void RPC_EmptyProcessed(long sender)
    {
        if (!m_nview.IsOwner())
            return;
        ZDO zdo = m_nview.GetZDO();
        ItemConversion made = GetConversion(zdo.GetString(ZDOVars.s_spawnOre));
        int amount = zdo.GetInt(ZDOVars.s_spawnAmount);
        zdo.Set(ZDOVars.s_spawnOre, "");
        zdo.Set(ZDOVars.s_spawnAmount, 0);
        if (made != null && amount > 0)
            Spawn(made.m_to, amount);
    }

    /// <summary>Drops the queued ore and what was made but not taken.</summary>
    public void DropAllItems()
    {
        ZDO zdo = m_nview.GetZDO();
        for (int index = 0; index < GetQueueSize(); index++)
        {
            ItemConversion queued = GetConversion(zdo.GetString("item" + index));
            if (queued != null)
                Spawn(queued.m_from, 1);
        }
        zdo.Set(ZDOVars.s_queued, 0);
        RPC_EmptyProcessed(0L);
    }

    private void Spawn(ItemDrop item, int amount)
    {
        Transform at = m_outputPoint ? m_outputPoint : transform;
        Instantiate(item.gameObject, at.position, at.rotation).GetComponent<ItemDrop>().SetStack(amount);
    }

    /// <summary>Burns fuel on the owner's side; each product takes the first queued ore.</summary>
    private void Update()
    {
        if (m_nview == null || !m_nview.IsOwner())
            return;
        ZDO zdo = m_nview.GetZDO();
        int queued = GetQueueSize();
        if (queued == 0 || zdo.GetFloat(ZDOVars.s_fuel) < m_fuelPerProduct)
            return;
        // Progress lives only in this field, so it restarts at zero on reload or an owner change;
        // the game times smelting from values saved on the data.
        m_progress += Time.deltaTime;
        if (m_progress < m_secPerProduct)
            return;
        m_progress = 0f;
        string ore = zdo.GetString("item0");
        for (int index = 1; index < queued; index++)
            zdo.Set("item" + (index - 1), zdo.GetString("item" + index));
        zdo.Set(ZDOVars.s_queued, queued - 1);
        zdo.Set(ZDOVars.s_fuel, zdo.GetFloat(ZDOVars.s_fuel) - m_fuelPerProduct);
        ItemConversion made = GetConversion(ore);
        if (made == null)
            return;
        if (!m_spawnStack)
        {
            Spawn(made.m_to, 1);
            return;
        }
        // A stack holds one kind: a different ore first empties what was made.
        if (zdo.GetString(ZDOVars.s_spawnOre) != ore && zdo.GetInt(ZDOVars.s_spawnAmount) > 0)
            RPC_EmptyProcessed(0L);
        zdo.Set(ZDOVars.s_spawnOre, ore);
        zdo.Set(ZDOVars.s_spawnAmount, zdo.GetInt(ZDOVars.s_spawnAmount) + 1);
    }
}
