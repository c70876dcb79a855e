/*
 * Minigun wall turret: the generic turret using the ship_turret_minigun model.
 */
using UnityEngine;

public class ShipDefence_MinigunTurret : ShipDefence_GenericTurret
{
    public ShipDefence_MinigunTurret(InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        modelName = "ship_turret_minigun";
    }
}
