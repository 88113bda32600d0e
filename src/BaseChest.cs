/*
 * Pairs a chest's container with its saved ZDO and a distance, and reads the inventory through the
 * container.
 */
namespace LorsaVel.TIMS;

/// <summary>A chest with its saved data and its distance.</summary>
internal class BaseChest
{
    public Container Container;
    public Inventory Inventory
    {
        get
        {
            return Container.GetInventory();
        }
    }

    public ZDO Save;
    public float Distance;

    public long Other;
}
