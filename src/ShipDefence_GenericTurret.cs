/*
 * Wall turret defence. Install spawns a static, player-faction turret of the subclass's model at
 * the hardpoint, with idle rotation off, and rotates it according to the wall it is near.
 * Uninstall deactivates the turret and drops the reference, so a second call does nothing.
 */
using UnityEngine;

public abstract class ShipDefence_GenericTurret : ShipDefenceObject
{
    private Turret installedTurret;
    protected string modelName;

    public ShipDefence_GenericTurret(InventoryShipDefenceMiscItem parentItem) : base(parentItem)
    {
        defenceObjectType = ShipDefenceObject.Type.wallObject;
    }
    
    public override void Install(MainShipRoomDefenceHardpoint hardpoint)
    {
        parentHardpoint = hardpoint;
        Vector3 position = hardpoint.position;

        installedTurret = Turret.SpawnShipTurret(modelName, position, parentItem.itemLevel);
        if (installedTurret == null)
        {
            Debug.LogError("Turret installation failure #348: Returned turret is null (or at least very close to) for model " + modelName);
            return;
        }

        MainShipRoom room = hardpoint.room;
        Rect r = room.boundaries;

        installedTurret.SetOverrideFaction(Faction.player);
        installedTurret.isStatic = true;
        installedTurret.idleRotationDisabled = true;

        position.z = -1f;
        installedTurret.SetPosition(position, true);

        // Walls are tested top, then left, then right, so a corner hardpoint takes the top
        // rotation. For a room at y 0 with height 10 and wall thickness 1, hardpoints above y 8.5
        // turn 180 degrees. Left needs x within 0.5 thickness of the left edge, and right needs x
        // within 1.5 of the right edge.
        if (position.y > r.y + r.height - (1.5f * room.thicknessOfWalls))
        {
            installedTurret.transform.rotation = Quaternion.Euler(0, 0, 180);
        }
        else if (position.x < r.x + (0.5f * room.thicknessOfWalls))
        {
            installedTurret.transform.rotation = Quaternion.Euler(0, 0, 270);
        }
        else if (position.x > r.x + r.width - (1.5f * room.thicknessOfWalls))
        {
            installedTurret.transform.rotation = Quaternion.Euler(0, 0, 90);
        }
        else
        {
            Debug.Log("Unable to calculate turret rotation!");
        }
    }
    
    public override void Uninstall()
    {
        if (installedTurret != null)
        {
            installedTurret.Deactivate(0, true);
            installedTurret = null;
        }
    }
}
