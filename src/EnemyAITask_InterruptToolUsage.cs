/*
 * Targets a landing-party crew member who is alive, currently using a tool and within the
 * interrupter's range. It returns the first match in crew order, not the nearest.
 */
using UnityEngine;

public class EnemyAITask_InterruptToolUsage : GameEntityAITask_UseToolOnTarget<EnemyAbility_ToolInterrupter>
{
    public EnemyAITask_InterruptToolUsage(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.interruptTools;
    }

    public override string GetDescription()
    {
        return "Interrupting" + (targetEntity != null ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override GameEntity GetTarget()
    {
        foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (character.dead)
            {
                continue;
            }

            // Range uses a 2D distance, so depth does not count.
            if (character.usingTool && Vector2.Distance(entity.transform.position, character.transform.position) < tool.toolRange)
            {
                return character;
            }
        }
        return null;
    }
}
