/*
 * Keeps a permanent move task aimed at another entity. Each Process call re-aims the target at
 * that entity's current position and then runs the inherited movement step. The task fails once
 * the entity is gone.
 */
using UnityEngine;

//follows an entity and waits a determined distance away
public class EntityAITask_Follow : EntityAITask_Move
{
    protected Entity targetEntity;
	
    public EntityAITask_Follow(EntityAI ai, Entity entity, float minDistance = 0, float maxDistance = 0) : base(ai, minDistance, maxDistance){
        taskType = AITask.follow;
        permanentTask = true;
        // Speed comes from the followed entity so the follower matches its pace; with a null
        // entity it falls back to the follower's own speed.
        movementSpeedTarget = entity ?? ai.entity;
        targetEntity = entity;
        if(entity != null)
            SetTargetPosition(entity.transform.position);
    }

    public override string GetDescription(){
        return "Following "+(targetEntity != null ? targetEntity.stats.entityName : string.Empty);
    }

    public override bool Process(){
        if(targetEntity == null)
            return false;
        SetTargetPosition(targetEntity.transform.position);
        return base.Process();
    }
}
