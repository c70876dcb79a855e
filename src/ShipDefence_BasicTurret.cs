/*
 * Laser wall turret: the generic turret using the ship_turret_laser model.
 */
using UnityEngine;

public class ShipDefence_BasicTurret : ShipDefence_GenericTurret
{
    public ShipDefence_BasicTurret(InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        modelName = "ship_turret_laser";
    }
}
