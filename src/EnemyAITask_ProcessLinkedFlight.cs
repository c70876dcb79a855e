/*
 * Hover task that keeps an entity flying next to the entity it is linked with. The constructor
 * forms the link on the non-client side. Each tick it re-aims toward the partner unless it is
 * already close enough. The task is flagged for deletion when the partner's room is unreachable or
 * the entity is dead or disabled. Destroy breaks the link on the non-client side and, for tumor
 * links, removes the mutagenic growth effect from the partner.
 */
using UnityEngine;

public class EnemyAITask_ProcessLinkedFlight : EntityAITask_Hover
{
    GameEntity entity;
    GameEntity linkTarget;
    float maxDistance;
    
    
    public EnemyAITask_ProcessLinkedFlight(EntityAI ai, GameEntity targetEntity, GameEntity.LinkType linkType, float distance) : base(ai)
    {
        taskType = EnemyAITask.processLinkedFlight;
        // Called before entity is assigned; it touches only the thruster.
        SetThrusterParameters();
        entity = (GameEntity)ai.entity;
        linkTarget = targetEntity;
        maxDistance = distance;
        
        // Clients skip forming the link; only the non-client side creates it.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            entity.FormLinkWith(linkTarget, linkType);
        }
    }
    
    public override string GetDescription()
    {
        return "Linked with " + linkTarget.stats.entityName;
    }
    
    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(0.5f);
        thruster.SetPower(0.5f);
        thruster.TurnTowardsPosition(false);
    }
    
    public override bool Process()
    {
        // With no link present, the task does nothing further.
        if (entity.linkEntity == null)
            return false;

        if (entity.currentRoom != linkTarget.currentRoom && !entity.currentRoom.DoorsOpenToRoom(linkTarget.currentRoom, 6))
        {
            flaggedForDeletion = true;
            return false;
        }

        if (entity.dead || entity.disabled)
        {
            flaggedForDeletion = true;
            return false;
        }

        // Parameters are reapplied each tick so any change made elsewhere is overridden.
        SetThrusterParameters();

        Vector3 position = linkTarget.transform.position;

        Vector3 ownPosition = entity.transform.position;

        float horizontalDistance = Mathf.Abs(ownPosition.x - position.x);

        bool targetIsLeft = entity.IsToTheLeft(linkTarget);
        entity.TurnTowards(targetIsLeft);
        
        // Example: with maxDistance 0.5, within 0.4 units the entity only hovers; farther out it
        // aims 0.25 units off the partner's position.
        if (horizontalDistance < 0.8f * maxDistance)
        {
            base.Process();
            return true;
        }
        
        Vector3 pos = position;
        pos.x += targetIsLeft ? 0.5f * maxDistance : -0.5f * maxDistance;
        thruster.SetTargetPosition(pos);
        
        base.Process();
        return true;
    }
    
    public override void Destroy()
    {
        base.Destroy();

        // Cleanup runs only while a link still exists, so an already cleared link is skipped.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && entity.linkEntity != null)
        {
            if (entity.linkType == GameEntity.LinkType.tumor && entity.linkEntity.actualStatics.HasDebuffOfType(StatusEffectType.mutagenicGrowth))
            {
                entity.linkEntity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.mutagenicGrowth);
            }
            entity.DisconnectLink(true);
        }
    }
}
