/*
 * Slow field defence: the generic trap built with the trap_slowfield model.
 */
using UnityEngine;

public class ShipDefence_SlowField : ShipDefence_Trap
{
    public ShipDefence_SlowField(InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        trapModel = "trap_slowfield";
    }
}
