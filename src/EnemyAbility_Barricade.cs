/*
 * Places a barricade prefab just in front of an enemy caster and hands it to the room as a
 * destroyable object. StartUsing only plays special action 6. After half a second, Use ends the
 * ability first, then spawns the barricade, snaps it to the floor and registers it with the room.
 * The ability needs no target and waits 25 seconds before it can be used again.
 */
using UnityEngine;

public class EnemyAbility_Barricade : EnemyAbilityHandler
{
    public EnemyAbility_Barricade(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        cooldownTime = 25f;

        executionTime = 0.5f;
        stationaryTime = 1.5f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_barricade;
        aiTaskIDs = new int[] { EnemyAITask.barricade };
    }
    
    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(6);
        }
    }

    /// <summary>
    /// Spawns a wooden barricade in front of the caster.
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        StopUsing(caster, true);

        GameObject prefab = WeaponModelManager.instance.GetModel("object_forest_barricade");

        if (prefab != null)
        {
            Room currentRoom = caster.currentRoom;
            Vector3 pos = caster.transform.position;
            // The barricade is shifted 0.75 units toward the side the caster faces, so a caster at
            // x = 4 facing left gets x = 3.25. The y value is then dropped onto the floor height
            // at that x.
            pos.x += caster.IsFacingLeft() ? -0.75f : 0.75f;
            pos.y = currentRoom.FloorHeight(pos.x, pos.y, caster.onPlatform);

            GameObject newBarricade = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            DestroyableObject dest = newBarricade.GetComponent<DestroyableObject>();

            for (int i = 0; i < newBarricade.transform.childCount; i++)
            {
                Transform child = newBarricade.transform.GetChild(i);
                Vector3 childPos = child.position;
                // Each child's z is worked out from how far that child sits above the placed base
                // point, using the room's floor-offset mapping.
                childPos.z = currentRoom.CalculateZFromFloorOffset(pos.x, childPos.y - pos.y, false);
                child.position = childPos;
            }

            // The room gets the destroyable in its list first and then assigns it the next
            // destroyable ID.
            currentRoom.destroyables.Add(dest);
            dest.SetRoom(currentRoom, currentRoom.GetNextDestroyableID());
        }
    }
}
