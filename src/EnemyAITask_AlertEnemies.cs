/*
 * Flying task that uses the alert-others ability on one entity in the user's current room that the
 * ability accepts. It returns no target when the room is unset or no entity qualifies.
 */
using UnityEngine;
using Extensions;

public class EnemyAITask_AlertEnemies : GameEntityAITask_UseToolWhileFlying<EnemyAbility_AlertOthers>
{
    public EnemyAITask_AlertEnemies(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.alertEnemies;
    }
    
    public override string GetDescription()
    {
        return "Alerting others";
    }

    protected override GameEntity GetTarget()
    {
        if (hoverEntity.currentRoom != null)
        {
            var possibles = toolUser.currentRoom.GetEntities((e =>
            {
                return tool.CanBeUsedOn(toolUser, (GameEntity) e);
            }), true, true);

            // GetRandom picks one candidate at random; with an empty list the method falls through
            // to null.
            if (possibles.Count > 0)
                return possibles.GetRandom(false) as GameEntity;
        }
        
        return null;
    }
}
