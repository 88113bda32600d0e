// Stand-in for the game: a character that carries an inventory, picks up items and uses them.
using System;
using UnityEngine;

public class Humanoid : Character
{
    [Serializable]
    public class ItemSet
    {
        public string m_name = "";
        public GameObject[] m_items = new GameObject[0];
    }

    [Serializable]
    public class RandomItem
    {
        public GameObject m_prefab;
        public float m_chance = 0.5f;
    }

    public ItemDrop m_unarmedWeapon;
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public GameObject[] m_randomArmor = new GameObject[0];
    public GameObject[] m_randomShield = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];
    public RandomItem[] m_randomItems = new RandomItem[0];
    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);

    public Inventory GetInventory() => m_inventory;

    public bool IsItemEquiped(ItemDrop.ItemData item) => item.m_equipped;

    public bool IsEquipActionQueued(ItemDrop.ItemData item) => false;

    /// <summary>Takes a lying item into the inventory; what does not fit stays on the ground.</summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null || !drop.CanPickup(autoPickupDelay))
            return false;
        drop.Load();
        ItemDrop.ItemData item = drop.m_itemData;
        if (!m_inventory.CanAddItem(item, 1))
            return false;
        int before = item.m_stack;
        item.m_pickedUp = true;
        if (m_inventory.AddItem(item))
            ZNetScene.instance.Destroy(go);
        else if (item.m_stack != before)
            drop.SetStack(item.m_stack);
        Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, before - (m_inventory.ContainsItem(item) ? 0 : item.m_stack));
        return true;
    }

    /// <summary>Turns the character toward what it used; no animation is played here.</summary>
    protected void DoInteractAnimation(GameObject target)
    {
        Vector3 toward = target.transform.position - transform.position;
        toward.y = 0f;
        if (toward.magnitude > 0.01f)
            transform.rotation = Quaternion.LookRotation(toward.normalized);
    }
}
