// Stand-in for the game: the inventory screen with the bag, an open container, dragging and crafting.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public GameObject m_recipeElementPrefab;
    public TMPro.TMP_Text m_recipeName;
    public RectTransform m_player;
    public RectTransform m_container;
    public TMP_Text m_containerName;
    public TMP_Text m_containerWeight;
    public TMP_Text m_armor;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public SplitDialog m_splitDialog;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public EffectList m_moveItemEffects = new EffectList();
    public int m_multiCraftAmount = 1;
    public float m_craftDuration = 2f;
    private bool m_visible;
    private float m_showTime;
    private Container m_currentContainer;
    private GameObject m_dragGo;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private int m_dragAmount = 1;
    private Recipe m_craftRecipe;
    private ItemDrop.ItemData m_craftUpgradeItem;
    private bool m_multiCrafting;
    private float m_craftTimer = -1f;

    private void Awake()
    {
        instance = this;
        m_playerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onSelected = OnSelectedItem;
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_stackAllButton.onClick.AddListener(OnStackAll);
        m_container.gameObject.SetActive(false);
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show(Container container)
    {
        m_visible = true;
        m_showTime = Time.time;
        if (container != m_currentContainer)
            CloseContainer();
        m_currentContainer = container;
    }

    public void Hide()
    {
        if (!m_visible)
            return;
        m_visible = false;
        CloseContainer();
        SetupDragItem(null, null, 1);
        m_craftTimer = -1f;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!m_visible || player == null)
            return;
        // Reads the E key straight from Unity input, where the game goes through its own input
        // mapping for the use button.
        if (UseButtonHeld() && m_currentContainer != null && Time.time - m_showTime > 0.5f)
        {
            Hide();
            return;
        }
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        // Shows the bag's total weight in the armor text, where the game shows the player's body
        // armor there.
        m_armor.text = player.GetInventory().GetTotalWeight().ToString("0");
        UpdateContainer(player);
        if (m_craftTimer >= 0f)
        {
            m_craftTimer += Time.deltaTime;
            if (m_craftTimer >= m_craftDuration)
            {
                m_craftTimer = -1f;
                DoCrafting(player);
            }
        }
    }

    private bool UseButtonHeld() => Input.GetKey(KeyCode.E);

    private void UpdateContainer(Player player)
    {
        if (m_currentContainer == null)
        {
            m_container.gameObject.SetActive(false);
            return;
        }
        m_container.gameObject.SetActive(true);
        Inventory inventory = m_currentContainer.GetInventory();
        m_containerGrid.UpdateInventory(inventory, null, m_dragItem);
        m_containerName.text = Localization.instance.Localize(m_currentContainer.GetHoverName());
        m_containerWeight.text = Mathf.CeilToInt(inventory.GetTotalWeight()).ToString();
    }

    private void CloseContainer()
    {
        if (m_dragInventory != null && Player.m_localPlayer != null && m_dragInventory != Player.m_localPlayer.GetInventory())
            SetupDragItem(null, null, 1);
        if (m_currentContainer != null)
            m_currentContainer.SetInUse(false);
        m_currentContainer = null;
    }

    private void OnTakeAll()
    {
        if (m_currentContainer != null && Player.m_localPlayer != null)
            Player.m_localPlayer.GetInventory().MoveAll(m_currentContainer.GetInventory());
    }

    private void OnStackAll()
    {
        if (m_currentContainer != null && Player.m_localPlayer != null)
            m_currentContainer.GetInventory().StackAll(Player.m_localPlayer.GetInventory(), true);
    }

    /// <summary>A click on a slot: puts down what is dragged, moves an item to the other side, or picks it up to drag.</summary>
    private void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null)
            return;
        Inventory clicked = grid.GetInventory();
        if (m_dragGo != null)
        {
            if (clicked.MoveItemToThis(m_dragInventory, m_dragItem, m_dragAmount, pos.x, pos.y))
                m_moveItemEffects.Create(transform.position, Quaternion.identity);
            SetupDragItem(null, null, 1);
            return;
        }
        if (item == null)
            return;
        if (mod == InventoryGrid.Modifier.Move)
        {
            Inventory other = m_currentContainer == null ? null : clicked == player.GetInventory() ? m_currentContainer.GetInventory() : player.GetInventory();
            if (other != null && !item.m_equipped)
                other.MoveItemToThis(clicked, item);
            return;
        }
        // A split takes half the stack at once, with no prompt. The game opens m_splitDialog so
        // the player can choose the amount.
        SetupDragItem(item, clicked, mod == InventoryGrid.Modifier.Split ? Mathf.Max(1, item.m_stack / 2) : item.m_stack);
    }

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null)
            Destroy(m_dragGo);
        // The drag object is a bare RectTransform with no icon or amount text. The game builds it
        // from a drag prefab that follows the cursor.
        m_dragGo = item == null ? null : new GameObject("drag_item", typeof(RectTransform));
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }

    /// <summary>Shows the selected recipe's requirements; no list is drawn here.</summary>
    private void UpdateCraftingPanel(bool focusView = false)
    {
        if (!m_visible)
            m_craftTimer = -1f;
    }

    /// <summary>Fills one requirement slot with the icon and the needed amount; false when there is nothing to show.</summary>
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier = 1)
    {
        Image icon = elementRoot.Find("res_icon").GetComponent<Image>();
        TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        if (req.m_resItem == null)
        {
            icon.gameObject.SetActive(false);
            amount.gameObject.SetActive(false);
            return false;
        }
        icon.gameObject.SetActive(true);
        amount.gameObject.SetActive(true);
        icon.sprite = req.m_resItem.m_itemData.GetIcon();
        int need = (craft ? req.GetAmount(quality) : req.m_amount) * craftMultiplier;
        amount.text = need.ToString();
        amount.color = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) < need ? new Color(1f, 0f, 0f, 1f) : Color.white;
        return need > 0;
    }

    private void OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        if (m_craftRecipe == null || player == null)
            return;
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        if (!player.HaveRequirements(m_craftRecipe, false, quality, m_multiCrafting ? m_multiCraftAmount : 1) && !player.NoCostCheat())
            return;
        m_craftTimer = 0f;
    }

    private void DoCrafting(Player player)
    {
        if (m_craftRecipe == null)
            return;
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        int times = m_multiCrafting ? m_multiCraftAmount : 1;
        if (!player.NoCostCheat() && !player.HaveRequirements(m_craftRecipe, false, quality, times))
            return;
        Inventory inventory = player.GetInventory();
        int amount = m_craftRecipe.m_amount * times;
        if (m_craftUpgradeItem == null && !inventory.CanAddItem(m_craftRecipe.m_item.m_itemData, amount))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_noroom");
            return;
        }
        bool cheated = inventory.ItemCheated(m_craftRecipe.m_resources, quality, true);
        if (!player.NoCostCheat())
            player.ConsumeResources(m_craftRecipe.m_resources, quality, -1, times);
        if (m_craftUpgradeItem != null)
            m_craftUpgradeItem.m_quality = quality;
        else
        {
            PlayerProfile profile = Game.instance.GetPlayerProfile();
            ItemDrop.ItemData made = inventory.AddItem(m_craftRecipe.m_item.gameObject.name, amount, quality, 0, profile.GetPlayerID(), player.name);
            if (made != null)
                made.m_cheated = cheated;
        }
        player.Message(MessageHud.MessageType.Center, "$msg_crafted " + m_craftRecipe.m_item.m_itemData.m_shared.m_name, amount);
    }
}
