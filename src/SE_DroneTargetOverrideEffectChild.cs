/*
 * Per-drone half of the drone target aura. From construction it points the drone at the caster and
 * reasserts that target every tick. It ends when the drone leaves range, the caster no longer has
 * a droneTargetOverride effect, or the caster dies. On ending it clears the override and refreshes
 * the drone's threat, so the drone picks its own target again.
 */
using UnityEngine;

public class SE_DroneTargetOverrideEffectChild : AuraEffectChild
{
	public SE_DroneTargetOverrideEffectChild(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange)
	{
		this.effectType = StatusEffectType.droneTargetOverrideChild;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_DroneTargetFrequency";
		this.statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Drone Target Override");
		this.statusEffectDescription = Language.GetTranslationByOriginal("This drone's target has been overridden.");
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.threatRedirectPrefab;
		this.parentEntity.SetOverrideTargetEntity(caster);
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		// Set again every tick, so any change made to the override in between is overwritten.
		this.parentEntity.SetOverrideTargetEntity(this.casterEntity);
		if (this.casterEntity != this.parentEntity.target)
		{
			this.parentEntity.threat.UpdateThreatEntity();
		}
		// Vector2.Distance converts both positions to Vector2, so only x and y count and z is
		// dropped.
		float distance = Vector2.Distance(this.parentEntity.transform.position, this.casterEntity.transform.position);
		if (distance > this.range || !this.casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.droneTargetOverride) || this.casterEntity.dead)
		{
			this.parentEntity.SetOverrideTargetEntity(null);
			this.parentEntity.threat.UpdateThreatEntity();
			this.toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(this.range);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Rebuilds this child from the received range.
		float range = p.ReadFloat();
		return new SE_DroneTargetOverrideEffectChild(parent, caster, range);
	}
}
