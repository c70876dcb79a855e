/*
 * Link search variant that targets hostile, non-NPC entities instead of friendly ones. It forms a
 * tumor link, puts a mutagenic growth effect on the target, and then waits 20 seconds before it
 * may link again.
 */
using UnityEngine;

public class EnemyAITask_FindTumorLinkTarget : EnemyAITask_FindHealthLinkTarget
{
    const float LinkCooldownTime = 20;
    float nextLinkAllowed = 0f;
    
    
    public EnemyAITask_FindTumorLinkTarget(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.findTumorLinkTarget;
    }

    public override bool Process()
    {
        // While unlinked and still in cooldown, the task idles; a linked entity falls through to
        // the base, which also returns false.
        if (hoverEntity.linkEntity == null && Time.time < nextLinkAllowed)
            return false;
        
        return base.Process();
    }
    
    protected override bool IsValidTarget(GameEntity ent)
    {
        // Unlike the base rule, entities in the air are allowed here.
        if (ent.dead || ent.disabled || !ent.targetable || ent == hoverEntity)
            return false;

        if (hoverEntity.IsSupposedToBeFriendly(ent) || ent.isNPC)
            return false;

        if (ent.linkEntity != null)
            return false;

        Room range = hoverEntity.currentRoom;
        Room currentRoom = ent.currentRoom;
        if (range != currentRoom && !range.DoorsOpenToRoom(currentRoom, 6))
            return false;

        return true;
    }
    
    protected override void FormLinkWith(GameEntity target)
    {
        hoverEntity.ai.AddTask(new EnemyAITask_ProcessLinkedFlight(hoverEntity.ai, target, GameEntity.LinkType.tumor, 0.5f), priority: 50, ignoreState: true);
        target.actualStatics.AddNewStatusEffect(new SE_MutagenicGrowth(target, hoverEntity), false);
        // Example: a link formed at time 30 allows the next search only after time 50.
        nextLinkAllowed = Time.time + LinkCooldownTime;
    }
}
