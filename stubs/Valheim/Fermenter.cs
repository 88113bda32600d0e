// Stand-in for the game: Fermenter, a barrel that turns one item into a drink while sheltered and
// is tapped once it is ready.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one item in its network object's data and measures fermentation from the moment it was
/// added, using the local Time.time. UseItem checks the item, the roof cover and the inventory
/// before asking the owner, through RPC_AddItem, to store the item. Interact asks through RPC_Tap
/// to empty the barrel and, after m_tapDelay seconds, spawn m_producedItems of the result. In this
/// stub the hover text shows the status by its enum name, not by localized text as the game does.
/// </summary>
public class Fermenter : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    private enum Status { Empty, Fermenting, Exposed, Ready }

    public string m_name = "Fermenter";
    public float m_fermentationDuration = 2400f;
    public float m_tapDelay = 1.5f;
    public Transform m_outputPoint;
    public Transform m_roofCheckPoint;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public EffectList m_addedEffects = new EffectList();
    private ZNetView m_nview;
    private ItemConversion m_delayedTapItem;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        m_nview.Register<int, bool>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_Tap", RPC_Tap);
    }

    private ItemConversion GetConversion(int content) =>
        m_conversion.Find(made => made.m_from != null && made.m_from.gameObject.name.GetStableHashCode() == content);

    private bool IsExposed()
    {
        Cover.GetCoverForPoint((m_roofCheckPoint ? m_roofCheckPoint : transform).position, out float cover, out bool underRoof);
        return !underRoof || cover < 0.7f;
    }

    private Status GetStatus()
    {
        ZDO zdo = m_nview.GetZDO();
        if (zdo.GetInt(ZDOVars.s_content) == 0)
            return Status.Empty;
        if (Time.time - zdo.GetFloat(ZDOVars.s_startTime) >= m_fermentationDuration)
            return Status.Ready;
        return IsExposed() ? Status.Exposed : Status.Fermenting;
    }

    public string GetHoverText()
    {
        Status status = GetStatus();
        return Localization.instance.Localize(m_name + " ( " + status + " )" + (status == Status.Ready ? "\n[$KEY_Use] $piece_fermenter_tap" : ""));
    }

    public string GetHoverName() => m_name;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || GetStatus() != Status.Ready)
            return false;
        m_nview.InvokeRPC("RPC_Tap");
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (GetStatus() != Status.Empty || item.m_dropPrefab == null)
            return false;
        int content = item.m_dropPrefab.name.GetStableHashCode();
        if (GetConversion(content) == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_cantaddthis");
            return false;
        }
        if (IsExposed())
        {
            user.Message(MessageHud.MessageType.Center, "$piece_fermenter_exposed");
            return false;
        }
        if (!user.GetInventory().RemoveOneItem(item))
            return false;
        m_nview.InvokeRPC("RPC_AddItem", content, item.m_cheated);
        return true;
    }

    private void RPC_AddItem(long sender, int content, bool cheated)
    {
        if (!m_nview.IsOwner() || GetStatus() != Status.Empty || GetConversion(content) == null)
            return;
        m_nview.GetZDO().Set(ZDOVars.s_content, content);
        m_nview.GetZDO().Set(ZDOVars.s_startTime, Time.time);
        m_addedEffects.Create(transform.position, transform.rotation);
    }

    private void RPC_Tap(long sender)
    {
        if (!m_nview.IsOwner() || GetStatus() != Status.Ready)
            return;
        m_delayedTapItem = GetConversion(m_nview.GetZDO().GetInt(ZDOVars.s_content));
        m_nview.GetZDO().Set(ZDOVars.s_content, 0);
        Invoke(nameof(DelayedTap), m_tapDelay);
    }

    private void DelayedTap()
    {
        if (m_delayedTapItem == null)
            return;
        Transform at = m_outputPoint ? m_outputPoint : transform;
        for (int made = 0; made < m_delayedTapItem.m_producedItems; made++)
            Instantiate(m_delayedTapItem.m_to.gameObject, at.position, at.rotation);
        m_delayedTapItem = null;
    }

    /// <summary>Gives back the item still fermenting.</summary>
    public void DropAllItems()
    {
        ItemConversion made = GetConversion(m_nview.GetZDO().GetInt(ZDOVars.s_content));
        if (made != null)
            Instantiate(made.m_from.gameObject, transform.position + Vector3.up, Quaternion.identity);
        m_nview.GetZDO().Set(ZDOVars.s_content, 0);
    }
}
