/*
 * Missile wall turret: the generic turret using the ship_turret_missiles model.
 */
using UnityEngine;

public class ShipDefence_MissileTurret : ShipDefence_GenericTurret
{
    public ShipDefence_MissileTurret(InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        modelName = "ship_turret_missiles";
    }
}
