// Stand-in for the game: one slot of an inventory grid, with its icon, texts and marks.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public GuiBar m_durability;
    public Image m_equiped;
    public Image m_queued;
    public Image m_noteleport;
    public Image m_food;
    public GameObject m_selected;
    public UITooltip m_tooltip;
    public Button m_button;

    public Vector2i Position { get; private set; }

    public void Initialize(int x, int y)
    {
        Position = new Vector2i(x, y);
    }
}
