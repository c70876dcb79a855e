/*
 * Task that uses the guru meditation ability; all behaviour beyond its type and description comes
 * from the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_BeginGuruMeditation : GameEntityAITask_UseStaticTool<EnemyAbility_GuruMeditation>
{
    public EnemyAITask_BeginGuruMeditation(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.beginGuruMeditation;
    }
    
    public override string GetDescription()
    {
        return "Meditating";
    }
}
