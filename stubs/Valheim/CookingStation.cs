// Stand-in for the game: CookingStation, a grill or oven whose slots each cook one item, over a lit
// fire or on its own fuel, and give it back once done (or burnt when left too long).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores each slot's item prefab name under "slot" plus the index and its elapsed cook time under
/// "slottime" plus the index in the ZDO, and only the owner's Update advances the timers. A
/// finished item restarts at zero and, when overcooking is allowed, burns after the done
/// conversion's m_cookTime: with 10 s on both conversions, raw meat is done at 10 s and burnt 10 s
/// later. The cheated flag passed to RPC_AddItem and the m_skill field are never read here.
/// </summary>
public class CookingStation : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    [Serializable]
    public class ItemMessage
    {
        public ItemDrop m_item;
    }

    public string m_name = "CookingStation";
    public Switch m_addFoodSwitch;
    public Switch m_addFuelSwitch;
    public Transform[] m_slots = new Transform[0];
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public List<ItemMessage> m_incompatibleItems = new List<ItemMessage>();
    public ItemDrop m_overCookedItem;
    public bool m_canOvercookItems = true;
    public bool m_requireFire = true;
    public float m_fireCheckRadius = 0.25f;
    public bool m_useFuel;
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 10;
    public int m_secPerFuel = 5000;
    public Skills.SkillType m_skill = Skills.SkillType.None;
    public EffectList m_addEffect = new EffectList();
    public EffectList m_doneEffect = new EffectList();
    public EffectList m_fuelAddedEffects = new EffectList();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        if (m_addFoodSwitch)
            m_addFoodSwitch.m_onUse = (caller, user, item) => item != null ? UseItem(user, item) : Interact(user, false, false);
        if (m_addFuelSwitch)
            m_addFuelSwitch.m_onUse = OnAddFuel;
        m_nview.Register<string, bool>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register<Vector3, int>("RPC_RemoveDoneItem", RPC_RemoveDoneItem);
    }

    private ItemConversion GetConversion(string from) => m_conversion.Find(made => made.m_from != null && made.m_from.gameObject.name == from);

    private bool IsFireLit()
    {
        foreach (Fireplace fire in FindObjectsByType<Fireplace>(FindObjectsSortMode.None))
            if (fire.IsBurning() && Vector3.Distance(fire.transform.position, transform.position) <= m_fireCheckRadius + 1f)
                return true;
        return false;
    }

    private bool IsHot() => (!m_requireFire || IsFireLit()) && (!m_useFuel || m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) > 0f);

    private bool IsItemDone(string itemName)
    {
        if (m_overCookedItem != null && itemName == m_overCookedItem.name)
            return true;
        return m_conversion.Exists(made => made.m_to != null && made.m_to.name == itemName);
    }

    private int GetFreeSlot()
    {
        for (int slot = 0; slot < m_slots.Length; slot++)
            if (m_nview.GetZDO().GetString("slot" + slot) == "")
                return slot;
        return -1;
    }

    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[$KEY_Use] $piece_cstand_cook");

    public string GetHoverName() => m_name;

    /// <summary>Takes out the first done item.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold)
            return false;
        for (int slot = 0; slot < m_slots.Length; slot++)
        {
            string name = m_nview.GetZDO().GetString("slot" + slot);
            if (name != "" && IsItemDone(name))
            {
                m_nview.InvokeRPC("RPC_RemoveDoneItem", user.transform.position, 1);
                return true;
            }
        }
        return false;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (item.m_dropPrefab == null || GetConversion(item.m_dropPrefab.name) == null ||
            m_incompatibleItems.Exists(wrong => wrong.m_item != null && wrong.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_cantcookthis");
            return false;
        }
        if (GetFreeSlot() < 0)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_nocookroom");
            return false;
        }
        if (!user.GetInventory().RemoveItem(item, 1))
            return false;
        m_nview.InvokeRPC("RPC_AddItem", item.m_dropPrefab.name, item.m_cheated);
        return true;
    }

    private bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item) => FuelSwitch.Add(m_nview, user, item, m_fuelItem, m_maxFuel);

    private void RPC_AddItem(long sender, string name, bool cheated)
    {
        int slot = GetFreeSlot();
        if (!m_nview.IsOwner() || slot < 0 || GetConversion(name) == null)
            return;
        m_nview.GetZDO().Set("slot" + slot, name);
        m_nview.GetZDO().Set("slottime" + slot, 0f);
        m_addEffect.Create(transform.position, transform.rotation);
    }

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner())
            return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, zdo.GetFloat(ZDOVars.s_fuel) + 1f));
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
    }

    /// <summary>Spawns the first done item at the given point and frees its slot.</summary>
    private void RPC_RemoveDoneItem(long sender, Vector3 userPoint, int amount)
    {
        if (!m_nview.IsOwner())
            return;
        for (int slot = 0; slot < m_slots.Length; slot++)
        {
            string name = m_nview.GetZDO().GetString("slot" + slot);
            if (name == "" || !IsItemDone(name))
                continue;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
            if (prefab != null)
                Instantiate(prefab, userPoint, Quaternion.identity).GetComponent<ItemDrop>().SetStack(amount);
            m_nview.GetZDO().Set("slot" + slot, "");
            return;
        }
    }

    /// <summary>Drops every item still in a slot.</summary>
    public void DropAllItems()
    {
        for (int slot = 0; slot < m_slots.Length; slot++)
        {
            string name = m_nview.GetZDO().GetString("slot" + slot);
            GameObject prefab = name != "" ? ObjectDB.instance.GetItemPrefab(name) : null;
            if (prefab != null)
                Instantiate(prefab, m_slots[slot].position, Quaternion.identity);
            m_nview.GetZDO().Set("slot" + slot, "");
        }
    }

    /// <summary>While hot, each slot cooks; a done item burns after as long again.</summary>
    private void Update()
    {
        if (m_nview == null || !m_nview.IsOwner() || !IsHot())
            return;
        ZDO zdo = m_nview.GetZDO();
        if (m_useFuel)
            zdo.Set(ZDOVars.s_fuel, Mathf.Max(0f, zdo.GetFloat(ZDOVars.s_fuel) - Time.deltaTime / m_secPerFuel));
        for (int slot = 0; slot < m_slots.Length; slot++)
        {
            string name = zdo.GetString("slot" + slot);
            if (name == "")
                continue;
            ItemConversion raw = GetConversion(name);
            ItemConversion done = m_conversion.Find(made => made.m_to != null && made.m_to.name == name);
            ItemConversion cooking = raw ?? (m_canOvercookItems && m_overCookedItem != null ? done : null);
            if (cooking == null)
                continue;
            float time = zdo.GetFloat("slottime" + slot) + Time.deltaTime;
            if (time < cooking.m_cookTime)
            {
                zdo.Set("slottime" + slot, time);
                continue;
            }
            zdo.Set("slot" + slot, raw != null ? cooking.m_to.name : m_overCookedItem.name);
            zdo.Set("slottime" + slot, 0f);
            m_doneEffect.Create(m_slots[slot].position, Quaternion.identity);
        }
    }
}
