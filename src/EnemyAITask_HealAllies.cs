/*
 * Picks the most injured NPC in the healer's room as the heal ability's target, leaving approach
 * and tool use to the use-tool-on-target base. It makes the healer speak when it starts healing
 * someone other than itself.
 */
using UnityEngine;

public class EnemyAITask_HealAllies : GameEntityAITask_UseToolOnTarget<EnemyAbility_Heal>
{
    public EnemyAITask_HealAllies(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.healAllies;
    }

    public override string GetDescription()
    {
        return "Healing" + (targetEntity != null ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override GameEntity GetTarget()
    {
        if (entity.currentRoom == null)
        {
            return null;
        }
        // Starting at 1 means only entities below full relative health qualify, and ties keep the
        // first one found; e.g. allies at 0.9 and 0.4 give the 0.4 one.
        float lowestHealth = 1f;
        // most shit healable enemies have like 3 hp max, full health is 1f
        GameEntity needsHealing = null;
        // The healer itself is not skipped here, so it can pick itself.
        entity.currentRoom.ForEachEntity(e =>
        {
            GameEntity enemy = (GameEntity)e;
            if (!enemy.isNPC || enemy.inAir || enemy.dead)
            {
                return;
            }

            // Entities carrying the nanobots debuff are never chosen.
            if (enemy.actualStatics.HasDebuffOfType(StatusEffectType.nanobots))
            {
                return;
            }

            float relHealth = enemy.actualStatics.relativeHealth;

            if (relHealth < lowestHealth)
            {
                lowestHealth = relHealth;
                needsHealing = enemy;
            }
        }, true, true);
        return needsHealing;
    }

    protected override void OnStartUsingTool()
    {
        if (targetEntity != entity)
        {
            entity.SayLine("healing_ally");
        }
    }
}
