/*
 * Targets the nearest entity in the reviver's room that the defibrillator can be used on,
 * excluding the reviver itself. Approaching the target and using the tool are left to the
 * use-tool-on-target base.
 */
using UnityEngine;

public class EnemyAITask_ReviveAllies : GameEntityAITask_UseToolOnTarget<EnemyAbility_Defibrillator>
{
    public EnemyAITask_ReviveAllies(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.reviveAllies;
    }

    public override string GetDescription()
    {
        return "Reviving " + (targetEntity != null ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override GameEntity GetTarget()
    {
        if (entity.currentRoom == null)
        {
            // Without a room, there is nothing to search.
            return null;
        }
        var position = entity.transform.position;
        GameEntity closestDead = null;
        // Starting at float.MaxValue lets the first usable entity win, and later ones replace it
        // only when strictly closer in 2D distance.
        float distance = float.MaxValue;
        entity.currentRoom.ForEachEntity(e =>
        {
            if (e == entity)
            {
                return;
            }
            GameEntity ent = (GameEntity)e;
            if (CanUseToolOn(ent))
            {
                float newDist = Vector2.Distance(ent.transform.position, position);
                if (newDist < distance)
                {
                    closestDead = ent;
                    distance = newDist;
                }
            }
        }, true, true);
        return closestDead;
    }
}
