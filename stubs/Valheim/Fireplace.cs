// Stand-in for the game: Fireplace, a fire that burns fuel added one unit at a time.
using UnityEngine;

/// <summary>
/// Burns fuel kept in its network object's data. The owner sets the start fuel once and lowers it
/// by Time.deltaTime / m_secPerFuel each frame. Interact finds the fuel item by name, and UseItem
/// takes one unit of it and sends RPC_AddFuel, which adds one unit up to m_maxFuel.
/// </summary>
public class Fireplace : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Fire";
    public float m_startFuel = 1f;
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;
    public bool m_infiniteFuel;
    public bool m_canRefill = true;
    public ItemDrop m_fuelItem;
    public EffectList m_fuelAddedEffects = new EffectList();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        if (m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, -1f) < 0f)
            m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_infiniteFuel)
            return;
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(0f, fuel - Time.deltaTime / m_secPerFuel));
    }

    public bool IsBurning() => m_infiniteFuel || (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) > 0f);

    public string GetHoverText()
    {
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
        return Localization.instance.Localize(m_name + " ( $piece_fire_fuel " + Mathf.Ceil(fuel) + "/" + (int)m_maxFuel + " )\n[$KEY_Use] $piece_use");
    }

    public string GetHoverName() => m_name;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !m_canRefill)
            return false;
        ItemDrop.ItemData fuel = user.GetInventory().GetItem(m_fuelItem.m_itemData.m_shared.m_name);
        return fuel != null && UseItem(user, fuel);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (!m_canRefill || m_infiniteFuel || item.m_shared.m_name != m_fuelItem.m_itemData.m_shared.m_name)
            return false;
        if (Mathf.CeilToInt(m_nview.GetZDO().GetFloat(ZDOVars.s_fuel)) >= m_maxFuel)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_cantaddmore");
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
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Clamp(fuel + 1f, 0f, m_maxFuel));
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
    }
}
