/*
 * Chooses the NPC with the lowest relative health below 0.8 in the entity's room, skipping any in
 * the air or dead, as the target of the tissue-repair ability. Approaching the target and using
 * the tool are left to the base task. Unlike the heal task, debuffs are not checked.
 */
using UnityEngine;
using Rand = UnityEngine.Random;

public class EnemyAITask_TissueRepair : GameEntityAITask_UseToolOnTarget<EnemyAbility_TissueRepair>
{
    public EnemyAITask_TissueRepair(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.tissueRepairAllies;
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
        // Only NPCs under 80 percent qualify: 0.85 is ignored, and 0.5 beats 0.7.
        float lowestHealth = 0.8f;
        // most shit healable enemies have like 3 hp max, full health is 1f
        GameEntity needsHealing = null;
        entity.currentRoom.ForEachEntity(enemy =>
        {
            // The entity doing the repair is not skipped, so it can pick itself.
            if (!enemy.isNPC || enemy.inAir || enemy.dead)
            {
                return;
            }
            GameEntity npc = (GameEntity)enemy;
            float relHealth = npc.actualStatics.relativeHealth;

            if (relHealth < lowestHealth)
            {
                lowestHealth = relHealth;
                needsHealing = npc;
            }
        }, true, true);
        return needsHealing;
    }
}
