// Stand-in for the game: the offering bowl of a boss altar and the item and armor stands that
// hold items and let them fall when destroyed.
using System.Collections.Generic;
using UnityEngine;

public class OfferingBowl : MonoBehaviour
{
    public ItemDrop m_bossItem;
    public GameObject m_bossPrefab;
    public ItemDrop m_itemPrefab;
    public bool m_useItemStands;
    public string m_itemStandPrefix = "";
}

public class ItemStand : MonoBehaviour
{
    public List<ItemDrop> m_supportedItems = new List<ItemDrop>();

    private void OnDestroyed() => ArmorStand.DropHeld(this, "item");
}

public class ArmorStand : MonoBehaviour
{
    public int m_slots = 8;

    private void OnDestroyed()
    {
        for (int slot = 0; slot < m_slots; slot++)
            DropHeld(this, slot + "_item");
    }

    /// <summary>Drops the item saved under the key and clears it.</summary>
    internal static void DropHeld(Component stand, string key)
    {
        ZNetView view = stand.GetComponent<ZNetView>();
        GameObject held = view == null || !view.IsValid() ? null : ObjectDB.instance.GetItemPrefab(view.GetZDO().GetString(key));
        if (held == null)
            return;
        Object.Instantiate(held, stand.transform.position + Vector3.up, Quaternion.identity);
        view.GetZDO().Set(key, "");
    }
}
