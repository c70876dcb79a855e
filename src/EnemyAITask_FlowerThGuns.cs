/*
 * Task that uses the flower-the-guns ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_FlowerThGuns : GameEntityAITask_UseStaticTool<EnemyAbility_FlowerTheGuns>
{
    public EnemyAITask_FlowerThGuns(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.flowerTheGuns;
    }
    
    public override string GetDescription()
    {
        return "Flowering the guns";
    }
}
