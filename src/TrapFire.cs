/*
 * Fire puddles set fire to qualifying entities, one fire effect at a time; damage is 5 per level
 * of the owner, or of the entity itself when unowned, e.g. level 10 gives 50.
 */
using UnityEngine;

public class TrapFire : TrapPuddle
{
	protected override bool TriggerCondition(GameEntity entity)
	{		
		return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.fireTrap) && base.TriggerCondition(entity));
	}
	
	public override void Trigger(GameEntity entity, bool isSynced = false)
	{
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        float totalDamage = 5f * (ownerEntity ?? entity).stats.level;
		entity.actualStatics.AddNewStatusEffect(new SE_FireTrap(entity, ownerEntity ?? entity, totalDamage, this));
    }
}
