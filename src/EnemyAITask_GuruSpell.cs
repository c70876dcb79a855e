/*
 * Task that uses the guru spell ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_GuruSpell : GameEntityAITask_UseStaticTool<EnemyAbility_GuruSpell>
{
    public EnemyAITask_GuruSpell(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.guruSpell;
    }
    
    public override string GetDescription()
    {
        return "Casting debuffs";
    }
}
