/*
 * Task that uses the irradiate ability on the most threatening entity it can be used on.
 */
using UnityEngine;

public class EnemyAITask_Irradiate : GameEntityAITask_UseToolOnTarget<EnemyAbility_Irradiate>
{
    public EnemyAITask_Irradiate(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.irradiate;
    }
    
    public override string GetDescription()
    {
        return "Irradiating";
    }

    protected override GameEntity GetTarget()
    {
        float highestThreat;
        // The threat table is filtered by CanUseToolOn before ranking; the threat value returned
        // through out is not used.
        GameEntity mostThreatening = (GameEntity) entity.threat.GetMostThreateningEntityMatching(
            (e => CanUseToolOn((GameEntity) e)), out highestThreat);
        return mostThreatening;
    }
}
