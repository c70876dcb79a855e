/*
 * Goo puddles apply the fly-mind effect once at a time per entity; chance is 8 per level of the
 * owner or, unowned, of the entity, e.g. level 5 gives 40.
 */
using UnityEngine;

public class TrapFlyMindGoo : TrapPuddle
{
    protected override bool TriggerCondition(GameEntity entity)
    {
        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.flyMindGoo) && base.TriggerCondition(entity));
    }

    public override void Trigger(GameEntity entity, bool isSynced = false)
    {
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        float totalChance = 8f * (ownerEntity ?? entity).stats.level;
        entity.actualStatics.AddNewStatusEffect(new SE_FlyMindGoo(entity, ownerEntity ?? entity, totalChance, this));
    }
}
