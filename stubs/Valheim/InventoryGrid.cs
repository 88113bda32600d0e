// Stand-in for the game: draws an inventory as a grid of slot elements and reports clicks on them.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one slot element per grid cell whenever the cell count changes. On each UpdateInventory
/// it fills every element from the item at its position, setting only the icon, amount, equipped
/// mark and tooltip. A left press maps Ctrl to Move and Shift to Split, then passes the item,
/// position and modifier to m_onSelected.
/// </summary>
public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move, Drop }

    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public RectTransform m_tooltipAnchor;
    public float m_elementSpace = 70f;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    private Inventory m_inventory;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    public Inventory GetInventory() => m_inventory;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    public void ResetView()
    {
        m_gridRoot.anchoredPosition = Vector2.zero;
    }

    private void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int width = m_inventory.GetWidth(), height = m_inventory.GetHeight();
        if (m_elements.Count != width * height)
        {
            foreach (InventoryElement old in m_elements)
                Destroy(old.gameObject);
            m_elements.Clear();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    GameObject made = Instantiate(m_elementPrefab, m_gridRoot);
                    ((RectTransform)made.transform).anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                    InventoryElement element = made.GetComponent<InventoryElement>();
                    element.Initialize(x, y);
                    UIInputHandler input = made.GetComponentInChildren<UIInputHandler>(true);
                    if (input != null)
                        input.m_onLeftDown = OnLeftClick;
                    m_elements.Add(element);
                }
        }
        foreach (InventoryElement element in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(element.Position.x, element.Position.y);
            element.m_icon.enabled = item != null;
            element.m_icon.sprite = item?.GetIcon();
            element.m_icon.color = item != null && item == dragItem ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white;
            element.m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
            element.m_equiped.enabled = item != null && item.m_equipped;
            element.m_tooltip.Set(item != null ? item.m_shared.m_name : "", item != null ? item.GetTooltip() : "", m_tooltipAnchor);
        }
    }

    /// <summary>A press on a slot: with Shift it splits, with Ctrl it moves to the other inventory, else it picks up or puts down.</summary>
    private void OnLeftClick(UIInputHandler clickHandler)
    {
        InventoryElement element = clickHandler.GetComponentInParent<InventoryElement>();
        if (element == null)
            return;
        Modifier mod = Input.GetKey(KeyCode.LeftControl) ? Modifier.Move : Input.GetKey(KeyCode.LeftShift) ? Modifier.Split : Modifier.Select;
        m_onSelected?.Invoke(this, m_inventory.GetItemAt(element.Position.x, element.Position.y), element.Position, mod);
    }
}
