// Stand-in for the game: Switch, a use point on a station that hands the use to its owner's callback.
using UnityEngine;

public class Switch : MonoBehaviour, Interactable, Hoverable
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);

    public delegate string TooltipCallback();

    public Callback m_onUse;
    public TooltipCallback m_onHover;
    public string m_hoverText = "";
    public string m_name = "";

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_onUse == null)
        {
            return false;
        }
        return m_onUse(this, user, null);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return m_onUse != null && m_onUse(this, user, item);
    }

    public string GetHoverText()
    {
        return m_onHover != null ? m_onHover() : Localization.instance.Localize(m_hoverText);
    }

    public string GetHoverName()
    {
        return m_name;
    }
}
