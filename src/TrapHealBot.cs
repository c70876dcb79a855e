/*
 * Heal bots heal entities friendly to their owner, including airborne ones, with a tick size from
 * trap level and quality.
 */
using UnityEngine;

public class TrapHealBot : Trap
{
    protected override void Start()
    {
        base.Start();

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.healBotLoop, gameObject);
    }

    // Override this function so it also heals entities in the air
    protected override void ProcessTrigger(Entity e)
    {
        GameEntity entity = (GameEntity)e;
        if (entity.dead)
        {
            return;
        }

        if (TriggerCondition(entity) && IsInTrapRange(entity))
        {
            Trigger(entity);
        }
    }

    // Trigger on entities friendly to the owner only
    protected override bool TriggerCondition(GameEntity entity)
    {
        // Ownerless bots heal nobody.
        if(ownerEntity == null || !ownerEntity.IsFriendly(entity))
        {
            return false;
        }
        
        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.botHeal));
    }

    public override void Trigger(GameEntity entity, bool isSynced = false)
    {
        if (NetworkManager.instance.isClient)
        {
            return;
        }

        // The tick adds the owner's healing bonus and is scaled by one plus the target's aura
        // multiplier.
        entity.actualStatics.AddNewStatusEffect(new SE_BotHeal(entity, ownerEntity ?? entity, (GetHealTick(trapLevel, trapQuality) + ownerEntity.actualStatics.TotalHealingBonus()) * (1f + entity.actualStatics.TotalAuraEffectMultiplier()), this));
    }

    public static float GetHealTick(int level, ItemQuality quality)
    {
        // Example: level 3 with (int)quality 1 gives 4 × (3 + 4) = 28.
        return 4f * (level + 2 * ((int)quality + 1));
    }
}
