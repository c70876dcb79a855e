/*
 * Flying task that uses the sting ability while flying low.
 */
using UnityEngine;

public class EnemyAITask_Sting : GameEntityAITask_UseToolWhileFlying<EnemyAbility_Sting>
{
    public EnemyAITask_Sting(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.sting;
    }
    
    public override string GetDescription()
    {
        return "Stinging";
    }
    
    protected override void SetThrusterParameters()
    {
        // The base thruster settings are kept, and only the altitude is lowered to 0.2.
        base.SetThrusterParameters();
        thruster.SetAltitude(0.2f);
    }
}
