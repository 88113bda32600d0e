// Stand-in for the game: ShieldGenerator, a dome kept up by fuel fed through its switch.
using System.Collections.Generic;
using UnityEngine;

public class ShieldGenerator : MonoBehaviour
{
    public Switch m_addFuelSwitch;
    public List<ItemDrop> m_fuelItems = new List<ItemDrop>();
    public int m_maxFuel = 10;
    public int m_defaultFuel;
    public EffectList m_fuelAddedEffects = new EffectList();
    private ZNetView m_nview;

    private void Start()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        if (m_addFuelSwitch)
            m_addFuelSwitch.m_onUse = OnAddFuel;
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
    }

    private float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, m_defaultFuel);

    private bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        // A use with no item, as Switch.Interact sends, counts as the wrong item here; the game's
        // generator instead looks for fuel in the user's inventory.
        if (item == null || !m_fuelItems.Exists(fuel => fuel != null && fuel.m_itemData.m_shared.m_name == item.m_shared.m_name))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (GetFuel() > m_maxFuel - 1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        if (!user.GetInventory().HaveItem(item.m_shared.m_name))
            return false;
        user.GetInventory().RemoveItem(item.m_shared.m_name, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Min(GetFuel() + 1f, m_maxFuel));
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
    }
}
