/*
 * Task that reacts to damage instead of acting each tick. When the entity is hit, is not blocking
 * with a shield, is not using a tool and is off cooldown, it turns toward the attacker and gains
 * armor for 3 seconds. It also queues an idle task that holds it still for 3.75 seconds, and
 * further activations wait 6 seconds.
 */
using UnityEngine;

public class EnemyAITask_BotArmor : EntityAITask
{
    const float cooldownTime = 6;
    const float armorActiveTime = 3;
    const float postActivationDelay = 0.75f;
    
    private GameEntity entity;
    private Entity attackerEntity;
    private float cooldownEnds;
    
    public EnemyAITask_BotArmor(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.botArmor;
        ((Entity) ai.entity).OnEntityDamage += OnEntityDamage;

        entity = (GameEntity)ai.entity;
        if (entity.entityAnimator != null)
            entity.entityAnimator.SetSpecialState(1, true);
    }

    public override bool Process()
    {
        return false;
    }

    public override string GetDescription()
    {
        return "Hiding behind armor";
    }
    
    void OnEntityDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type,
        bool reflectedDamage)
    {
        // Cooldown to avoid being stunlocked
        if (!parentAI.HasTasksOfType(EnemyAITask.useShieldToBlock) && !this.entity.usingTool && Time.time > cooldownEnds)
        {
            attackerEntity = attacker;
            ActivateArmor();
        }
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        attackerEntity = null;
    }

    void ActivateArmor()
    {
        entity.TurnTowards(attackerEntity.transform.position);
        entity.actualStatics.AddNewStatusEffect(new SE_BotArmor(entity, entity, armorActiveTime), false);
        // The idle task lasts 3 + 0.75 = 3.75 seconds, so the entity stays still a little past the
        // armor's end; priority 101 is passed when it is added.
        EntityAITask idleTask = new EntityAITask_Idle(entity.ai, armorActiveTime + postActivationDelay);
        entity.ai.AddTask(idleTask, priority: 101, false);
        cooldownEnds = Time.time + cooldownTime;
    }
}
