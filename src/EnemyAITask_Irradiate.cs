using UnityEngine;

public class EnemyAITask_Irradiate : GameEntityAITask_UseToolOnTarget<EnemyAbility_Irradiate>
{
    public EnemyAITask_Irradiate(EntityAI ai) : base(ai)
    {
        taskType = AI_TASK_TYPE.IRRADIATE;
    }
    
    public override string GetDescription()
    {
        return "Irradiating";
    }

    protected override GameEntity GetTarget()
    {
        float highestThreat;
        GameEntity mostThreatening = (GameEntity) entity.threat.GetMostThreateningEntityMatching(
            (e => CanUseToolOn((GameEntity) e)), out highestThreat);
        return mostThreatening;
    }
}
