using UnityEngine;

/// <summary>
/// Task that uses the shield bash ability on the most threatening entity it can be used on.
/// </summary>
public class EnemyAITask_ShieldBash : GameEntityAITask_UseToolOnTarget<EnemyAbility_ShieldBash>
{
    public EnemyAITask_ShieldBash(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.shieldBash;
    }
    
    public override string GetDescription()
    {
        return "Bashing";
    }

    protected override GameEntity GetTarget()
    {
        float highestThreat;
        // The threat value returned through out is not used; only the chosen entity matters.
        GameEntity mostThreatening = entity.threat.GetMostThreateningEntityMatching(
            (e => CanUseToolOn((GameEntity)e)), out highestThreat) as GameEntity;

        return mostThreatening;
    }

    protected override void OnStartUsingTool()
    {
        // Faces the chosen target as tool use begins.
        entity.TurnTowards(targetEntity.transform.position);
    }
}
