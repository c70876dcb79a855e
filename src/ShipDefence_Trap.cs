/*
 * Trap defence. Install creates the subclass's trap model at the hardpoint, with the item's level
 * and quality. The trap's depth is derived from its height above the room floor. Uninstall
 * destroys the trap and drops the reference, so repeat calls do nothing.
 */
using UnityEngine;

public abstract class ShipDefence_Trap : ShipDefenceObject
{
    private Trap installedTrap;
    protected string trapModel;

    public ShipDefence_Trap(InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        defenceObjectType = ShipDefenceObject.Type.trap;
    }
    
    public override void Install(MainShipRoomDefenceHardpoint hardpoint)
    {
        parentHardpoint = hardpoint;
        MainShipRoom room = hardpoint.room;
        
        Vector3 position = hardpoint.position;
        // z comes from the room's mapping of x and the hardpoint's height above the floor at that
        // point.
        float floorHeight = room.FloorHeight(position.x, position.y);
        float floorOffset = position.y - floorHeight;
        position.z = hardpoint.room.CalculateZFromFloorOffset(position.x, floorOffset);
        
        installedTrap = Trap.Create(trapModel, parentItem.itemLevel, parentItem.actualQuality, position, null, false);
    }
    
    public override void Uninstall()
    {
        if (installedTrap != null)
        {
            installedTrap.DestroySelf();
            installedTrap = null;
        }
    }
}
