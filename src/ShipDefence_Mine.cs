/*
 * Mine defence: the generic trap built with the trap_mine model.
 */
using UnityEngine;

public class ShipDefence_Mine : ShipDefence_Trap
{
    public ShipDefence_Mine (InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        trapModel = "trap_mine";
    }
}
