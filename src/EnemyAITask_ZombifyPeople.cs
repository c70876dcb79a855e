/*
 * Task that uses the zombification ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_ZombifyPeople : GameEntityAITask_UseStaticTool<EnemyAbility_Zombification>
{
    public EnemyAITask_ZombifyPeople(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.zombifyPeople;
    }
    
    public override string GetDescription()
    {
        return "Zombifying enemies";
    }
}
