/*
 * Puddle trap that skips entities already glued and, on the host or offline, applies SE_ToxicGlue
 * lasting 2.5 × the owner's level, or the victim's without an owner: level 4 gives 10 seconds.
 */
using UnityEngine;

public class TrapToxicGlue : TrapPuddle
{
	protected override bool TriggerCondition (GameEntity entity)
	{
		if(entity.actualStatics.HasDebuffOfType(StatusEffectType.toxicGlue))
			return false;
		return base.TriggerCondition (entity);
	}
	
	public override void Trigger (GameEntity entity, bool isSynced = false)
	{
		if(NetworkManager.instance.isClient && !isSynced)
			return;

		float duration = 2.5f * (ownerEntity ?? entity).stats.level;

		entity.actualStatics.AddNewStatusEffect(new SE_ToxicGlue(entity, ownerEntity ?? entity, duration, this), false);
	}
}
