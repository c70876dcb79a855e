/*
 * A blink skill. StartUsing plays the teleport effect, hides the caster and holds it in place.
 * StopUsing moves the caster to a random floor spot in its room or in a neighbouring room behind
 * an open door, plays the effect again and reveals it. Use finishes by calling StopUsing and
 * starting the 15 s cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

public class Teleportation : EnemySkillHandler
{
    public Teleportation(GameEntity parent) : base(parent)
    {
        cooldownTime = 15f;
        executionTime = 1f;

        hasTarget = false;
        isPassive = true;
        enemySkill = EnemySkill.teleportation;
        aiTaskID = 503;
    }

    Vector3 GetRandomPosition(GameEntity user)
    {
        List<Room> nearbyRooms = GetNearbyRoomsWithDoorsWideOpen(user.currentRoom);
        Vector3 newPos = user.transform.position;
        Vector3 prevPos = newPos;
        Room pickedRoom;
        // Because tries starts at 10 and the test below post-increments it, the loop body runs at
        // most 11 times.
        int tries = 10;
        do
        {
            pickedRoom = nearbyRooms[Random.Range(0, nearbyRooms.Count)];
            // x is drawn between the inner faces of the walls. For example, boundaries.x 0, width
            // 10 and wall thickness 0.5 give a range of 0.5 to 9.5.
            newPos.x = Random.Range(pickedRoom.boundaries.x + pickedRoom.thicknessOfWalls, pickedRoom.boundaries.x + pickedRoom.boundaries.width - pickedRoom.thicknessOfWalls);
            // The first pick within 3 units horizontally of the start position is accepted. If
            // none of the 11 picks qualifies, the last one is kept.
            if(Mathf.Abs(prevPos.x - newPos.x) < 3f)
            {
                break;
            }
        } while (tries++ < 20);
        // Only x is randomised. y is the picked room's floor height at that x, plus the entity's
        // floor offset, or plus 0.075 for static entities.
        newPos.y = pickedRoom.FloorHeight(newPos.x, newPos.y) + (user.isStatic ? 0.075f : user.floorOffset);
        return newPos;
    }

    // get rooms which have door wide open connected to current room
    List<Room> GetNearbyRoomsWithDoorsWideOpen(Room currentRoom)
    {
        List<Room> rooms = new List<Room>();
        // The current room is always a candidate, so the list is never empty.
        rooms.Add(currentRoom);

        foreach(Door d in currentRoom.doors)
        {
            if(d.open)
            {
                Room other = d.GetOtherRoom(currentRoom);
                // Elevators and slope rooms are skipped. A room reachable through two open doors
                // is added twice, which doubles its chance of being picked.
                if(!other.IsElevator() && other.type != RoomType.slopeRoom)
                {
                    rooms.Add(other);
                }
            }
        }

        return rooms;
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);
        Object.Instantiate(MonoSingleton<EffectContainer>.instance.teleportPrefab, caster.transform.position, Quaternion.identity);
        caster.ApplyStealthEffect(true, true);
        caster.SetState(GameEntity.State.standGround, true);
    }

    public override void StopUsing(GameEntity caster, bool usedTool = false)
    {
        base.StopUsing(caster, usedTool);
        Vector3 newPos = GetRandomPosition(caster);
        caster.transform.position = newPos;
        Object.Instantiate(MonoSingleton<EffectContainer>.instance.teleportPrefab, newPos, Quaternion.identity);
        caster.ApplyStealthEffect(false, true);
        caster.SetState(GameEntity.State.standGround, false);
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        StopUsing(caster);
        cooldownEnds = Time.time + cooldownTime;
    }
}
