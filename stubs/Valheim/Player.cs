// Stand-in for the game: the player, with custom data, requirements, building, interacting and auto pickup.
using System.Collections.Generic;
using UnityEngine;

public class Player : Humanoid
{
    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }

    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_autoPickupRange = 2f;
    private bool m_noPlacementCost;
    private Piece m_buildPiece;

    public void OnSpawned(bool spawnValkyrie)
    {
        if (m_nview == null || m_nview.IsOwner())
            m_localPlayer = this;
    }

    private void Update()
    {
        if (this == m_localPlayer && !m_dead)
            AutoPickup(Time.deltaTime);
    }

    private bool TakeInput()
    {
        bool typing = (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || TextInput.IsVisible();
        return !typing && !InventoryGui.IsVisible() && !m_dead;
    }

    public bool NoCostCheat() => m_noPlacementCost;

    public bool InPlaceMode() => m_buildPiece != null;

    public Piece GetSelectedPiece() => m_buildPiece;

    /// <summary>Skill levels are not modelled, so raising one keeps nothing.</summary>
    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
    }

    /// <summary>Picks up every wanted item lying within reach.</summary>
    private void AutoPickup(float dt)
    {
        Vector3 center = transform.position + Vector3.up;
        // Picks every item up as soon as it is in range. The game first pulls items toward the
        // player and picks them up only when they come close.
        foreach (ItemDrop drop in FindObjectsByType<ItemDrop>(FindObjectsSortMode.None))
        {
            if (!drop.m_autoPickup || Vector3.Distance(drop.transform.position, center) > m_autoPickupRange)
                continue;
            ZNetView view = drop.GetComponent<ZNetView>();
            if (view == null || !view.IsValid() || !drop.CanPickup())
                continue;
            Pickup(drop.gameObject);
        }
    }

    private void Interact(GameObject go, bool hold, bool alt)
    {
        Interactable target = go.GetComponentInParent<Interactable>();
        if (target != null && target.Interact(this, hold, alt))
            DoInteractAnimation(go);
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        // IsKnown always passes here. The game checks the pieces and materials the player has
        // discovered.
        if (mode == RequirementMode.IsKnown)
            return true;
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement.m_resItem == null)
                continue;
            int have = m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name);
            if (mode == RequirementMode.CanAlmostBuild ? have == 0 : have < requirement.m_amount)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Goes straight to the item counts. The game also checks the recipe's crafting station and its
    /// level.
    /// </summary>
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
        => HaveRequirementItems(recipe, discover, qualityLevel, amount);

    private bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement.m_resItem == null)
                continue;
            string name = requirement.m_resItem.m_itemData.m_shared.m_name;
            if (discover ? !m_inventory.HaveItem(name) : m_inventory.CountItems(name) < requirement.GetAmount(qualityLevel) * amount)
                return false;
        }
        return true;
    }

    /// <summary>The first item that meets one of the recipe's requirements, with the amount it needs.</summary>
    public ItemDrop.ItemData GetFirstRequiredItem(Inventory inventory, Recipe recipe, int qualityLevel, out int amount, out int extraAmount, int craftMultiplier = 1)
    {
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (requirement.m_resItem == null)
                continue;
            int need = requirement.GetAmount(qualityLevel) * craftMultiplier;
            string name = requirement.m_resItem.m_itemData.m_shared.m_name;
            for (int quality = 0; quality <= requirement.m_resItem.m_itemData.m_shared.m_maxQuality; quality++)
                if (inventory.CountItems(name, quality) >= need)
                {
                    amount = need;
                    extraAmount = requirement.m_extraAmountOnlyOneIngredient;
                    return inventory.GetItem(name, quality);
                }
        }
        amount = 0;
        extraAmount = 0;
        return null;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement requirement in requirements)
        {
            if (requirement.m_resItem == null)
                continue;
            int amount = requirement.GetAmount(qualityLevel) * multiplier;
            if (amount > 0)
                m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
        }
    }

    /// <summary>Places the piece in front of the player when its cost is met and pays for it.</summary>
    private bool TryPlacePiece(Piece piece)
    {
        if (!m_noPlacementCost && !HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }
        GameObject placed = Instantiate(piece.gameObject, transform.position + transform.forward * 2f, transform.rotation);
        placed.GetComponent<Piece>().SetCreator(Game.instance.GetPlayerProfile().GetPlayerID());
        if (!m_noPlacementCost)
            ConsumeResources(piece.m_resources, 0);
        return true;
    }

    private void OnDeath()
    {
        m_dead = true;
    }

    /// <summary>Writes the player's inventory and custom data.</summary>
    public void Save(ZPackage pkg)
    {
        // Writes only the inventory and custom data. The game's player save also holds skills,
        // known recipes, stats and much more.
        m_inventory.Save(pkg);
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> entry in m_customData)
        {
            pkg.Write(entry.Key);
            pkg.Write(entry.Value);
        }
    }
}
