// Stand-in for the game: the fuel switch the smelter and the cooking station share, which takes one
// unit of their fuel from the user and sends it to the station.
public static class FuelSwitch
{
    public static bool Add(ZNetView view, Humanoid user, ItemDrop.ItemData item, ItemDrop fuelItem, float most)
    {
        string fuel = fuelItem.m_itemData.m_shared.m_name;
        if (item != null && item.m_shared.m_name != fuel)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (view.GetZDO().GetFloat(ZDOVars.s_fuel) > most - 1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        if (!user.GetInventory().HaveItem(fuel))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + fuel);
            return false;
        }
        user.GetInventory().RemoveItem(fuel, 1);
        view.InvokeRPC("RPC_AddFuel");
        return true;
    }
}
