/*
 * Hover task that searches the current room for a friendly, grounded, unlinked entity and flies
 * toward it. Once within half a unit horizontally, it adds a linked-flight task that forms a
 * health link. The chosen target is cached in linkTarget and rechecked each tick. A target that
 * stops qualifying is dropped, so the next tick searches again. Subclasses change the target rule
 * and what forming a link does.
 */
using UnityEngine;

public class EnemyAITask_FindHealthLinkTarget : EntityAITask_Hover
{
    protected const float maxDistance = 0.5f;
    protected GameEntity linkTarget;
    
    
    public EnemyAITask_FindHealthLinkTarget(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.findHealthLinkTarget;
    }
    
    public override string GetDescription()
    {
        return "Finding a target to bond with";
    }
    
    bool FindLinkTarget()
    {
        if (hoverEntity.currentRoom == null)
            return false;

        // Takes the first qualifying entity in room order, not the nearest one.
        foreach (GameEntity possibleTarget in hoverEntity.currentRoom.entities)
        {
            if (IsValidTarget(possibleTarget))
            {
                linkTarget = possibleTarget;
                return true;
            }
        }

        return false;
    }
    
    protected virtual bool IsValidTarget(GameEntity ent)
    {
        if (ent.dead || ent.disabled || !ent.targetable || ent.inAir || ent == hoverEntity)
            return false;

        if (!hoverEntity.IsSupposedToBeFriendly(ent))
            return false;

        if (ent.linkEntity != null)
            return false;

        Room range = hoverEntity.currentRoom;
        Room currentRoom = ent.currentRoom;
        // An entity in another room qualifies only when DoorsOpenToRoom accepts that room.
        if (range != currentRoom && !range.DoorsOpenToRoom(currentRoom, 6))
            return false;

        return true;
    }
    
    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(0.7f);
        thruster.SetPower(0.5f);
        thruster.TurnTowardsPosition(false);
    }
    
    public override bool Process()
    {
        // Once linked, this task stops acting and the linked-flight task handles movement.
        if (hoverEntity.linkEntity != null)
            return false;

        if (linkTarget == null && !FindLinkTarget())
        {
            return false;
        }
        
        // A stale target returns true so the task stays alive and searches again on the next tick.
        if (!IsValidTarget(linkTarget))
        {
            linkTarget = null;
            return true;
        }

        Vector3 position = linkTarget.transform.position;

        Vector3 ownPosition = hoverEntity.transform.position;

        bool targetIsLeft = hoverEntity.IsToTheLeft(linkTarget);

        Vector3 pos = position;
        // The aim point is shifted 0.25 units along x, with the sign set by IsToTheLeft, so the
        // entity approaches beside the target rather than its centre.
        pos.x += targetIsLeft ? 0.25f : -0.25f;
        thruster.SetTargetPosition(pos);
        
        float horizontalDistance = Mathf.Abs(ownPosition.x - position.x);
        if (horizontalDistance < 0.5f)
        {
            // The distance check uses the target's actual position, not the offset aim point.
            FormLinkWith(linkTarget);
            return false;
        }

        base.Process();
        hoverEntity.TurnTowards(targetIsLeft);
        return true;
    }
    
    protected virtual void FormLinkWith(GameEntity target)
    {
        // Priority 50 with ignoreState true; the linked-flight constructor is what creates the
        // link itself.
        hoverEntity.ai.AddTask(new EnemyAITask_ProcessLinkedFlight(hoverEntity.ai, target, GameEntity.LinkType.health, 0.5f), priority: 50, ignoreState: true);
    }
}
