// Stand-in for the game: a chest whose inventory is saved in its ZDO, with privacy, use and hand-over requests.
using UnityEngine;

public class Container : MonoBehaviour, Hoverable, Interactable
{
    public enum PrivacySetting { Private, Group, Public }

    public string m_name = "Container";
    public int m_width = 5;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public ZNetView m_rootObjectOverride;
    public Vagon m_wagon;
    public GameObject m_open;
    public GameObject m_closed;
    public DropTable m_defaultItems = new DropTable();
    private ZNetView m_nview;
    private Inventory m_inventory;
    private Piece m_piece;
    private bool m_loading;
    private string m_lastData;

    protected void Awake()
    {
        m_nview = m_rootObjectOverride ? m_rootObjectOverride : GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_inventory.m_onChanged += OnContainerChanged;
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        m_nview.Register<long>("RPC_RequestStack", RPC_RequestStack);
        m_nview.Register<bool>("RPC_StackResponse", RPC_StackResponse);
        Load();
    }

    private void Update()
    {
        if (m_nview != null && m_nview.IsValid())
            Load();
    }

    public Inventory GetInventory() => m_inventory;

    public bool IsOwner() => m_nview != null && m_nview.IsOwner();

    public bool IsInUse() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_inUse);

    public void SetInUse(bool inUse)
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse);
    }

    private bool CheckAccess(long playerID)
        => m_privacy != PrivacySetting.Private || m_piece == null || m_piece.GetCreator() == playerID;

    /// <summary>Reads the items saved in the ZDO when they differ from what was last read or written.</summary>
    private bool Load()
    {
        string data = m_nview.GetZDO().GetString(ZDOVars.s_items);
        if (data == m_lastData)
            return true;
        m_lastData = data;
        m_loading = true;
        if (data == "")
            m_inventory.GetAllItems().Clear();
        else
            m_inventory.Load(new ZPackage(data));
        m_loading = false;
        return true;
    }

    private void Save()
    {
        ZPackage pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_lastData = pkg.GetBase64();
        m_nview.GetZDO().Set(ZDOVars.s_items, m_lastData);
    }

    private void OnContainerChanged()
    {
        if (!m_loading && IsOwner())
            Save();
    }

    /// <summary>The owner (every peer is this one here) hands the chest to the asking peer when it is free and the player may open it.</summary>
    private void RPC_RequestStack(long uid, long playerID)
    {
        bool granted = !IsInUse() && CheckAccess(playerID);
        if (granted)
            m_nview.GetZDO().SetOwner(uid);
        m_nview.InvokeRPC("RPC_StackResponse", granted);
    }

    /// <summary>A granted request lets the local player place matching stacks into the chest.</summary>
    private void RPC_StackResponse(long uid, bool granted)
    {
        if (granted && Player.m_localPlayer != null)
            m_inventory.StackAll(Player.m_localPlayer.GetInventory(), true);
    }

    private void DropAllItems()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
            ItemDrop.DropItem(item, 0, transform.position + Vector3.up, Quaternion.identity);
        m_inventory.GetAllItems().Clear();
        Save();
    }

    public string GetHoverName() => m_name;

    public string GetHoverText() => Localization.instance.Localize(m_name + (m_inventory.NrOfItems() == 0 ? " ( $piece_container_empty )" : "") + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open");

    /// <summary>Opens the chest in the inventory screen for a player who may open it.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
            return false;
        if (!CheckAccess(Game.instance.GetPlayerProfile().GetPlayerID()) || IsInUse())
        {
            character.Message(MessageHud.MessageType.Center, "$msg_cantopen");
            return true;
        }
        SetInUse(true);
        InventoryGui.instance.Show(this);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
