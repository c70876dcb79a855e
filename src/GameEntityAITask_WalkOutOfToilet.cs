/*
 * Walks an entity out of the toilet it occupies in its current room. The target is the toilet's
 * enemy spawn point, shifted 0.25 to 0.5 toward the entity's side of the leader, or to the left
 * when there is no leader. A random floor depth is also chosen. On arrival the entity turns to
 * face the leader.
 */
using UnityEngine;
public class GameEntityAITask_WalkOutOfToilet : EntityAITask_Move
{
    private GameEntity entity;
    private RoomEventToilet toilet;
    public GameEntityAITask_WalkOutOfToilet(EntityAI ai)
        : base(ai, 0f, 0f)
    {
        taskType = GameEntityAITask.walkoutOfToilet;
        entity = (GameEntity)ai.entity;
        foreach (RoomEventElement element in entity.currentRoom.elementList)
        {
            // The type check is an exact match, so subclasses of RoomEventToilet are skipped. The
            // first toilet that lists this entity as an occupant is used.
            if (element.GetType() == typeof(RoomEventToilet))
            {
                RoomEventToilet aToilet = (RoomEventToilet)element;
                if (aToilet.occupyingEntities.Contains((Entity)entity))
                {
                    toilet = aToilet;
                    break;
                }
            }
        }
        Room currentRoom = entity.currentRoom;
        Vector3 pos = toilet.enemySpawnPoint.transform.position;
        Character leader = MonoSingleton<LandingPartyHandler>.instance.leader;
        pos.x += ((leader == null || !(entity.transform.position.x > leader.transform.position.x)) ? Random.Range(-0.5f, -0.25f) : Random.Range(0.25f, 0.5f));
        SetTargetPosition(pos, false);
        // Depth keeps 0.1 clear of both floor edges. For example, a floor height of 1 gives 0.1 to
        // 0.9.
        entity.targetFloorOffset = Random.Range(0.1f, currentRoom.floorBoundaries.height - 0.1f);
        entity.overrideDepth = false;
    }
    public override string GetDescription()
    {
        return "Walking out of toilet";
    }
    protected override EntityAITask ProcessComplete()
    {
        Character leader = MonoSingleton<LandingPartyHandler>.instance.leader;
        if (leader != null)
        {
            entity.TurnTowards(leader.transform.position);
        }
        return null;
    }
}
