using UnityEngine;

/// <summary>
/// Makes a mount drop its rider and puts the rider back into its room as a threat.
/// </summary>
public class EnemyAbility_DropCarriedEntity : EnemyAbilityHandler
{
    public EnemyAbility_DropCarriedEntity(GameEntity parent) : base(parent)
	{
        hasTarget = false;
        castBarVisible = false;
        usageType = ToolUsage.enemy_drop_carried_entity;
    }

    public override void Use(GameEntity user) {
        base.Use(user);
        StopUsing(user, true);

        MountableEntity mount = user.GetComponent<MountableEntity>();
        if (mount != null) {
            // First cache the rider for processing
            Entity cachedRider = mount.rider;

            // Tell the mount to drop the rider
            mount.Unmount();

            if (cachedRider != null) {
                // Register it in the host's room as a threat again
                Vector3 p = cachedRider.transform.position;
                Room cachedRoom = cachedRider.currentRoom;
                float floorHeight = cachedRoom.CalculateFloorOffset(p.x, p.y, false, true);
                // Places the rider on the floor with at least 0.05 offset so it does not sink
                // below it.
                cachedRider.floorOffset = Mathf.Max(0.05f, floorHeight);
                cachedRoom.RegisterThreatEntity(cachedRider, true);
            }
        }
    }
}
